/*
 * Holds one rate period as a COM object: a start date, an end date and a total rate. Each date
 * string treats null and "0001-01-01" as "", as the other record classes do.
 */
using System;
using System.Runtime.InteropServices;

namespace SegSocWebS
{
    [Guid("3C63665A-E7E0-4990-A390-79E77C3E60C3")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(iCSegSocial_Events))]
    public class SegSocPeriodoTaxa : iSegSocPeriodoTaxa
    {
        private string mDataIni = "";

        public string DataIni
        {
            get { return mDataIni; }
            // Example: null becomes "", "0001-01-01" becomes "", and "2021-01-01" is stored
            // unchanged.
            set {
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
            // Same normalisation as DataIni, so a period with no end reads as "".
            set {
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
        /// <summary>
        /// Starts at 0.0, and the setter stores any double unchecked, including negative values or
        /// NaN.
        /// </summary>
        private double mTaxaTotal = 0.0;

        public double TaxaTotal
        {
            get { return mTaxaTotal; }
            set { mTaxaTotal = value; }
        }
    }
}
