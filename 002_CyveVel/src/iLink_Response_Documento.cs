using System.Runtime.Serialization;

namespace CyveVel
{
    /// <summary>
    /// The "response" member of a service reply (ILink_Documento): the id the service gave the
    /// document, its number, its status code and text, the document itself when it is fetched,
    /// and the service's error texts. Members the reply leaves out stay null.
    /// </summary>
    [DataContract()]
    public class iLink_Response_Documento
    {
        private string idField;
        private string numberField;
        private string statusField;
        private string descriptionField;
        private string documentField;
        private string[] errorsField;

        [DataMember(Name = "id")]
        public string id
        {
            get { return idField; }
            set { idField = value; }
        }

        [DataMember(Name = "number")]
        public string number
        {
            get { return numberField; }
            set { numberField = value; }
        }

        [DataMember(Name = "status")]
        public string status
        {
            get { return statusField; }
            set { statusField = value; }
        }

        [DataMember(Name = "description")]
        public string description
        {
            get { return descriptionField; }
            set { descriptionField = value; }
        }

        [DataMember(Name = "document")]
        public string document
        {
            get { return documentField; }
            set { documentField = value; }
        }

        [DataMember(Name = "errors")]
        public string[] errors
        {
            get { return errorsField; }
            set { errorsField = value; }
        }
    }
}
