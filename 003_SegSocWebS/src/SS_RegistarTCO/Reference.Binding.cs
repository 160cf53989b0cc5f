namespace SegSocWebS.SS_RegistarTCO
{
    using System;
    using System.ComponentModel;
    using System.Web.Services;

    // The binding a SoapHttpClientProtocol proxy must carry, or its constructor throws.
    [WebServiceBinding(Name="registarVinculoTCORegimeGeralSoapBinding", Namespace="URN:ws-idq5")]
    public partial class wsIdqRegistarTCO
    {
    }

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1085.0")]
    public partial class registarVinculoTCORegimeGeralCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal registarVinculoTCORegimeGeralCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public registarVinculoTCORegimeGeralResponse Result
        {
            get { this.RaiseExceptionIfNecessary(); return ((registarVinculoTCORegimeGeralResponse)(this.results[0])); }
        }
    }
}
