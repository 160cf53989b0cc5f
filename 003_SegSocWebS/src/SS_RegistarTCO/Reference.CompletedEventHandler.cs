namespace SegSocWebS.SS_RegistarTCO
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1085.0")]
    public delegate void registarVinculoTCORegimeGeralCompletedEventHandler(object sender, registarVinculoTCORegimeGeralCompletedEventArgs e);
}
