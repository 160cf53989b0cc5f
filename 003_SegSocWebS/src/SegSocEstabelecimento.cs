/*
 * Holds one establishment entry as a COM-visible object, reached through iSegSocEstabelecimento.
 * Every string property starts as "" and stores "" when given null. The two date properties also
 * store "" when given "0001-01-01", so no property ever returns null.
 */
using System;
using System.Runtime.InteropServices;

namespace SegSocWebS
{
    /// <summary>
    /// COM exposure works as in SegSocEmpregado: no automatic class interface and a fixed CLSID.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(iCSegSocial_Events))]
    [Guid("1E645967-FD4B-4590-9A27-3513308B91C6")]
    public class SegSocEstabelecimento : iSegSocEstabelecimento
    {
        private string mCodigo="";     

        public string Codigo
        {
            get { return mCodigo; }
            // A null code is stored as "". Empty and whitespace strings are kept as given.
            set {
                if (value == null) {
                    value = "";
                }
                mCodigo = value;
            }
        }

        private string mDataIni="";

        public string DataIni {
            get { return mDataIni; }
            // Example: setting DataIni to "0001-01-01" or null leaves mDataIni as "". Setting it
            // to "2019-03-01" stores that text unchanged.
            set
            {
                if (value == null)
                {
                    value = "";
                }
                if (value == "0001-01-01")
                {
                    value = "";
                }
                mDataIni = value;
            }
        }

        private string mDataFim = "";

        public string DataFim
        {
            get { return mDataFim; }
            // Same rule as DataIni, so an establishment with no end date reports "".
            set
            {
                if (value == null)
                {
                    value = "";
                }
                if (value == "0001-01-01")
                {
                    value = "";
                }
                mDataFim = value;
            }
        }
        private string mDistritoDesc = "";

        public string DistritoDesc {
            get { return mDistritoDesc; }
            set
            {
                if (value == null)
                {
                    value = "";
                }
                mDistritoDesc = value;
            }
        }

        private string mPaisDesc = "";

        public string PaisDesc {
            get { return mPaisDesc; }
            set
            {
                if (value == null)
                {
                    value = "";
                }
                mPaisDesc = value;
            }
        }
        private string mEstabMorada = "";

        public string EstabMorada
        {
            get { return mEstabMorada; }
            // Only null is replaced; the address text is stored as given.
            set {
                if (value == null)
                {
                    value = "";
                }
                mEstabMorada = value;
            }
        }
    }
}
