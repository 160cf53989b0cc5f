/*
 * Carries the status of a request and any employee records it returned, as a COM object. A status
 * code, date and message sit beside the same success flag and error strings as
 * SegSocPedidoQualifTrabReturn. Employees go into a public list and are read back by count and
 * zero-based index.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SegSocWebS
{
    [Guid("464E4F2F-8AFF-488C-BB4D-203C7C9D7376")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(iCSegSocial_Events))]
    public class SegSocPedidoQualifTrabReturnDados : iSegSocPedidoQualifTrabReturnDados
    {
        private bool mok = false;

        public bool ok
        {
            get { return mok; }
            set { mok = value; }
        }

        /// <summary>
        /// Starts at -1, so a reader can tell that no status code was assigned.
        /// </summary>
        private int mestadoCodigo = -1;

        public int estadoCodigo
        {
            get { return mestadoCodigo; }
            set { mestadoCodigo = value; }
        }

        /// <summary>
        /// Holds the date as plain text and stores null as given. Unlike the record classes, it has
        /// no "0001-01-01" handling.
        /// </summary>
        private string mestadoData = "";

        public string estadoData {
            get { return mestadoData; }
            set { mestadoData = value; }
        }
        private string mestadoMsg = "";

        public string estadoMsg {
            get { return mestadoMsg; }
            set { mestadoMsg = value; }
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

        /// <summary>
        /// Callers fill this list directly. Each SegSocEmpregado in it brings its own establishment
        /// and rate-period lists.
        /// </summary>
        public System.Collections.Generic.List<SegSocEmpregado> Empregados = new System.Collections.Generic.List<SegSocEmpregado>();

        public int getCountEmpregados()
        {
            return Empregados.Count;
        }

        /// <summary>
        /// pos runs from 0 to getCountEmpregados()-1. Values outside that range throw
        /// ArgumentOutOfRangeException from the List indexer.
        /// </summary>
        public SegSocEmpregado getEmpregado(int pos)
        {
            return Empregados[pos];
        }
    }
}
