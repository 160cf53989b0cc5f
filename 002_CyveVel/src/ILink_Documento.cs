/*
 * Data contract carrying a success flag and a nested iLink_Response_Documento, serialized under
 * the lowercase member names "success" and "response".
 */
using System.Xml.Serialization;

namespace CyveVel
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ILink_Documento
    {
        private bool successField;
        private iLink_Response_Documento responseField;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "success")]
        public bool success
        {
            get { return successField; }
            set { successField = value; }
        }

        /// <summary>
        /// The backing field has no initializer, so this stays null until it is assigned or
        /// deserialized.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "response")]
        public iLink_Response_Documento response
        {
            get { return responseField; }
            set { responseField = value; }
        }
    }
}
