/*
 * Holds one employee record as a COM-visible data object: every string property starts as "" and
 * turns a null assignment into "". The date properties also turn the exact string "0001-01-01"
 * into "", so an unset date always reads back as "". Establishments and rate periods sit in two
 * public generic lists. Each list also has a count method and an index getter, so a caller can
 * walk it by position: read the count, then fetch items 0 to count-1.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SegSocWebS
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through iSegSocEmpregado.
    /// The fixed Guid keeps its CLSID the same across builds, so existing registrations still
    /// resolve.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(iCSegSocial_Events))]
    [Guid("5E4AF913-2030-496C-8952-58645FB21BD1")]
    public class SegSocEmpregado : iSegSocEmpregado
    {
        /// <summary>
        /// Every backing field starts as "", so a getter returns "" even before its setter has run.
        /// </summary>
        private string mDataRegistoEE = "";

        public string DataRegistoEE
        {
            get { return mDataRegistoEE; }
            // A null is first replaced by "", then "0001-01-01" is replaced by "". Any other text,
            // such as "2020-05-01" or "0001-01-01T00:00:00", is stored unchanged because the check
            // is an exact string match and no date format is checked.
            set {
                if (value == null)
                {
                    value = "";
                }
                if (value == "0001-01-01")
                {
                    value = "";
                }
                mDataRegistoEE = value;
            }
        }
        private string mDataIniContrato = "";

        public string DataIniContrato {
            get { return mDataIniContrato; }
            // Same null and "0001-01-01" handling as DataRegistoEE.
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
                mDataIniContrato = value;
            }
        }
        private string mDataFimContrato = "";

        public string DataFimContrato {
            get { return mDataFimContrato; }
            // Same null and "0001-01-01" handling as DataRegistoEE, so an open-ended contract
            // reads as "".
            set {
                if (value == null)
                {
                    value = "";
                }
                if (value == "0001-01-01")
                {
                    value = "";
                }
                mDataFimContrato = value;
            }
        }
        private string mDataNasce = "";

        public string DataNasce {
            get { return mDataNasce; }
            // Same null and "0001-01-01" handling as DataRegistoEE.
            set {
                if (value == null)
                {
                    value = "";
                }
                if (value == "0001-01-01")
                {
                    value = "";
                }
                mDataNasce = value;
            }
        }
        private string mNissEmpregado = "";

        public string NissEmpregado
        {
            get { return mNissEmpregado; }
            // Only null is replaced here; no date sentinel applies to identifier or name fields.
            set { 
                if (value == null)
                {
                    value = "";
                }
                mNissEmpregado = value;
            }
        }
        private string mNissEE = "";

        public string NissEE
        {
            get { return mNissEE; }
            set { 
                if (value == null)
                {
                    value = "";
                }
                mNissEE = value; 
            }
        }
        private string mNomeEmpregado = "";

        public string NomeEmpregado
        {
            get { return mNomeEmpregado; }
            set { 
                if (value == null)
                {
                    value = "";
                }
                mNomeEmpregado = value;
             
            }
        }
        private string mTipoQLF = "";

        public string TipoQLF
        {
            get { return mTipoQLF; }
            set {
                if (value == null)
                {
                    value = "";
                }
                mTipoQLF = value;
            }
        }

        /// <summary>
        /// This is a public field, so callers add items straight into the same list that
        /// getCountEstabelecimentos and getEstabelecimento read.
        /// </summary>
        public System.Collections.Generic.List<SegSocEstabelecimento> Estabelecimentos = new System.Collections.Generic.List<SegSocEstabelecimento>();
        public int getCountEstabelecimentos()
        {
            return Estabelecimentos.Count;
        }
        /// <summary>
        /// pos is zero-based. A value below 0 or at least Count makes the List indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public SegSocEstabelecimento getEstabelecimento(int pos)
        {
            return Estabelecimentos[pos];
        }
        /// <summary>
        /// Follows the same pattern as Estabelecimentos: fill the list directly, then read it
        /// through the count and index methods.
        /// </summary>
        public System.Collections.Generic.List<SegSocPeriodoTaxa> PeriodosTaxa = new System.Collections.Generic.List<SegSocPeriodoTaxa>();
        public int getCountPeriodosTaxa()
        {
            return PeriodosTaxa.Count;
        }
        /// <summary>
        /// pos is zero-based, in the range 0 to getCountPeriodosTaxa()-1. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public SegSocPeriodoTaxa getPeriodoTaxa(int pos)
        {
            return PeriodosTaxa[pos];
        }
        
    }
}
