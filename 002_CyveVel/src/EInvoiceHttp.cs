using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;

namespace CyveVel
{
    /// <summary>
    /// The HTTP of the e-invoicing clients (cESPAP, cSaphetyCommunication, cSaphetyCommunication2,
    /// cYetSpace, cILink). An operation is the endpoint the caller passes plus "/" and its name,
    /// with its other arguments in the query string; a document goes as the XML file's bytes
    /// (application/xml). The credentials go as Basic user:password, or, for iLink, as a bearer
    /// token with an "entityKey" header. Every reply is JSON, read through the data contracts
    /// (ILink_Documento, ListQueuedMessageIds_ResultData) whatever its HTTP status; a service
    /// that cannot be reached throws the WebException.
    /// </summary>
    internal static class EInvoiceHttp
    {
        public static string Url(string endpoint, string operation, params string[] nameValues)
        {
            StringBuilder sb = new StringBuilder(endpoint.TrimEnd('/'));
            if (operation.Length > 0) { sb.Append('/').Append(operation); }
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                sb.Append(i == 0 ? '?' : '&').Append(nameValues[i]).Append('=').Append(Uri.EscapeDataString(nameValues[i + 1] ?? ""));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sends the request and returns the reply's text, whatever its HTTP status. xmlFile null
        /// sends a GET, "" a POST without a body; bearer null sends Basic user:password, else
        /// the bearer token with password as "entityKey".
        /// </summary>
        public static string Send(string url, string user, string password, string bearer, string xmlFile, out HttpStatusCode status)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            if (bearer != null)
            {
                req.Headers["Authorization"] = "Bearer " + bearer;
                req.Headers["entityKey"] = password;
            }
            else
            {
                req.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            }
            if (xmlFile != null)
            {
                byte[] data = xmlFile.Length > 0 ? File.ReadAllBytes(xmlFile) : new byte[0];
                req.Method = "POST";
                req.ContentType = "application/xml";
                req.ContentLength = data.Length;
                using (Stream s = req.GetRequestStream()) { s.Write(data, 0, data.Length); }
            }
            HttpWebResponse resp;
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException ex) when (ex.Response is HttpWebResponse) { resp = (HttpWebResponse)ex.Response; }
            using (resp)
            using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                status = resp.StatusCode;
                return sr.ReadToEnd();
            }
        }

        public static T Read<T>(string json)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
            }
        }

        /// <summary>Send with Basic credentials, the reply read as ILink_Documento.</summary>
        public static ILink_Documento Call(string url, string user, string password, string xmlFile, out HttpStatusCode status)
        {
            return Read<ILink_Documento>(Send(url, user, password, null, xmlFile, out status));
        }

        /// <summary>
        /// The service's error texts of a refused reply; "HTTP" and the status when it gives none.
        /// </summary>
        public static string[] ErrorList(ILink_Documento reply, HttpStatusCode status)
        {
            if (reply.response == null || reply.response.errors == null || reply.response.errors.Length == 0)
            {
                return new string[] { string.Format("HTTP {0}", (int)status) };
            }
            return reply.response.errors;
        }

        public static string Errors(ILink_Documento reply, HttpStatusCode status)
        {
            return string.Join("; ", ErrorList(reply, status));
        }

        /// <summary>
        /// The status the service holds for id, with the errors it found in that document in
        /// errors; null when the call failed, with its errors in errors.
        /// </summary>
        public static ILink_Documento Status(string endpoint, string operation, string username, string password, string id, ref string errors)
        {
            try
            {
                HttpStatusCode status;
                ILink_Documento r = EInvoiceHttp.Call(EInvoiceHttp.Url(endpoint, operation, "id", id), username, password, null, out status);
                if (!r.success)
                {
                    errors = EInvoiceHttp.Errors(r, status);
                    return null;
                }
                errors = r.response.errors == null ? "" : string.Join("; ", r.response.errors);
                return r;
            }
            catch (Exception ex)
            {
                errors = ex.Message;
                return null;
            }
        }
    }
}
