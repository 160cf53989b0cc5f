using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace CyveVel
{
    /// <summary>
    /// Client of the second Saphety e-invoicing service (see EInvoiceHttp for the wire format).
    /// Each call returns true when the service answered it; its results and errors come back in
    /// the ref strings (errors joined by "; ").
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("E7241DDE-768D-4703-95B2-F983D63402C7")]
    [ComVisible(true)]
    public class cSaphetyCommunication2 : ISaphetyCommunication2
    {
        /// <summary>
        /// Sends xmlFile as a document of documentType from the seller sellerTaxId (country code
        /// and tax id) of sellerCountry. True when the service accepted it, with the id it issued
        /// in documentId; false with the service's errors, or the failure's message, in errorCode.
        /// </summary>
        public bool processDocument(string endpoint, string username, string password, string xmlFile, string documentType, string sellerTaxId, string sellerCountry, ref string documentId, ref string errorCode)
        {
            try
            {
                HttpStatusCode status;
                ILink_Documento r = EInvoiceHttp.Call(EInvoiceHttp.Url(endpoint, "processDocument", "documentType", documentType, "sellerTaxId", sellerTaxId, "sellerCountry", sellerCountry), username, password, xmlFile, out status);
                if (r.response != null && r.response.id != null) { documentId = r.response.id; }
                if (!r.success) { errorCode = EInvoiceHttp.Errors(r, status); }
                return r.success;
            }
            catch (Exception ex)
            {
                errorCode = ex.Message;
                return false;
            }
        }

        public bool getRequestStatus(string endpoint, string username, string password, string requestid, ref string requeststatus, ref string documentid, ref string errors)
        {
            ILink_Documento r = EInvoiceHttp.Status(endpoint, "getRequestStatus", username, password, requestid, ref errors);
            if (r == null) { return false; }
            requeststatus = r.response.status;
            documentid = r.response.id;
            return true;
        }

        public bool getDocumentStatus(string endpoint, string username, string password, string documentid, ref string documentstatus, ref string errors)
        {
            ILink_Documento r = EInvoiceHttp.Status(endpoint, "getDocumentStatus", username, password, documentid, ref errors);
            if (r == null) { return false; }
            documentstatus = r.response.status;
            return true;
        }

        public String ListaStatus()
        {
            StringBuilder Str = new StringBuilder();
            Str.Append("Pending:Pendente;");
            Str.Append("Accepted:Aceite;");
            Str.Append("Rejected:Rejeitado;");
            return Str.ToString();
        }
    }
}
