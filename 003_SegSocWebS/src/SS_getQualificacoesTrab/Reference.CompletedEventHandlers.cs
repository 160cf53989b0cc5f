namespace SegSocWebS.SS_getQualificacoesTrab
{
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1085.0")]
    public delegate void getDadosCompletedEventHandler(object sender, getDadosCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1085.0")]
    public delegate void getQualificacoesTrabalhadoresVinculadosEECompletedEventHandler(object sender, getQualificacoesTrabalhadoresVinculadosEECompletedEventArgs e);
}
