using System.Windows.Forms;

namespace CyveVel
{
    /// <summary>
    /// Nothing is validated, so null or empty strings are stored as given.
    /// </summary>
    public class opToSign
    {
        string _listaAppId;
        string _opID;
        string _Caption;
        string _Obs;
        bool _Splitter;
        /// <summary>
        /// Elemento of the opToSign list
        /// </summary>
        /// <param name="_listaAppID">Separated by # of AppicationID to sign</param>
        /// <param name="_opID">ID of the operator</param>
        /// <param name="_Caption">Caption of the file</param>
        /// <param name="_Obs">Postion to appea</param>
        public opToSign(string _listaAppID, string _opID, string _Caption, string _Obs)
        {
            // Parameters named like the fields hide them here, so values must go through the
            // properties; writing "_opID = _opID" would leave the field unset.
            listaAppId = _listaAppID; opID = _opID; Caption = _Caption; Obs = _Obs; Splitter = false;
        }
        /// <summary>
        /// Only this overload can mark an entry as a separator.
        /// </summary>
        public opToSign(string _listaAppID, string _opID, string _Caption, string _Obs, bool _Splitter)
        {
            listaAppId = _listaAppID; opID = _opID; Caption = _Caption; Obs = _Obs; Splitter = _Splitter;
        }
        public string listaAppId { get { return _listaAppId; } set { _listaAppId = value; } }
        public string opID { get { return _opID; } set { _opID = value; } }
        public string Caption { get { return _Caption; } set { _Caption = value; } }
        public string Obs { get { return _Obs; } set { _Obs = value; } }
        public bool Splitter { get { return _Splitter; } set { _Splitter = value; } }
    }
}
