// Stand-in for the social-security SOAP services that 003_SegSocWebS calls (hosts preapp./app.
// seg-social.pt, which cannot be reached here). SOAP 1.1 document/literal over HTTP on 127.0.0.1:
//   URN:ws-idq5:getQualificacoesTrabalhadoresVinculadosEE  -> a new key for the search it keeps
//   URN:ws-idq5:getDados                                   -> the records kept under that key,
//                                                             as an array or a base64 data file
//   URN:ws-idq5:registarVinculoTCORegimeGeral              -> registers a qualification
// A POST without Authorization gets 401 + WWW-Authenticate: Basic; wrong credentials get 401 again.
// Bad input gets a SOAP fault (HTTP 500) whose detail holds con:errorCode, con:reason and
// con:details/con1:ValidationFailureDetail. The employers, workplaces, workers' qualifications and
// rate periods come from its data file (segsoc-dados.xml); keys and registrations live in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace SegSocServer
{
    public class Server
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        static readonly XNamespace QIn = "URN:getQualificacoesTrabalhadoresVinculadosEE_IN.ws";
        static readonly XNamespace QOut = "URN:getQualificacoesTrabalhadoresVinculadosEE_OUT.ws";
        static readonly XNamespace DOut = "URN:getDados_OUT.ws";
        static readonly XNamespace ROut = "URN:registarVinculoTCORegimeGeral_OUT.ws";
        static readonly XNamespace Con = "urn:seg-social:ws:context";
        static readonly XNamespace Con1 = "urn:seg-social:ws:validation";
        const string PathQualif = "/ws/idq/WsIdqQualificacoesTrabalhadoresVinculadosEE_Request";
        const string PathTCO = "/ws/idq/registarVinculoTCORegimeGeral";

        class Pedido
        {
            public string Empresa;
            public DateTime Data;
            public List<XElement> Registos;
        }

        class Falha : Exception
        {
            public string Codigo;
            public List<string[]> Detalhes = new List<string[]>();
            public Falha(string codigo, string razao) : base(razao) { Codigo = codigo; }
        }

        readonly HttpListener listener = new HttpListener();
        readonly XElement dados;
        readonly Dictionary<string, Pedido> pedidos = new Dictionary<string, Pedido>();
        public int Port { get; private set; }

        Server(XElement dados) { this.dados = dados; }

        /// <summary>Listens on 127.0.0.1:port (0 = a free port) with the data of dataFile.</summary>
        public static Server Start(int port, string dataFile)
        {
            if (port == 0)
            {
                TcpListener t = new TcpListener(IPAddress.Loopback, 0);
                t.Start();
                port = ((IPEndPoint)t.LocalEndpoint).Port;
                t.Stop();
            }
            Server s = new Server(XElement.Load(dataFile));
            s.Port = port;
            s.listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            s.listener.Start();
            new Thread(s.Loop) { IsBackground = true }.Start();
            return s;
        }

        public void Stop()
        {
            listener.Close();
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            try
            {
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                XElement empresa = Autentica(ctx.Request.Headers["Authorization"]);
                if (empresa == null)
                {
                    ctx.Response.StatusCode = 401;
                    ctx.Response.StatusDescription = "Unauthorized";
                    ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"seg-social\"");
                    ctx.Response.Close();
                    return;
                }
                int atraso = (int?)empresa.Attribute("atrasoMs") ?? 0;
                if (atraso > 0) { Thread.Sleep(atraso); }
                string action = (ctx.Request.Headers["SOAPAction"] ?? "").Trim('"');
                string path = ctx.Request.Url.AbsolutePath;
                XElement reply;
                try
                {
                    XElement op = XDocument.Parse(body).Root.Element(Soap + "Body").Elements().First();
                    lock (pedidos)
                    {
                        if (action == "URN:ws-idq5:getQualificacoesTrabalhadoresVinculadosEE" && path == PathQualif) { reply = PedidoQualif(empresa, op); }
                        else if (action == "URN:ws-idq5:getDados" && path == PathQualif) { reply = GetDados(empresa, op); }
                        else if (action == "URN:ws-idq5:registarVinculoTCORegimeGeral" && path == PathTCO) { reply = Registar(empresa, op); }
                        else { throw new Falha("IDQ-000", "Operação desconhecida: " + action + " em " + path); }
                    }
                }
                catch (Falha f)
                {
                    Envia(ctx, 500, Fault(f, path));
                    return;
                }
                Envia(ctx, 200, reply);
            }
            catch (Exception)
            {
                // The client went away (for example after its timeout).
                try { ctx.Response.Abort(); } catch { }
            }
        }

        XElement Autentica(string header)
        {
            if (header == null || !header.StartsWith("Basic ")) { return null; }
            string[] up = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
            return dados.Elements("empresa").FirstOrDefault(e => (string)e.Attribute("niss") == up[0] && up.Length == 2 && (string)e.Attribute("password") == up[1]);
        }

        static void Envia(HttpListenerContext ctx, int status, XElement body)
        {
            XElement env = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soapenv", Soap.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "xsi", Xsi.NamespaceName), new XElement(Soap + "Body", body));
            byte[] bytes = new UTF8Encoding(false).GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + env.ToString(SaveOptions.DisableFormatting));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        static XElement Fault(Falha f, string path)
        {
            XElement detalhe = new XElement(Con + "fault", new XAttribute(XNamespace.Xmlns + "con", Con.NamespaceName),
                new XElement(Con + "errorCode", f.Codigo), new XElement(Con + "reason", f.Message));
            if (f.Detalhes.Count > 0)
            {
                detalhe.Add(new XElement(Con + "details", f.Detalhes.Select(d => new XElement(Con1 + "ValidationFailureDetail",
                    new XAttribute(XNamespace.Xmlns + "con1", Con1.NamespaceName),
                    new XElement(Con1 + "message", d[0]), new XElement(Con1 + "xmlLocation", d[1] == null ? null : XElement.Parse(d[1]))))));
            }
            detalhe.Add(new XElement(Con + "location", new XElement(Con + "path", path)));
            return new XElement(Soap + "Fault", new XElement("faultcode", "soapenv:Server"),
                new XElement("faultstring", f.Codigo + ": " + f.Message), new XElement("detail", detalhe));
        }

        // A field of the request by its local name; null when absent, empty or xsi:nil.
        static string Campo(XElement parent, string name)
        {
            XElement e = parent.Descendants().FirstOrDefault(x => x.Name.LocalName == name);
            if (e == null || (bool?)e.Attribute(Xsi + "nil") == true || e.Value.Trim().Length == 0) { return null; }
            return e.Value.Trim();
        }

        static string Local(XElement parent, string name)
        {
            XElement e = parent.Descendants().FirstOrDefault(x => x.Name.LocalName == name);
            return e == null ? null : new XElement(e.Name.LocalName, e.Value).ToString(SaveOptions.DisableFormatting);
        }

        static DateTime? Data(string v)
        {
            DateTime d;
            if (v == null) { return null; }
            return DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }

        // xsd:dateTime with this machine's offset, so the client reads back the same local day.
        static string Xml(DateTime d) { return DateTime.SpecifyKind(d, DateTimeKind.Local).ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture); }

        static void Valida(Falha f, bool ok, string mensagem, XElement req, string campo)
        {
            if (!ok) { f.Detalhes.Add(new[] { mensagem, Local(req, campo) }); }
        }

        static void Falhou(Falha f)
        {
            if (f.Detalhes.Count > 0) { throw f; }
        }

        XElement PedidoQualif(XElement empresa, XElement op)
        {
            XElement p = op.Descendants().FirstOrDefault(x => x.Name.LocalName == "TrabalhadorVinculoEEPesquisaSimplesPTVO_1");
            if (p == null) { throw new Falha("IDQ-VAL", "Pedido sem TrabalhadorVinculoEEPesquisaSimplesPTVO_1"); }
            string sIni = Campo(p, "dataInicioPesquisa"), sFim = Campo(p, "dataFimPesquisa"), niss = Campo(p, "nissPS");
            DateTime? ini = Data(sIni), fim = Data(sFim);
            Falha f = new Falha("IDQ-VAL", "O pedido não passou a validação");
            Valida(f, sIni == null || ini.HasValue, "dataInicioPesquisa não é uma data válida", p, "dataInicioPesquisa");
            Valida(f, sFim == null || fim.HasValue, "dataFimPesquisa não é uma data válida", p, "dataFimPesquisa");
            Valida(f, !(ini.HasValue && fim.HasValue) || ini <= fim, "dataInicioPesquisa é posterior a dataFimPesquisa", p, "dataInicioPesquisa");
            Valida(f, niss == null || Regex.IsMatch(niss, @"^\d{11}$"), "nissPS deve ter 11 dígitos", p, "nissPS");
            Falhou(f);
            List<XElement> registos = empresa.Elements("qualificacao").Where(q =>
                (niss == null || (string)q.Attribute("niss") == niss)
                && (!fim.HasValue || Data((string)q.Attribute("inicio")) <= fim)
                && (!ini.HasValue || q.Attribute("fim") == null || Data((string)q.Attribute("fim")) >= ini.Value.Date))
                .Select(q => new XElement(q)).ToList();
            string chave = Guid.NewGuid().ToString("N").ToUpperInvariant();
            pedidos[chave] = new Pedido { Empresa = (string)empresa.Attribute("niss"), Data = DateTime.Now, Registos = registos };
            return new XElement("getQualificacoesTrabalhadoresVinculadosEEResponse",
                new XElement("getQualificacoesTrabalhadoresVinculadosEEResponse", new XElement(QOut + "chave", chave)));
        }

        XElement GetDados(XElement empresa, XElement op)
        {
            string chave = Campo(op, "chave");
            Falha f = new Falha("IDQ-VAL", "O pedido não passou a validação");
            Valida(f, chave != null, "chave é obrigatória", op, "chave");
            Falhou(f);
            Pedido p;
            if (!pedidos.TryGetValue(chave, out p) || p.Empresa != (string)empresa.Attribute("niss"))
            {
                throw new Falha("IDQ-002", "Não existe pedido com a chave " + chave + " para esta entidade empregadora");
            }
            XElement result = new XElement(DOut + "result", new XElement(QOut + "estado",
                new XElement(QIn + "codigoEstado", p.Registos.Count > 0 ? "1" : "2"),
                new XElement(QIn + "dataEstado", Xml(p.Data)),
                new XElement(QIn + "mensagemEstado", p.Registos.Count > 0 ? "Pedido processado: " + p.Registos.Count + " qualificações" : "Não existem qualificações para os critérios do pedido")));
            if (p.Registos.Count > ((int?)empresa.Attribute("maxRegistos") ?? int.MaxValue))
            {
                // Data file: the same fields as direct children in no namespace, every one present.
                XElement ficheiro = new XElement("qualificacoesTrabalhadores", p.Registos.Select(q => Registo(XNamespace.None, empresa, q, true)));
                byte[] bytes = new UTF8Encoding(false).GetBytes(ficheiro.ToString());
                result.Add(new XElement(QOut + "ficheiroDados", Convert.ToBase64String(bytes)));
            }
            else
            {
                result.Add(new XElement(QOut + "trabalhadoresQualificacoes", p.Registos.Select(q => Registo(QIn, empresa, q, false)).Select(r => { r.Name = QOut + r.Name.LocalName; return r; })));
            }
            return new XElement("getDadosResponse", new XElement("getDadosResponse", result));
        }

        // One qualification as TrabalhadorQualificacaoVinculoEEPTVO (array) or as a
        // trabalhadoresQualificacoes element of the data file (empty elements for open dates).
        static XElement Registo(XNamespace ns, XElement empresa, XElement q, bool ficheiro)
        {
            Func<XElement, string, string, XElement> data = (e, a, name) => e.Attribute(a) != null
                ? new XElement(ns + name, Xml(Data((string)e.Attribute(a)).Value))
                : (ficheiro ? new XElement(ns + name, "") : null);
            return new XElement(ns + (ficheiro ? "trabalhadoresQualificacoes" : "TrabalhadorQualificacaoVinculoEEPTVO"),
                new XElement(ns + "dataEntradaRegistoEE", Xml(Data((string)q.Attribute("registo")).Value)),
                data(q, "fim", "dataFimQlf"),
                new XElement(ns + "dataInicioQlf", Xml(Data((string)q.Attribute("inicio")).Value)),
                new XElement(ns + "dataNascimentoTrabalhador", Xml(Data((string)q.Attribute("nascimento")).Value)),
                new XElement(ns + "nissEE", (string)empresa.Attribute("niss")),
                new XElement(ns + "nissPS", (string)q.Attribute("niss")),
                new XElement(ns + "nomePS", (string)q.Attribute("nome")),
                new XElement(ns + "tipoQlf", (string)q.Attribute("tipo")),
                Lista(ns, ficheiro, "estabelecimentosTrabalhador", "EstabelecimentosTrabalhadorMoradaPTVO", q.Elements("estab").Select(s =>
                {
                    XElement est = empresa.Elements("estabelecimento").First(x => (string)x.Attribute("codigo") == (string)s.Attribute("codigo"));
                    return new object[] {
                        new XElement(ns + "codigoEstabelecimento", (string)s.Attribute("codigo")),
                        data(s, "fim", "dataFim"), data(s, "inicio", "dataInicio"),
                        new XElement(ns + "designacaoDistrito", (string)est.Attribute("distrito")),
                        new XElement(ns + "designacaoPais", (string)est.Attribute("pais")),
                        new XElement(ns + "moradaEstabelecimento", (string)est.Attribute("morada")) };
                })),
                Lista(ns, ficheiro, "periodosTaxa", "PeriodoTaxaQlfPTVO", q.Elements("taxa").Select(t => new object[] {
                    data(t, "fim", "dataFim"), data(t, "inicio", "dataInicio"), new XElement(ns + "taxaTotal", (string)t.Attribute("valor")) })));
        }

        // Array: <name><item>fields</item>...</name>; data file: <name>fields</name> repeated.
        static IEnumerable<XElement> Lista(XNamespace ns, bool ficheiro, string name, string item, IEnumerable<object[]> linhas)
        {
            if (ficheiro) { return linhas.Select(l => new XElement(ns + name, l)).ToList(); }
            return new[] { new XElement(ns + name, linhas.Select(l => new XElement(ns + item, l))) };
        }

        XElement Registar(XElement empresa, XElement op)
        {
            XElement q = op.Descendants().FirstOrDefault(x => x.Name.LocalName == "QualificacaoGenericaRegistoVinculoPTVO_1");
            if (q == null) { throw new Falha("IDQ-VAL", "Pedido sem QualificacaoGenericaRegistoVinculoPTVO_1"); }
            string codigo = Campo(q, "codigoEstabelecimento"), niss = Campo(q, "nissPS"), modalidade = Campo(q, "modalidadeContrato");
            DateTime? ini = Data(Campo(q, "dataInicioQlf")), fim = Data(Campo(q, "dataFimQlf"));
            XElement est = empresa.Elements("estabelecimento").FirstOrDefault(e => (string)e.Attribute("codigo") == codigo);
            XElement mod = dados.Elements("modalidade").FirstOrDefault(m => (string)m.Attribute("codigo") == modalidade);
            Falha f = new Falha("IDQ-VAL", "O pedido não passou a validação");
            Valida(f, niss != null && Regex.IsMatch(niss, @"^\d{11}$"), "nissPS deve ter 11 dígitos", q, "nissPS");
            Valida(f, est != null, "codigoEstabelecimento não pertence à entidade empregadora", q, "codigoEstabelecimento");
            Valida(f, mod != null, "modalidadeContrato desconhecida", q, "modalidadeContrato");
            Valida(f, ini.HasValue && ini.Value.Year > 1900, "dataInicioQlf é obrigatória", q, "dataInicioQlf");
            Valida(f, mod == null || (string)mod.Attribute("termo") != "true" || fim.HasValue, "dataFimQlf é obrigatória num contrato a termo", q, "modalidadeContrato");
            Valida(f, !fim.HasValue || !ini.HasValue || fim >= ini, "dataFimQlf é anterior a dataInicioQlf", q, "dataFimQlf");
            Falhou(f);
            XElement pessoa = dados.Elements("pessoa").Concat(dados.Descendants("qualificacao")).FirstOrDefault(e => (string)e.Attribute("niss") == niss);
            if (pessoa == null)
            {
                throw new Falha("IDQ-003", "O NISS " + niss + " não está identificado na Segurança Social");
            }
            bool sobrepoe = empresa.Elements("qualificacao").Any(x => (string)x.Attribute("niss") == niss
                && (x.Attribute("fim") == null || Data((string)x.Attribute("fim")) >= ini)
                && (!fim.HasValue || Data((string)x.Attribute("inicio")) <= fim));
            XElement reply;
            if (sobrepoe)
            {
                reply = new XElement(ROut + "result", new XElement(ROut + "codigoResultado", 1),
                    new XElement(ROut + "descritivo", "O trabalhador " + niss + " já tem um vínculo com a entidade empregadora nesse período"));
            }
            else
            {
                string d0 = ini.Value.ToString("yyyy-MM-dd"), d1 = fim.HasValue ? fim.Value.ToString("yyyy-MM-dd") : null;
                empresa.Add(new XElement("qualificacao", new XAttribute("niss", niss), new XAttribute("nome", (string)pessoa.Attribute("nome")),
                    new XAttribute("nascimento", (string)pessoa.Attribute("nascimento")), new XAttribute("registo", DateTime.Today.ToString("yyyy-MM-dd")),
                    new XAttribute("tipo", modalidade), new XAttribute("inicio", d0), d1 == null ? null : new XAttribute("fim", d1),
                    new XElement("estab", new XAttribute("codigo", codigo), new XAttribute("inicio", d0), d1 == null ? null : new XAttribute("fim", d1)),
                    new XElement("taxa", new XAttribute("valor", (string)dados.Attribute("taxaGeral")), new XAttribute("inicio", d0), d1 == null ? null : new XAttribute("fim", d1))));
                reply = new XElement(ROut + "result", new XElement(ROut + "codigoResultado", 0),
                    new XElement(ROut + "descritivo", "Vínculo registado: " + (string)pessoa.Attribute("nome") + ", " + mod.Value + ", estabelecimento " + codigo + ", início " + d0));
            }
            return new XElement("registarVinculoTCORegimeGeralResponse", new XElement("registarVinculoTCORegimeGeralResponse", reply));
        }
    }

    static class Program
    {
        // SegSocServer [port [dataFile]]: port 0 picks a free one; the data file defaults to the
        // segsoc-dados.xml beside the program.
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8910;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "segsoc-dados.xml");
            Server s = Server.Start(port, file);
            Console.WriteLine("SegSocServer listening on http://127.0.0.1:{0}/", s.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
