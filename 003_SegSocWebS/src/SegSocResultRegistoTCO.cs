/*
 * Reports the result of a registration call as a COM object through iSetSocResultRegistoTCO. It
 * holds a success flag, a numeric result code, a result description and three error strings. Of
 * the strings, only resultDescritivo replaces null with "". The error setters store whatever they
 * are given.
 */
using System;
using System.Runtime.InteropServices;

namespace SegSocWebS
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(iCSegSocial_Events))]
    [Guid("58F0E62F-2C39-46E3-9A53-D6B1A520BAC9")]
    public class SegSocResultRegistoTCO : iSetSocResultRegistoTCO
    {
        /// <summary>
        /// Starts false until a caller marks the call as successful.
        /// </summary>
        private bool mok = false;

        public bool ok {
            get { return mok; }
            set { mok = value; }
        }
        /// <summary>
        /// Defaults to 0 rather than -1 as used in SegSocPedidoQualifTrabReturnDados, so an unset
        /// code cannot be told apart from an assigned 0.
        /// </summary>
        private int mresultCodigo = 0;

        public int resultCodigo
        {
            get { return mresultCodigo; }
            set { mresultCodigo = value; }
        }


        private string mresultDescritivo = "";

        public string resultDescritivo
        {
            get { return mresultDescritivo; }
            // A null description is stored as "", so this getter never returns null.
            set {
                if (value == null)
                {
                    value = "";
                }
                mresultDescritivo = value;
            }
        }
        private string mErrorCode = "";

        /// <summary>
        /// Stores null as given, unlike resultDescritivo.
        /// </summary>
        public string ErrorCode {
            get { return mErrorCode; }
            set { mErrorCode = value; }
        }

        private string mErrorDesc = "";

        public string ErrorDesc {
            get { return mErrorDesc; }
            set { mErrorDesc = value; }
        }
        private string mErrorDetail = "";

        public string ErrorDetail {
            get { return mErrorDetail; }
            set { mErrorDetail = value; }
        }
    }
}
