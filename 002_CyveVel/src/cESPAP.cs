using System;
using System.Net;
using System.Runtime.InteropServices;

namespace CyveVel
{
    /// <summary>
    /// Client of the eSPap e-invoicing service (see EInvoiceHttp for the wire format).
    /// </summary>
    [Guid("0720D1A8-F0E4-4327-84E4-5731F3546DEC")]
    [ComVisible(true)]
    public class cESPAP
    {
        /// <summary>
        /// Sends xmlFile as a document of documentType ("INVOICE", "DEBIT_NOTE", "CREDIT_NOTE")
        /// from country. Returns "" when the service accepted it, with its id in messageId;
        /// otherwise the service's error texts joined by "; ", or the message of the failure
        /// (unreachable service, unreadable file or reply).
        /// </summary>
        public string ProcessDocumentCountry(string endpoint, string user, string password, string country, string documentType, string xmlFile, ref string messageId)
        {
            try
            {
                HttpStatusCode status;
                ILink_Documento r = EInvoiceHttp.Call(EInvoiceHttp.Url(endpoint, "ProcessDocumentCountry", "country", country, "documentType", documentType), user, password, xmlFile, out status);
                if (r.response != null && r.response.id != null) { messageId = r.response.id; }
                if (r.success) { return ""; }
                return EInvoiceHttp.Errors(r, status);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
