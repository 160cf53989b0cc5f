/*
 * Carries the outcome of a request as a COM object: a success flag, a request key, and three error
 * strings. Unlike the record classes, these setters store null as given. A string starts as ""
 * only until null is assigned.
 */
using System;
using System.Runtime.InteropServices;

namespace SegSocWebS
{
    [Guid("D480B6AA-6602-4E96-82DB-56FF9E172186")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(iCSegSocial_Events))]
    public class SegSocPedidoQualifTrabReturn : iSegSocPedidoQualifTrabReturn
    {
        /// <summary>
        /// Starts false, so the result reads as unsuccessful until a caller sets ok to true.
        /// </summary>
        private bool mok = false;
        
        public bool ok
        {
            get { return mok; }
            set { mok = value; }
        }

        /// <summary>
        /// Stays "" unless it is set, for example when no key was returned.
        /// </summary>
        private string mChavePedido = "";

        public string ChavePedido
        {
            get { return mChavePedido; }
            set { mChavePedido = value; }
        }

        private string mErrorCode = "";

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
