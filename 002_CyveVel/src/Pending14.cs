// temporary: until issues 12/13 land
using System;

namespace CyveVel
{
    public class cSign
    {
        public void Init(string server, string db, string login, string pwd, string sslpwd) { throw new NotImplementedException(); }
        public void SignFile(string file, bool b) { throw new NotImplementedException(); }
    }

    public class cESPAP
    {
        public string ProcessDocumentCountry(string endpoint, string user, string pwd, string country, string docType, string xmlFile, ref string messageId) { throw new NotImplementedException(); }
    }

    public class cSaphetyCommunication
    {
        public int ReceiveMessage(string address, string authToken, string entityKey, string receiver, string xmlFile) { throw new NotImplementedException(); }
        public int ErrorCount() { throw new NotImplementedException(); }
        public string[] ErrorA1() { throw new NotImplementedException(); }
    }

    public class cSaphetyCommunication2
    {
        public bool processDocument(string endpoint, string user, string pwd, string xmlFile, string docType, string sellerTaxId, string sellerCountry, ref string documentId, ref string errorCode) { throw new NotImplementedException(); }
    }

    public class cYetSpace
    {
        public bool PostDocument(string endpoint, string user, string pwd, string xmlFile, ref string documentId, ref string errorCode, ref string documentNumber) { throw new NotImplementedException(); }
    }

    public static class cILink
    {
        public static ILink_Documento SendDocument(string endpoint, string authToken, string entityKey, string xmlFile) { throw new NotImplementedException(); }
    }

    public class ILink_Documento { public bool success; public iLink_Response_Documento response; }

    public class iLink_Response_Documento { public string id; public string[] errors; }
}
