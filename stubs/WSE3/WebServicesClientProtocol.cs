// Stand-in for Microsoft.Web.Services3.WebServicesClientProtocol (WSE 3.0, not served). The 003
// proxies use only what SoapHttpClientProtocol already has: ctor, Url, Credentials,
// PreAuthenticate, Timeout and Invoke; WSE's policy/security pipeline is not used by the callers.
namespace Microsoft.Web.Services3
{
    public class WebServicesClientProtocol : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public WebServicesClientProtocol()
        {
        }
    }
}
