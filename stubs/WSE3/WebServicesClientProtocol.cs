// Stand-in for Microsoft.Web.Services3.WebServicesClientProtocol (WSE 3.0, not served). The 003
// proxies use only what SoapHttpClientProtocol already has: ctor, Url, Credentials,
// PreAuthenticate, Timeout and Invoke; WSE's policy/security pipeline is not used by the callers.
using System.Net;

namespace Microsoft.Web.Services3
{
    public class WebServicesClientProtocol : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public WebServicesClientProtocol()
        {
        }

        /// <summary>
        /// Mono 6.8 leaves the message of a non-200 answer unformatted ("The request failed with
        /// HTTP status {0}: {1}."); callers read the status from that text, so it is filled in here
        /// as .NET does ("... HTTP status 401: Unauthorized.").
        /// </summary>
        protected new object[] Invoke(string methodName, object[] parameters)
        {
            try
            {
                return base.Invoke(methodName, parameters);
            }
            catch (WebException ex) when (ex.Message.Contains("{0}") && ex.Response is HttpWebResponse)
            {
                HttpWebResponse response = (HttpWebResponse)ex.Response;
                throw new WebException(string.Format(ex.Message, (int)response.StatusCode, response.StatusDescription), ex.InnerException, ex.Status, ex.Response);
            }
        }
    }
}
