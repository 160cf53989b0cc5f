/*
 * Calls the REST service over real HTTP, the same way the host exposes it, and checks status codes
 * and XML replies for clients, items, taxes, documents, code tables and errors. The constructor
 * writes a new config store with one company before every test. It opens a single static
 * WebServiceHost the first time only, and that host stays open for the whole run. Call builds each
 * request, adds the company's api_key unless the path already has one, and turns both successful
 * and error responses into a Reply. Reply keeps the raw bytes and parses them as XML on demand.
 * Some tests also read or edit the company's store files on disk, which they locate through
 * MainMod.getConfig.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.Xml.Linq;
using ObbeRixCom;
using Xunit;

namespace ObbeRix.Tests
{
    /// <summary>
    /// The REST service as the host opens it (WebServiceHost, WebHttpBinding, IVeWebService) on a
    /// free loopback port, called over HTTP. Each test starts from a new config store whose company
    /// has the key "test-key", so the back office's data is new as well.
    /// </summary>
    [Collection("config store")]
    public class WebServiceTests
    {
        /// <summary>
        /// The company key every Call sends unless the path already carries its own api_key.
        /// </summary>
        const string Key = "test-key";
        /// <summary>
        /// Static, so one host serves all test instances of the class; it is opened once and never
        /// closed.
        /// </summary>
        static WebServiceHost host;
        static string baseUrl;

        public WebServiceTests()
        {
            // xUnit creates a new instance per test, so each test gets a new store and its own
            // company data even though the host is shared.
            TestConfig.NewStore();
            ServiceConfig conf = new ServiceConfig();
            // An empty updates URL, which the update tests instead set to a local server.
            conf.JalridorURL = "";
            conf.ServerAddress = "127.0.0.1";
            conf.Empresas.Add(new Empresa("0001", "ACC1", "Empresa Um", Key));
            conf.SaveConfig();
            if (host == null)
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                baseUrl = string.Format("http://127.0.0.1:{0}/VeWebService", port);
                // The port is found by binding port 0 and releasing it just before the host takes
                // it.
                host = new WebServiceHost(typeof(VeWebService), new Uri(baseUrl));
                host.AddServiceEndpoint(typeof(IVeWebService), new WebHttpBinding(), "");
                host.Open();
            }
        }

        class Reply
        {
            public int Status;
            public byte[] Raw;
            public string Text { get { return Encoding.UTF8.GetString(Raw); } }
            public XElement Xml { get { return XElement.Parse(Text); } }
            /// <summary>
            /// Returns the named child element's text, or null when the reply has no such element;
            /// Xml parses Text again on each access.
            /// </summary>
            public string this[string name] { get { return (string)Xml.Element(name); } }
        }

        static Reply Call(string method, string path, string body = null, string contentType = "application/xml", byte[] data = null)
        {
            // Appends the key with "&" or "?" depending on whether the path already has a query; a
            // path that names api_key itself is sent without the test key.
            HttpWebRequest rq = (HttpWebRequest)WebRequest.Create(baseUrl + path + (path.Contains("?") ? "&" : "?") + (path.Contains("api_key=") ? "" : "api_key=" + Key));
            rq.Method = method;
            // KeepAlive off gives every call its own connection, so one failed response cannot
            // affect the next call.
            rq.KeepAlive = false;
            if (body != null) { data = Encoding.UTF8.GetBytes(body); }
            // POST and PUT always send a body, even an empty one, with its length set explicitly.
            if (data != null || method == "POST" || method == "PUT")
            {
                // An empty body goes without a content type (Mono's own listener ended the process on it).
                if (data != null && data.Length > 0) { rq.ContentType = contentType; }
                data = data ?? new byte[0];
                rq.ContentLength = data.Length;
                using (Stream s = rq.GetRequestStream()) { s.Write(data, 0, data.Length); }
            }
            HttpWebResponse rs;
            try { rs = (HttpWebResponse)rq.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { rs = (HttpWebResponse)ex.Response; }
            using (rs)
            using (MemoryStream ms = new MemoryStream())
            {
                // The body is copied whole before the response is disposed, so Reply stays usable
                // afterwards.
                rs.GetResponseStream().CopyTo(ms);
                return new Reply { Status = (int)rs.StatusCode, Raw = ms.ToArray() };
            }
        }

        /// <summary>A wrapped request body: the operation's element with one child per name and value.</summary>
        static string Passwords(string operation, params string[] nameValues)
        {
            XNamespace ns = "http://tempuri.org/";
            XElement e = new XElement(ns + operation);
            // Arguments are read as name, value pairs; an odd count runs past the array on the
            // last name.
            for (int i = 0; i < nameValues.Length; i += 2) { e.Add(new XElement(ns + nameValues[i], nameValues[i + 1])); }
            return e.ToString();
        }

        static string Error(Reply r)
        {
            return (string)r.Xml.Element("error");
        }

        /// <summary>
        /// The code element serves as the client's id in every client route below.
        /// </summary>
        const string Ana = "<client><name>Ana Lopes</name><code>C100</code><email>ana@example.test</email><country>PT</country><fiscal_id>123456789</fiscal_id><login>ana</login></client>";
        const string Pen = "<item><id>P1</id><name>Caneta azul</name><unit_price>1.50</unit_price><unit>UN</unit><tax><id>1</id></tax></item>";

        [Fact]
        public void Clients_CreateGetUpdateListFindAndPassword()
        {
            Reply r = Call("POST", "/clients.xml", Ana);
            // Creating a client answers 201 and returns the code as id; items answer 200 instead.
            Assert.Equal(201, r.Status);
            Assert.Equal("C100", r["code"]);
            Assert.Equal("C100", r["id"]);
            Call("POST", "/clients.xml", "<client><name>Bruno Sá</name><country>ES</country><fiscal_id>ES999</fiscal_id></client>");

            // The update names only city: the e-mail the request leaves out stays as it was.
            r = Call("PUT", "/clients/C100.xml", "<client><city>Lisboa</city></client>");
            Assert.Equal(200, r.Status);
            r = Call("GET", "/clients/C100.xml");
            Assert.Equal(new[] { "Lisboa", "ana@example.test", "PT" }, new[] { r["city"], r["email"], r["country"] });

            // The country filter must return only the second client.
            r = Call("GET", "/clients.xml?page=1&per_page=10&ClientCountry=ES");
            Assert.Equal(new[] { "Bruno Sá" }, r.Xml.Elements("client").Select(c => (string)c.Element("name")));
            // Page 0 and per_page 0 are accepted, and the lower-case fragment must match the
            // surname, so the name search ignores case.
            r = Call("GET", "/clients.xml?page=0&per_page=0&ClientNameLike=lopes");
            Assert.Equal(new[] { "C100" }, r.Xml.Elements("client").Select(c => (string)c.Element("code")));
            Assert.Equal("C100", Call("GET", "/clients/find-by-name.xml?client_name=Ana").Xml.Element("code").Value);
            Assert.Equal("Ana Lopes", Call("GET", "/clients/find-by-code.xml?client_code=C100")["name"]);

            // The passwords go in the body (wrapped by the operation's name), not in the URL.
            Assert.Equal(200, Call("PUT", "/clients/password.xml?clientid=C100", Passwords("clients_changepassword", "oldpassword", "", "newpassword", "s3gredo")).Status);
            Assert.Equal(401, Call("PUT", "/clients/password.xml?clientid=C100", Passwords("clients_changepassword", "oldpassword", "bad", "newpassword", "x")).Status);
            Assert.Equal("C100", Call("POST", "/clients/password.xml?login=ana", Passwords("clients_validatepassword", "clientpassword", "s3gredo"))["code"]);
            Assert.Equal(401, Call("POST", "/clients/password.xml?login=ana", Passwords("clients_validatepassword", "clientpassword", "wrong")).Status);
            // Passwords given in the query string are not a valid route, so a GET there answers
            // 404.
            Assert.Equal(404, Call("GET", "/clients/password.xml?login=ana&password=s3gredo").Status);
        }

        [Fact]
        public void Items_CreateGetUpdateListDeleteAndPicture()
        {
            Reply r = Call("POST", "/items.xml", Pen);
            Assert.Equal(200, r.Status);
            // Tax id 1 comes back with value 23; the document test below depends on this rate.
            Assert.Equal("23", (string)r.Xml.Element("tax").Element("value"));
            // Posting the same id a second time is refused as a validation error.
            Assert.Equal(422, Call("POST", "/items.xml", Pen).Status);

            r = Call("PUT", "/items/P1.xml", "<item><unit_price>1.75</unit_price><tax><id>2</id></tax></item>");
            // The partial update changes the price and switches to tax id 2 (13) while keeping the
            // name.
            Assert.Equal(new[] { "1.75", "13", "Caneta azul" }, new[] { r["unit_price"], (string)r.Xml.Element("tax").Element("value"), r["name"] });
            Assert.Equal("UN", Call("GET", "/items/P1.xml")["unit"]);
            Assert.Equal("0", Call("GET", "/items_ex/P1.xml")["current_stock"]);
            Assert.Single(Call("GET", "/items.xml").Xml.Elements("item"));
            // The new store holds only P1, so each list has exactly one entry.
            Assert.Single(Call("GET", "/items_ex.xml?StockedItemsOnly=false&ActiveItemsOnly=true").Xml.Elements("item_ex"));

            // A PNG picture is kept as JPEG and comes back as one.
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAAEAQMAAACTPww9AAAABlBMVEX/AAD///9BHTQRAAAAC0lEQVQI12NggAAAAAgAAS8g3TEAAAAASUVORK5CYII=");
            Assert.Equal(200, Call("POST", "/itempics/P1.xml", contentType: "image/png", data: png).Status);
            r = Call("GET", "/itempics/P1.xml");
            Assert.Equal(200, r.Status);
            // FF D8 is the JPEG start-of-image marker, so the stored picture was converted.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, r.Raw.Take(2).ToArray());
            // Three bytes are not a decodable image and are rejected with 400.
            Assert.Equal(400, Call("POST", "/itempics/P1.xml", contentType: "image/png", data: new byte[] { 1, 2, 3 }).Status);

            // Equivalent items are kept by the back office (its Equivalencias table), not through the service.
            Call("POST", "/items.xml", "<item><id>P2</id><name>Caneta preta</name><unit_price>1.40</unit_price></item>");
            string storeId = "", dbPath = "", logo = "", version = "";
            // Finds the company's data folder from its key, the same way the service does.
            MainMod.getConfig(Key, ref storeId, ref dbPath, ref logo, ref version);
            string store = Path.Combine(dbPath, "VerbaStore.xml");
            // Edits the store file directly; this only works while the new store still holds an
            // empty "<Equivalencias />" element.
            File.WriteAllText(store, File.ReadAllText(store).Replace("<Equivalencias />", "<Equivalencias><cEquivalencia Base=\"P1\" Equivalente=\"P2\" Ordem=\"1\" /></Equivalencias>"));
            XElement eq = Call("GET", "/items_equiv.xml?BaseItemId=P1").Xml.Element("item_equiv");
            Assert.Equal(new[] { "P1", "1", "P2" }, new[] { (string)eq.Element("id"), (string)eq.Element("interact"), (string)eq.Element("equivitems").Element("item_equiv_item").Element("id") });

            Assert.Equal(200, Call("DELETE", "/items/P1.xml").Status);
            Assert.Equal(404, Call("GET", "/items/P1.xml").Status);
            // Deleting the item also removes its picture.
            Assert.Equal(404, Call("GET", "/itempics/P1.xml").Status);
        }

        [Fact]
        public void Taxes_CreateGetListAndUpdateRefused()
        {
            Reply r = Call("POST", "/taxes.xml", "<tax><name>Taxa Açores</name><value>16</value><region>PT-AC</region></tax>");
            Assert.Equal(201, r.Status);
            // The service assigns the tax id, and the test reads it from the reply.
            string id = r["id"];
            Assert.Equal("16", Call("GET", "/taxes/" + id + ".xml")["value"]);
            Assert.Contains("Taxa Açores", Call("GET", "/taxes.xml").Xml.Elements("tax").Select(t => (string)t.Element("name")));
            r = Call("PUT", "/taxes/" + id + ".xml", "<tax><name>x</name></tax>");
            // Taxes cannot be changed through the service; a PUT answers 405 with the back
            // office's message.
            Assert.Equal(405, r.Status);
            Assert.Equal("Altere os impostos no Verba!", Error(r));
        }

        [Fact]
        public void Documents_CreateUpdateFinalizePayAndList()
        {
            Call("POST", "/clients.xml", Ana);
            Call("POST", "/items.xml", Pen);
            Reply r = Call("POST", "/invoices.xml", "<invoice><date>10/12/2026</date><client><code>C100</code></client><items><item><id>P1</id><quantity>10</quantity></item>"
                + "<item><name>Serviço</name><unit_price>100</unit_price><quantity>1</quantity><discount>10</discount><tax><id>1</id></tax></item></items></invoice>");
            // The first line is 10 × 1.50 = 15.00 at 23%; the second is 100 minus 10% at tax id 1
            // (23%).
            Assert.Equal(200, r.Status);
            string id = r["id"];
            // Sum 115.00, discount 10.00, so 105.00 before tax; tax is 105 × 0.23 = 24.15, giving
            // 129.15.
            Assert.Equal(new[] { "draft", "115.00", "10.00", "105.00", "24.15", "129.15", "10/12/2026", "Ana Lopes" },
                new[] { r["status"], r["sum"], r["discount"], r["before_taxes"], r["taxes"], r["total"], r["date"], (string)r.Xml.Element("client").Element("name") });

            r = Call("PUT", "/invoices/" + id + ".xml", "<invoice><client><code>C100</code></client><items><item><id>P1</id><quantity>20</quantity></item></items></invoice>");
            // With 20 pens and no other line: 30.00 × 1.23 = 36.90.
            Assert.Equal("36.90", r["total"]);
            Assert.Equal(200, Call("PUT", "/invoice/" + id + "/change-state.xml", "<invoice><state>finalized</state></invoice>").Status);
            // Finalizing turns the draft into status "final" and gives it number 1 in its FT
            // series.
            Assert.Equal(new[] { "final", "FT 2026/1" }, new[] { Call("GET", "/invoices/" + id + ".xml")["status"], Call("GET", "/documents/" + id + ".xml")["sequence_number"] });
            r = Call("PUT", "/invoices/" + id + ".xml", "<invoice><client><code>C100</code></client><items><item><id>P1</id><quantity>1</quantity></item></items></invoice>");
            // A final document can no longer be edited; the error names the draft state.
            Assert.Equal(422, r.Status);
            Assert.Contains("rascunho", Error(r));

            r = Call("POST", "/documents/" + id + "/partial_payments.xml", "<partial_payment><amount>10.00</amount><payment_date>12/12/2026</payment_date><payment_mechanism>MB</payment_mechanism></partial_payment>");
            Assert.Equal(new[] { "receipt", "10.00", "12/12/2026" }, new[] { r["type"], r["total"], r["date"] });
            string receipt = r["id"];
            // Without a date or payment mechanism the payment is refused with 404.
            Assert.Equal(404, Call("POST", "/documents/" + id + "/partial_payments.xml", "<partial_payment><amount>100</amount></partial_payment>").Status);
            Assert.Equal(new[] { receipt }, Call("GET", "/document/" + id + "/related_documents.xml").Xml.Elements("invoice").Select(d => (string)d.Element("id")));
            // 36.90 invoiced minus the 10.00 receipt gives 26.90, both here and as the statement's
            // closing balance.
            Assert.Equal("26.90", Call("GET", "/clients/C100/balance.xml")["Balance"]);
            r = Call("GET", "/clients/C100/statement.xml?start_date=01/12/2026&end_date=31/12/2026");
            // The invoice appears as a debit line and the receipt as a credit line, in that order.
            Assert.Equal(new[] { "D", "C" }, r.Xml.Element("balanceDetail").Elements("statement_item").Select(s => (string)s.Element("DocNature")));
            Assert.Equal("26.90", r["ClosingBalance"]);
            r = Call("POST", "/clients/C100/invoices.xml?page=1&per_page=10", "<filter><status/><by_type><opt><option>receipt</option></opt></by_type><archieved/></filter>");
            Assert.Equal(new[] { receipt }, r.Xml.Element("invoices").Elements("invoice").Select(d => (string)d.Element("id")));
            Assert.Equal("1", (string)r.Xml.Element("results").Element("total_entries"));

            // Each document kind goes through the same operations under its own route and root.
            r = Call("POST", "/credit_notes.xml", "<credit_note><client><code>C100</code></client><items><item><id>P1</id><quantity>2</quantity></item></items></credit_note>");
            // 2 × 1.50 × 1.23 = 3.69.
            Assert.Equal(new[] { "creditnote", "3.69" }, new[] { r["type"], r["total"] });
            string cn = r["id"];
            Assert.Equal(200, Call("PUT", "/credit_notes/" + cn + "/change-state.xml", "<credit_note><state>finalized</state></credit_note>").Status);
            Assert.Equal(new[] { cn }, Call("GET", "/credit_notes.xml").Xml.Elements("credit_note").Select(d => (string)d.Element("id")));
            // The final invoice and the final credit note both appear in the invoice list;
            // receipts are left out of the count, which gives 2.
            Assert.Equal(2, Call("GET", "/invoices.xml?type=&status=final&page=0&per_page=0").Xml.Elements("invoice").Count(d => (string)d.Element("type") != "receipt"));
            // Finalizing a document that is already final is refused.
            Assert.Equal(422, Call("PUT", "/credit_notes/" + cn + "/change-state.xml", "<credit_note><state>finalized</state></credit_note>").Status);
        }

        [Fact]
        public void DocumentPdf_AndEmailToTheDropFolder()
        {
            Call("POST", "/clients.xml", Ana);
            Call("POST", "/items.xml", Pen);
            string id = Call("POST", "/quotes.xml", "<quote><client><code>C100</code></client><items><item><id>P1</id><quantity>2</quantity></item></items></quote>")["id"];
            Reply r = Call("GET", "/documents/" + id + "/get-document.xml?second_copy=true");
            Assert.Equal(200, r.Status);
            // A generated PDF always starts with "%PDF-".
            Assert.StartsWith("%PDF-", Encoding.ASCII.GetString(r.Raw, 0, 5));
            Assert.Equal(404, Call("GET", "/documents/999/get-document.xml?second_copy=false").Status);

            r = Call("PUT", "/quotes/" + id + "/email-document.xml", "<message><client><email>ana@example.test</email></client><subject>Orçamento</subject><body>Segue.</body></message>");
            Assert.Equal(200, r.Status);
            string storeId = "", dbPath = "", logo = "", version = "";
            MainMod.getConfig(Key, ref storeId, ref dbPath, ref logo, ref version);
            // Sending the e-mail drops exactly one .eml file into the company's Mail folder;
            // Single fails if there are none or several.
            string eml = File.ReadAllText(Directory.GetFiles(Path.Combine(dbPath, "Mail"), "*.eml").Single());
            Assert.Contains("To: ana@example.test", eml);
            Assert.Contains("application/pdf", eml);
        }

        [Fact]
        public void CodeTables()
        {
            Assert.Contains("PT", Call("GET", "/countries.xml").Xml.Elements("record").Select(t => (string)t.Element("code")));
            Assert.Contains("MB", Call("GET", "/payment_mechanisms.xml").Xml.Elements("record").Select(t => (string)t.Element("saft_code")));
            Assert.NotEmpty(Call("GET", "/exemption_reasons.xml").Xml.Elements("record"));
        }

        [Fact]
        public void Errors_BadKey401_UnknownId404_Validation422()
        {
            // Every path names its own wrong api_key, so Call does not add the valid one, and each
            // must answer 401.
            foreach (string path in new[] { "/taxes.xml?api_key=nope", "/clients/C1.xml?api_key=nope", "/invoices.xml?api_key=nope&page=0&per_page=0", "/countries.xml?api_key=nope" })
            {
                Assert.Equal(401, Call("GET", path).Status);
            }
            Reply r = Call("GET", "/clients/NOPE.xml");
            Assert.Equal(404, r.Status);
            // Not-found errors carry a readable message in the error element that names the code
            // asked for.
            Assert.Equal("Cliente NOPE não existe.", Error(r));
            Assert.Equal(404, Call("GET", "/invoices/999.xml").Status);
            r = Call("POST", "/clients.xml", "<client><code>C9</code></client>");
            Assert.Equal(422, r.Status);
            Assert.Equal("O nome do cliente é obrigatório.", Error(r));
            // A client with an empty name counts as no client at all, and the document is refused.
            r = Call("POST", "/invoices.xml", "<invoice><client><name></name></client><items><item><name>x</name><unit_price>1</unit_price><quantity>1</quantity></item></items></invoice>");
            Assert.Equal(422, r.Status);
            Assert.Equal("O documento não tem cliente.", Error(r));
        }
    }
}
