/*
 * Tests cSegSocial against a SegSocServer that runs inside the test process. A class fixture
 * starts the server once for the class, reading segsoc-dados.xml from the test binaries' folder.
 * It writes the server's address into the SEGSOC_URL environment variable and stops the server
 * after the last test. Each test builds its own cSegSocial and checks how each outcome shows in
 * the returned objects' ok, ErrorCode, ErrorDesc and ErrorDetail fields: request keys, worker
 * data, TCO registration, wrong credentials, SOAP faults and timeouts. Every expected value comes
 * from that one data file, so editing the file means editing these assertions.
 */
using System;
using System.IO;
using System.Linq;
using SegSocWebS;
using Xunit;

namespace ObbeRix.Tests
{
    /// <summary>Starts the SegSocServer stand-in on a free loopback port and points SEGSOC_URL at it.</summary>
    public class SegSocServerFixture : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can stop the server; its Port holds the port it actually listens
        /// on.
        /// </summary>
        public SegSocServer.Server Server;

        public SegSocServerFixture()
        {
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "segsoc-dados.xml");
            // Port 0 leaves the choice of port to Start, so the URL can only be built after Start
            // returns, from Server.Port.
            Server = SegSocServer.Server.Start(0, data);
            // The variable is set for the whole process, not for one test.
            Environment.SetEnvironmentVariable("SEGSOC_URL", "http://127.0.0.1:" + Server.Port);
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    public class SegSocialTests : IClassFixture<SegSocServerFixture>
    {
        /// <summary>
        /// Credentials of the first employer in the data file; other tests use a second employer, a
        /// wrong password or an unknown NISS to reach other replies.
        /// </summary>
        const string Niss = "2000000001", Pwd = "segredo1";
        const string Credenciais = "Verifique as credenciais e a adesão ao serviço no portal da Segurança Social Directa!";

        /// <summary>
        /// Taking the fixture as a parameter is what makes xunit build the shared server once for
        /// this class; the tests need nothing else from it.
        /// </summary>
        public SegSocialTests(SegSocServerFixture fixture)
        {
        }

        [Fact]
        public void PedidoQualifTrab_ReturnsAKeyPerRequest()
        {
            cSegSocial ss = new cSegSocial();
            // One request asks by date range without a worker NISS, the other asks for one worker
            // without dates; both must succeed.
            SegSocPedidoQualifTrabReturn r1 = ss.PedidoQualifTrab(true, Niss, Pwd, "2020-01-01", "2024-12-31", "");
            SegSocPedidoQualifTrabReturn r2 = ss.PedidoQualifTrab(false, Niss, Pwd, "", "", "12345678901");
            Assert.True(r1.ok, r1.ErrorDetail);
            Assert.True(r2.ok, r2.ErrorDetail);
            Assert.NotEmpty(r1.ChavePedido);
            // Two requests by the same employer get distinct keys, so a key names one request, not
            // the employer.
            Assert.NotEqual(r1.ChavePedido, r2.ChavePedido);
        }

        [Fact]
        public void GetDados_Array_ReturnsTheWorkerWithWorkplacesAndRatePeriods()
        {
            cSegSocial ss = new cSegSocial();
            // The key from PedidoQualifTrab is passed straight to getDadosPedidoQualifTrab, with
            // the same NISS and password on both calls.
            string chave = ss.PedidoQualifTrab(true, Niss, Pwd, "2020-01-01", "2024-12-31", "12345678901").ChavePedido;
            SegSocPedidoQualifTrabReturnDados d = ss.getDadosPedidoQualifTrab(true, Niss, Pwd, chave);
            Assert.True(d.ok, d.ErrorDetail);
            Assert.Equal(1, d.estadoCodigo);
            Assert.Equal(1, d.getCountEmpregados());
            SegSocEmpregado e = d.getEmpregado(0);
            Assert.Equal("12345678901", e.NissEmpregado);
            Assert.Equal("Ana Maria Silva", e.NomeEmpregado);
            Assert.Equal(Niss, e.NissEE);
            Assert.Equal("1985-04-12", e.DataNasce);
            Assert.Equal("2018-01-02", e.DataIniContrato);
            // A contract with no end comes back as an empty string rather than null.
            Assert.Equal("", e.DataFimContrato);
            Assert.Equal("A01", e.TipoQLF);
            Assert.Equal(2, e.getCountEstabelecimentos());
            Assert.Equal("2", e.getEstabelecimento(1).Codigo);
            Assert.Equal("Porto", e.getEstabelecimento(1).DistritoDesc);
            Assert.Equal("2021-01-01", e.getEstabelecimento(1).DataIni);
            // Workplace 0 ends on 2020-12-31 and workplace 1 starts on 2021-01-01, so the two
            // periods meet with no gap.
            Assert.Equal("2020-12-31", e.getEstabelecimento(0).DataFim);
            Assert.Equal(2, e.getCountPeriodosTaxa());
            // The rate drops from 34.75 to 33.75 for the period starting 2023-01-01; the values
            // are doubles compared exactly.
            Assert.Equal(34.75, e.getPeriodoTaxa(0).TaxaTotal);
            Assert.Equal(33.75, e.getPeriodoTaxa(1).TaxaTotal);
            Assert.Equal("2023-01-01", e.getPeriodoTaxa(1).DataIni);
        }

        [Fact]
        public void GetDados_DataFile_ReturnsEveryWorker()
        {
            // More records than the employer's maxRegistos: the reply carries them as ficheiroDados.
            cSegSocial ss = new cSegSocial();
            // A wider date range with no worker filter matches three workers, enough to exceed
            // maxRegistos.
            string chave = ss.PedidoQualifTrab(true, Niss, Pwd, "2018-01-01", "2023-01-01", "").ChavePedido;
            // The tmp* files present before the call are listed, so that only files created by the
            // call are checked afterwards.
            string[] antes = Directory.GetFiles(Path.GetTempPath(), "tmp*");
            SegSocPedidoQualifTrabReturnDados d = ss.getDadosPedidoQualifTrab(true, Niss, Pwd, chave);
            Assert.True(d.ok, d.ErrorDetail);
            // No temporary file of the call stays behind.
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "tmp*").Except(antes).Where(f => f.EndsWith("_segsoc.xml") || new FileInfo(f).Length == 0));
            // All three workers are read from the data file, not only as many as maxRegistos
            // allows.
            Assert.Equal(3, d.getCountEmpregados());
            SegSocEmpregado e = d.getEmpregado(1);
            Assert.Equal("Bruno Costa Pereira", e.NomeEmpregado);
            Assert.Equal("12345678902", e.NissEmpregado);
            Assert.Equal("2023-02-28", e.DataFimContrato);
            Assert.Equal("Avenida dos Aliados 20, 4000-064 Porto", e.getEstabelecimento(0).EstabMorada);
            Assert.Equal(34.75, e.getPeriodoTaxa(0).TaxaTotal);
            // A workplace period that is still open also comes back with an empty DataFim.
            Assert.Equal("", d.getEmpregado(0).getEstabelecimento(1).DataFim);

            // A data file whose worker lacks nomePS: the error reaches the caller and the file is deleted.
            string f = Path.GetTempFileName();
            // A single worker record that has dates, both NISS values and a qualification type,
            // but no nomePS element.
            File.WriteAllText(f, "<qualificacoesTrabalhadores><trabalhadoresQualificacoes><dataEntradaRegistoEE>2018-01-02</dataEntradaRegistoEE><dataFimQlf/>"
                + "<dataInicioQlf>2018-01-02</dataInicioQlf><dataNascimentoTrabalhador>1985-04-12</dataNascimentoTrabalhador><nissEE>2000000001</nissEE>"
                + "<nissPS>12345678901</nissPS><tipoQlf>A01</tipoQlf></trabalhadoresQualificacoes></qualificacoesTrabalhadores>");
            // ProcessaResultFicheiro is called directly on the hand-written file, and the
            // exception reaches the caller instead of turning into an ok=false result.
            Assert.Throws<NullReferenceException>(() => ss.ProcessaResultFicheiro(f));
            // The file is removed even though processing threw.
            Assert.False(File.Exists(f));
        }

        [Fact]
        public void RegistarTCO_ReturnsResultCodeAndText()
        {
            cSegSocial ss = new cSegSocial();
            // A successful registration returns resultCodigo 0 and a description that names the
            // worker.
            SegSocResultRegistoTCO r = ss.RegistarTCO(true, Niss, Pwd, 1, "12345678905", "B01", "2025-01-01", "2025-12-31");
            Assert.True(r.ok, r.ErrorDetail);
            Assert.Equal(0, r.resultCodigo);
            Assert.Contains("Eva Rodrigues Matos", r.resultDescritivo);
            // The same worker is registered again from 2025-06-01, inside the first contract, with
            // a single space as end date. The call still returns ok=true, and the refusal arrives
            // as resultCodigo 1.
            r = ss.RegistarTCO(true, Niss, Pwd, 1, "12345678905", "A01", "2025-06-01", " ");
            Assert.True(r.ok, r.ErrorDetail);
            Assert.Equal(1, r.resultCodigo);
            Assert.Contains("já tem um vínculo", r.resultDescritivo);
        }

        [Fact]
        public void WrongCredentials_Map401ToTheCredentialsMessage()
        {
            cSegSocial ss = new cSegSocial();
            // PedidoQualifTrab and getDados fail because of a wrong password, and RegistarTCO
            // fails because of an unknown employer NISS.
            SegSocPedidoQualifTrabReturn p = ss.PedidoQualifTrab(true, Niss, "errada", "", "", "");
            SegSocPedidoQualifTrabReturnDados d = ss.getDadosPedidoQualifTrab(true, Niss, "errada", "X");
            SegSocResultRegistoTCO r = ss.RegistarTCO(true, "2000000009", Pwd, 1, "12345678905", "A01", "2025-01-01", "");
            Assert.False(p.ok);
            Assert.False(d.ok);
            Assert.False(r.ok);
            // The HTTP status becomes ErrorCode as text, and ErrorDesc holds the same fixed
            // credentials message whichever operation failed.
            Assert.Equal("401", p.ErrorCode);
            Assert.Equal("401", d.ErrorCode);
            Assert.Equal("401", r.ErrorCode);
            Assert.Equal(Credenciais, p.ErrorDesc);
            Assert.Equal(Credenciais, d.ErrorDesc);
            Assert.Equal(Credenciais, r.ErrorDesc);
        }

        [Fact]
        public void SoapFault_MapsErrorCodeReasonAndValidationDetails()
        {
            cSegSocial ss = new cSegSocial();
            // Workplace 9, a three-digit worker NISS and a B01 contract without end date each add
            // one validation message.
            SegSocResultRegistoTCO r = ss.RegistarTCO(true, Niss, Pwd, 9, "123", "B01", "2025-06-01", "");
            Assert.False(r.ok);
            Assert.Equal("IDQ-VAL", r.ErrorCode);
            Assert.Equal("O pedido não passou a validação", r.ErrorDesc);
            // ErrorDetail lists each validation detail in the server's order as its message, CRLF,
            // the offending element as XML, then CRLF.
            Assert.Equal("nissPS deve ter 11 dígitos\r\n<nissPS>123</nissPS>\r\n"
                + "codigoEstabelecimento não pertence à entidade empregadora\r\n<codigoEstabelecimento>9</codigoEstabelecimento>\r\n"
                + "dataFimQlf é obrigatória num contrato a termo\r\n<modalidadeContrato>B01</modalidadeContrato>\r\n", r.ErrorDetail);

            // A start date after the end date is refused by validation too, with the same IDQ-VAL
            // code.
            SegSocPedidoQualifTrabReturn p = ss.PedidoQualifTrab(true, Niss, Pwd, "2024-01-01", "2023-01-01", "");
            Assert.False(p.ok);
            Assert.Equal("IDQ-VAL", p.ErrorCode);
            Assert.Contains("dataInicioPesquisa é posterior a dataFimPesquisa", p.ErrorDetail);

            // For an unknown key the fault code is IDQ-002 and the key appears in ErrorDesc; the
            // fault has no validation details, so ErrorDetail is empty rather than null.
            SegSocPedidoQualifTrabReturnDados d = ss.getDadosPedidoQualifTrab(true, Niss, Pwd, "CHAVE-INEXISTENTE");
            Assert.False(d.ok);
            Assert.Equal("IDQ-002", d.ErrorCode);
            Assert.Contains("CHAVE-INEXISTENTE", d.ErrorDesc);
            Assert.Equal("", d.ErrorDetail);
        }

        [Fact]
        public void Timeout_MapsToMinus1000WithTheMessage()
        {
            // The second employer's answers take 3 s.
            cSegSocial ss = new cSegSocial();
            // The limit is set shorter than the second employer's delay, so this request must time
            // out.
            ss.setRequestTimeout(300);
            SegSocPedidoQualifTrabReturn p = ss.PedidoQualifTrab(true, "2000000002", "segredo2", "", "", "");
            Assert.False(p.ok);
            // A timeout is reported as ErrorCode -1000, with ErrorDetail starting with the
            // exception type, here a WebException rather than a SOAP fault.
            Assert.Equal("-1000", p.ErrorCode);
            Assert.Contains("timed out", p.ErrorDesc);
            Assert.StartsWith("type:System.Net.WebException", p.ErrorDetail);
        }
    }
}
