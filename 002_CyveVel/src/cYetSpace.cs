using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace CyveVel
{
    /// <summary>
    /// Client of the YetSpace e-invoicing service (see EInvoiceHttp for the wire format).
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("5AF8C410-6482-4979-9BBE-754AC6868386")]
    [ComVisible(true)]
    public class cYetSpace : IcYetSpace
    {
        /// <summary>
        /// Posts xmlFile. True when the service accepted it, with the id it issued in documentId
        /// and the document's number in documentNumber; false with the service's errors (joined
        /// by "; "), or the failure's message, in errorCode.
        /// </summary>
        public bool PostDocument(string endpoint, string username, string password, string xmlFile, ref string documentId, ref string errorCode, ref string documentNumber)
        {
            try
            {
                HttpStatusCode status;
                ILink_Documento r = EInvoiceHttp.Call(EInvoiceHttp.Url(endpoint, "PostDocument"), username, password, xmlFile, out status);
                if (r.response != null && r.response.id != null)
                {
                    documentId = r.response.id;
                    documentNumber = r.response.number;
                }
                if (!r.success) { errorCode = EInvoiceHttp.Errors(r, status); }
                return r.success;
            }
            catch (Exception ex)
            {
                errorCode = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// True when the service answered, with the status it holds for requestid and the errors
        /// it found in that document; false with the call's errors.
        /// </summary>
        public bool getTransactionStatus(string endpoint, string username, string password, string requestid, ref string requeststatus, ref string errors)
        {
            ILink_Documento r = EInvoiceHttp.Status(endpoint, "getTransactionStatus", username, password, requestid, ref errors);
            if (r == null) { return false; }
            requeststatus = r.response.status;
            return true;
        }

        public string ListaStatus()
        {
            StringBuilder Str = new StringBuilder();
            Str.Append("Pending:Pendente;");
            Str.Append("Accepted:Aceite;");
            Str.Append("Rejected:Rejeitado;");
            return Str.ToString();
        }
    }
}
