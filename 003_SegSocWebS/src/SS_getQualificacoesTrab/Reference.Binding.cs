namespace SegSocWebS.SS_getQualificacoesTrab
{
    using System;
    using System.ComponentModel;
    using System.Web.Services;

    // The binding a SoapHttpClientProtocol proxy must carry, or its constructor throws.
    [WebServiceBinding(Name="WsIdqQualificacoesTrabalhadoresVinculadosEE_RequestSoapBinding", Namespace="URN:ws-idq5")]
    public partial class WsIdqQualificacoesTrabalhadoresVinculadosEE_Request
    {
    }

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1085.0")]
    public partial class getDadosCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal getDadosCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public getDadosResponse Result
        {
            get { this.RaiseExceptionIfNecessary(); return ((getDadosResponse)(this.results[0])); }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1085.0")]
    public partial class getQualificacoesTrabalhadoresVinculadosEECompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal getQualificacoesTrabalhadoresVinculadosEECompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public getQualificacoesTrabalhadoresVinculadosEEResponse Result
        {
            get { this.RaiseExceptionIfNecessary(); return ((getQualificacoesTrabalhadoresVinculadosEEResponse)(this.results[0])); }
        }
    }
}
