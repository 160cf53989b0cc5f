/*
 * Command-line driver for cSegSocial. It picks one of three operations by its first argument, or
 * by the third when an optional "-t timeoutMs" comes first. It passes the remaining positional
 * arguments straight to the matching client call, prints the fields of the object that comes back
 * and turns that object's ok flag into the exit code. Exit code 0 means ok, 1 means the service
 * reported failure, and 2 means the operation word was not recognised.
 */
using System;
using SegSocWebS;

// SegSocExample [-t timeoutMs] pedido   <nissEmpresa> <password> [dataIni dataFim [nissEmpregado]]
//                               dados    <nissEmpresa> <password> <chavePedido>
//                               registar <nissEmpresa> <password> <codEstab> <nissEmpregado> <modalidade> <dataIni> [dataFim]
// The service host comes from SEGSOC_URL (for example http://127.0.0.1:8910).
static class SegSocExample
{
    /// <summary>
    /// A missing positional argument comes back as "" instead of throwing, so omitted optional
    /// arguments such as dataFim or nissEmpregado reach the client calls as empty strings.
    /// </summary>
    static string Arg(string[] a, int i) { return i < a.Length ? a[i] : ""; }

    static int Main(string[] a)
    {
        cSegSocial ss = new cSegSocial();
        int i = 0;
        // The "-t" option is only recognised in first position, and its value is read from a[1].
        // Every later index is then shifted by i: for "-t 5000 dados N P K", op is a[2], niss is
        // a[3], pwd is a[4] and the request key is a[5].
        if (Arg(a, 0) == "-t") { ss.setRequestTimeout(int.Parse(a[1])); i = 2; }
        string op = Arg(a, i), niss = Arg(a, i + 1), pwd = Arg(a, i + 2);
        if (op == "pedido")
        {
            SegSocPedidoQualifTrabReturn r = ss.PedidoQualifTrab(true, niss, pwd, Arg(a, i + 3), Arg(a, i + 4), Arg(a, i + 5));
            Console.WriteLine("ok={0}\nChavePedido={1}", r.ok, r.ChavePedido);
            return Errors(r.ok, r.ErrorCode, r.ErrorDesc, r.ErrorDetail);
        }
        if (op == "dados")
        {
            // The key printed by "pedido" as ChavePedido is the one to pass here as chavePedido.
            SegSocPedidoQualifTrabReturnDados r = ss.getDadosPedidoQualifTrab(true, niss, pwd, Arg(a, i + 3));
            Console.WriteLine("ok={0}\nestado={1} {2} {3}\nEmpregados={4}", r.ok, r.estadoCodigo, r.estadoData, r.estadoMsg, r.getCountEmpregados());
            // The nested lists are walked by position from 0 up to each count, which is the access
            // pattern the COM interfaces expose.
            for (int e = 0; e < r.getCountEmpregados(); e++)
            {
                SegSocEmpregado p = r.getEmpregado(e);
                Console.WriteLine("  {0} {1} nasc={2} EE={3} registo={4} {5} {6}..{7}", p.NissEmpregado, p.NomeEmpregado, p.DataNasce, p.NissEE, p.DataRegistoEE, p.TipoQLF, p.DataIniContrato, p.DataFimContrato);
                for (int k = 0; k < p.getCountEstabelecimentos(); k++)
                {
                    SegSocEstabelecimento s = p.getEstabelecimento(k);
                    Console.WriteLine("    estab {0} {1}, {2}, {3} {4}..{5}", s.Codigo, s.EstabMorada, s.DistritoDesc, s.PaisDesc, s.DataIni, s.DataFim);
                }
                for (int k = 0; k < p.getCountPeriodosTaxa(); k++)
                {
                    SegSocPeriodoTaxa t = p.getPeriodoTaxa(k);
                    Console.WriteLine("    taxa {0} {1}..{2}", t.TaxaTotal, t.DataIni, t.DataFim);
                }
            }
            return Errors(r.ok, r.ErrorCode, r.ErrorDesc, r.ErrorDetail);
        }
        if (op == "registar")
        {
            // codEstab is the only argument parsed to a number, with int.Parse; every other
            // argument is passed as text.
            SegSocResultRegistoTCO r = ss.RegistarTCO(true, niss, pwd, int.Parse(Arg(a, i + 3)), Arg(a, i + 4), Arg(a, i + 5), Arg(a, i + 6), Arg(a, i + 7));
            Console.WriteLine("ok={0}\nresultCodigo={1}\nresultDescritivo={2}", r.ok, r.resultCodigo, r.resultDescritivo);
            return Errors(r.ok, r.ErrorCode, r.ErrorDesc, r.ErrorDetail);
        }
        Console.Error.WriteLine("usage: SegSocExample [-t timeoutMs] pedido|dados|registar <nissEmpresa> <password> ...");
        return 2;
    }

    /// <summary>
    /// The error triple is printed even on success, so the output always has the same lines for a
    /// script to read.
    /// </summary>
    static int Errors(bool ok, string code, string desc, string detail)
    {
        Console.WriteLine("ErrorCode={0}\nErrorDesc={1}\nErrorDetail={2}", code, desc, detail);
        return ok ? 0 : 1;
    }
}
