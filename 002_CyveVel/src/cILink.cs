using System;
using System.Net;

namespace CyveVel
{
    /// <summary>
    /// The iLink call of eInvoicing's iLink entry points (Processa_*_iLink):
    ///     ILink_Documento r = cILink.SendDocument(endPointAddress, authToken, entityKey, xmlfilename);
    /// POSTs the XML file to endpoint (as given) with "Authorization: Bearer authToken" and an
    /// "entityKey" header, and returns the reply read as ILink_Documento: success true with
    /// response.id (the id the service issued), response.number and response.status; success
    /// false with the service's errors in response.errors. It does not throw: when the service
    /// cannot be reached, or the file or reply cannot be read, success is false and
    /// response.errors holds the failure's message.
    /// </summary>
    public static class cILink
    {
        public static ILink_Documento SendDocument(string endpoint, string authToken, string entityKey, string xmlFile)
        {
            try
            {
                HttpStatusCode status;
                ILink_Documento r = EInvoiceHttp.Read<ILink_Documento>(EInvoiceHttp.Send(EInvoiceHttp.Url(endpoint, ""), null, entityKey, authToken, xmlFile, out status));
                if (!r.success)
                {
                    if (r.response == null) { r.response = new iLink_Response_Documento(); }
                    r.response.errors = EInvoiceHttp.ErrorList(r, status);
                }
                return r;
            }
            catch (Exception ex)
            {
                ILink_Documento r = new ILink_Documento();
                r.response = new iLink_Response_Documento();
                r.response.errors = new string[] { ex.Message };
                return r;
            }
        }
    }
}
