/*
 * Integration tests for eInvoicing that build UBL invoice, debit-note and credit-note XML from the
 * sample back-office data, optionally send it to the service URLs of EInvoiceServerFixture, and
 * check the file written and the string returned. The constructor loads sql/einvoicing-sample.sql
 * into two databases only where MovCliente is still empty, so the databases are shared across
 * tests. Any test that edits rows restores the sample values in a finally block so later tests
 * still see them. Each test gets its own temporary folder holding the PDF and the generated XML,
 * and Dispose deletes it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using CyveVel;
using Xunit;

namespace ObbeRix.Tests
{
    /// <summary>
    /// 002's eInvoicing against the SQL Server stand-in, with sql/einvoicing-sample.sql loaded in
    /// Verba0001 (back-office mode) and Outra (the other mode).
    /// </summary>
    public class eInvoicingTests : IClassFixture<SqlServerStandIn>, IClassFixture<EInvoiceServerFixture>, IDisposable
    {
        /// <summary>
        /// UBL 2 namespaces, used to look up basic (Cbc) and aggregate (Cac) elements in the
        /// generated XML.
        /// </summary>
        static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        readonly SqlServerStandIn sql;
        readonly string url;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh folder under a new
        /// GUID.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "einv-" + Guid.NewGuid().ToString("N"));
        readonly string pdf;

        public eInvoicingTests(SqlServerStandIn sql, EInvoiceServerFixture services)
        {
            this.sql = sql;
            url = services.Url;
            Directory.CreateDirectory(dir);
            // The space and accented letter in this name let
            // Invoice_HoldsPartiesLinesTaxesTotalsAndThePdf check how the attachment's filename
            // attribute is rewritten.
            pdf = Path.Combine(dir, "FT 1 é.pdf");
            // A small fixed byte array is enough, because the tests compare the embedded copy byte
            // for byte and never parse it.
            File.WriteAllBytes(pdf, new byte[] { 37, 80, 68, 70, 45, 49, 46, 52, 10 });
            string sample = Path.Combine(SqlServerStandIn.RepoRoot(), "sql", "einvoicing-sample.sql");
            foreach (string db in new[] { "Verba0001", "Outra" })
            {
                using (SqlConnection c = sql.Open(db))
                {
                    // A database that already has MovCliente rows keeps its data, so a shared
                    // database is loaded only once and keeps the edits other tests restore.
                    if (Convert.ToInt32(new SqlCommand("Select count(*) from MovCliente", c).ExecuteScalar()) > 0) continue;
                }
                // Empties the connection pools, including the connection just closed, before the
                // sample script runs against that database.
                SqlConnection.ClearAllPools();
                sql.Load(db, sample);
            }
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Full path for a generated XML file inside this test's folder.
        /// </summary>
        string Xml(string name) { return Path.Combine(dir, name); }

        static string[] Values(XElement e, XNamespace ns, string name)
        {
            // Text of every descendant with that name at any depth, in document order.
            return e.Descendants(ns + name).Select(x => x.Value).ToArray();
        }

        [Fact]
        public void Invoice_HoldsPartiesLinesTaxesTotalsAndThePdf()
        {
            // true plus a service URL sends the document; the trailing arguments are the service
            // login.
            string r = new eInvoicing().Processa_Invoice_eSPap(sql.Server, "Verba0001", "sa", "x", pdf, "FT", "1", "2025", Xml("ft.xml"), true, url + "/espap", "demo", "segredo", "", false);
            // eSPap's empty reply (accepted) comes back as exp_ and the message id.
            Assert.StartsWith("exp_espap-", r);
            XElement x = XElement.Load(Xml("ft.xml"));
            Assert.Equal("Invoice", x.Name.LocalName);
            Assert.Equal("FT 2025/1", x.Element(Cbc + "ID").Value);
            // Substring(2) drops the first two characters of the supplier's first CompanyID before
            // comparing the tax number.
            Assert.Equal("509999990", "" + x.Descendants(Cac + "AccountingSupplierParty").Descendants(Cbc + "CompanyID").First().Value.Substring(2));
            Assert.Equal("Cliente Publico", x.Descendants(Cac + "AccountingCustomerParty").Descendants(Cbc + "RegistrationName").Single().Value);
            XElement[] lines = x.Elements(Cac + "InvoiceLine").ToArray();
            Assert.Equal(new[] { "100.00", "40.00" }, lines.Select(l => l.Element(Cbc + "LineExtensionAmount").Value));
            Assert.Equal(new[] { "Papel A4", "Formacao" }, lines.Select(l => l.Descendants(Cbc + "Name").First().Value));
            XElement[] subtotals = x.Element(Cac + "TaxTotal").Elements(Cac + "TaxSubtotal").ToArray();
            // Takes the first four leaf elements of the standard-rate subtotal in document order:
            // taxable 100.00, tax 23.00 (100 × 23%), category NOR and percent 23.00.
            Assert.Equal(new[] { "100.00", "23.00", "NOR", "23.00" }, subtotals[0].Descendants().Where(e => !e.HasElements).Take(4).Select(e => e.Value));
            // The exempt subtotal has zero tax, and its leaves also carry the exemption reason
            // code and text.
            Assert.Equal(new[] { "40.00", "0.00", "ISE", "0.00", "M07", "Isento artigo 9.º do CIVA" }, subtotals[1].Descendants().Where(e => !e.HasElements).Take(6).Select(e => e.Value));
            XElement total = x.Element(Cac + "LegalMonetaryTotal");
            Assert.Equal(new[] { "140.00", "140.00", "163.00" }, new[] { "LineExtensionAmount", "TaxExclusiveAmount", "TaxInclusiveAmount" }.Select(n => total.Element(Cbc + n).Value));
            XElement pdfElement = x.Descendants(Cbc + "EmbeddedDocumentBinaryObject").Single();
            Assert.Equal(File.ReadAllBytes(pdf), Convert.FromBase64String(pdfElement.Value));
            // The space becomes an underscore and é becomes e in the attachment's filename.
            Assert.Equal("FT_1_e.pdf", pdfElement.Attribute("filename").Value);
        }

        [Fact]
        public void DebitNote_OfTheOtherMode_RefersToTheInvoice()
        {
            // One instance serves a back-office database, then another.
            eInvoicing e = new eInvoicing();
            // With false and empty service arguments nothing is sent, and the call returns an
            // empty string.
            Assert.Equal("", e.Processa_DebitNote_YetSpace(sql.Server, "Verba0001", "sa", "x", pdf, "ND", "1", "2025", Xml("ndv.xml"), false, "", "", "", "", false));
            string r = e.Processa_DebitNote_YetSpace(sql.Server, "Outra", "sa", "x", pdf, "ND", "1", "2025", Xml("nd.xml"), true, url + "/yetspace", "demo", "segredo", "", false);
            Assert.StartsWith("yetspace-", r);
            XElement x = XElement.Load(Xml("nd.xml"));
            Assert.Equal("ND 2025/1", x.Element(Cbc + "ID").Value);
            Assert.Equal("FT 2025/1", x.Descendants(Cac + "BillingReference").Descendants(Cbc + "ID").Single().Value);
            // PayableAmount comes from the Outra database's debit note, not from the Verba0001 one
            // generated first.
            Assert.Equal("12.30", x.Element(Cac + "LegalMonetaryTotal").Element(Cbc + "PayableAmount").Value);
            // Only the other mode reads the customer's contact.
            Assert.Contains("Ana", Values(x.Element(Cac + "AccountingCustomerParty"), Cbc, "Name"));
            // YetSpace strips the byte order mark.
            Assert.Equal((byte)'<', File.ReadAllBytes(Xml("nd.xml"))[0]);
        }

        [Fact]
        public void CreditNote_TakesTheDeliveryAddressThatEInvConfigNames()
        {
            // A credit note is checked for its root name, its reference to the invoice FT 2025/1,
            // and its delivery address.
            string r = new eInvoicing().Processa_CreditNote_iLink(sql.Server, "Verba0001", "sa", "x", pdf, "NC", "1", "2025", Xml("nc2.xml"), true, url + "/ilink", "demo", "segredo", "", false);
            Assert.StartsWith("ilink-", r);
            XElement x = XElement.Load(Xml("nc2.xml"));
            Assert.Equal("CreditNote", x.Name.LocalName);
            Assert.Equal("FT 2025/1", x.Descendants(Cac + "InvoiceDocumentReference").Single().Element(Cbc + "ID").Value);
            Assert.Equal("61.50", x.Element(Cac + "LegalMonetaryTotal").Element(Cbc + "PayableAmount").Value);
            // TipoMoradaNotaCredito 2: the loading address.
            Assert.Equal("Armazem Empresa 4", x.Descendants(Cac + "DeliveryAddress").Single().Element(Cbc + "StreetName").Value);

            // Switches Outra to delivery-address type 1 for this call only; the finally block puts
            // back 2.
            using (SqlConnection c = sql.Open("Outra")) new SqlCommand("Update eInv_Config set TipoMoradaNotaCredito = 1", c).ExecuteNonQuery();
            try
            {
                // This credit-note method takes one argument fewer than the others, with no
                // trailing boolean.
                Assert.StartsWith("saphety2-", new eInvoicing().Processa_CreditNote_Saphety2(sql.Server, "Outra", "sa", "x", pdf, "NC", "1", "2025", Xml("nc1.xml"), true, url + "/saphety2", "demo", "segredo", ""));
                // 1: the customer's own address.
                Assert.Equal("Avenida Dois 2", XElement.Load(Xml("nc1.xml")).Descendants(Cac + "DeliveryAddress").Single().Element(Cbc + "StreetName").Value);
            }
            finally
            {
                using (SqlConnection c = sql.Open("Outra")) new SqlCommand("Update eInv_Config set TipoMoradaNotaCredito = 2", c).ExecuteNonQuery();
            }
        }

        [Fact]
        public void EmptyCertificationNote_GivesEachDocumentWithoutItsNotes()
        {
            // Blanks the certification note on every MovCliente row, so all three document types
            // are built without it.
            using (SqlConnection c = sql.Open("Verba0001")) new SqlCommand("Update MovCliente set NotaCertificacao = ''", c).ExecuteNonQuery();
            try
            {
                eInvoicing e = new eInvoicing();
                // Each call passes false, so the XML is only written to disk and each call returns
                // an empty string.
                Assert.Equal("", e.Processa_Invoice_eSPap(sql.Server, "Verba0001", "sa", "x", pdf, "FT", "1", "2025", Xml("ft.xml"), false, "", "", "", "", false));
                Assert.Equal("", e.Processa_DebitNote_eSPap(sql.Server, "Verba0001", "sa", "x", pdf, "ND", "1", "2025", Xml("nd.xml"), false, "", "", "", "", false));
                Assert.Equal("", e.Processa_CreditNote_iLink(sql.Server, "Verba0001", "sa", "x", pdf, "NC", "1", "2025", Xml("nc.xml"), false, "", "", "", "", false));
                foreach (string f in new[] { "ft.xml", "nd.xml", "nc.xml" })
                {
                    // No Note in any of the three files may contain the ATCERTIFIEDPROGRAM text.
                    Assert.DoesNotContain(Values(XElement.Load(Xml(f)), Cbc, "Note"), n => n.Contains("ATCERTIFIEDPROGRAM"));
                }
            }
            finally
            {
                // The sample's notes: the hash's first four characters, then the program's certificate.
                using (SqlConnection c = sql.Open("Verba0001")) new SqlCommand("Update MovCliente set NotaCertificacao = substring(Hash, 1, 4) + '-Processado por programa certificado n.º 9999/AT'", c).ExecuteNonQuery();
            }
        }

        [Fact]
        public void Saphety_QueuesTheInvoiceForItsReceiver()
        {
            // On success this method returns an empty string rather than an id, and the argument
            // "other" names the receiver whose queue gets the document.
            Assert.Equal("", new eInvoicing().Processa_Invoice_Saphety(sql.Server, "Verba0001", "sa", "x", pdf, "FT", "1", "2025", Xml("ft.xml"), true, url + "/saphety", "demo", "segredo", "other", "", false));
            cSaphetyCommunication receiver = new cSaphetyCommunication();
            // The receiver's own login (other / chave2) lists exactly one queued message.
            Assert.Equal(1, receiver.ListQueuedMessageIds(url + "/saphety", "other", "chave2"));
            // The message id is read at index [1, 0] of MessagesIdsDescriptionA2 after the
            // listing.
            string id = receiver.MessagesIdsDescriptionA2()[1, 0], docID = "", docData = "", code = "", text = "";
            receiver.GetMessageData(url + "/saphety", "other", "chave2", id, "demo", ref docID, ref docData, ref code, ref text);
            // Comparing the ToString forms ignores differences in formatting and encoding
            // declaration between the file and the downloaded data.
            Assert.Equal(XElement.Load(Xml("ft.xml")).ToString(), XElement.Parse(docData).ToString());
        }

        [Fact]
        public void SignedInvoice_ReachesTheServiceWithASignatureThatVerifies()
        {
            // A test certificate, as cSign's example makes it.
            Process p = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" segredo",
                Path.Combine(SqlServerStandIn.RepoRoot(), "002_CyveVel", "example", "SignExample", "make-cert.sh"), dir)) { UseShellExecute = false });
            p.WaitForExit();
            using (SqlConnection c = sql.Open("Outra"))
            {
                // Replaces every signing setting in Outra with one row that stores the new PFX and
                // its password.
                SqlCommand cmd = new SqlCommand("Delete from ECU4_Sign_Settings; Insert Into ECU4_Sign_Settings (OpcaoID, Descricao, PFX, PFX_Pwd) values ('', 'Geral', @pfx, 'segredo')", c);
                cmd.Parameters.Add("@pfx", SqlDbType.VarBinary, -1).Value = File.ReadAllBytes(Path.Combine(dir, "cert.pfx"));
                cmd.ExecuteNonQuery();
            }
            // Unlike Saphety_QueuesTheInvoiceForItsReceiver, this call uses receiver demo and
            // passes true as the last argument, so the document is queued for the sender's own
            // login.
            Assert.Equal("", new eInvoicing().Processa_Invoice_Saphety(sql.Server, "Outra", "sa", "x", pdf, "FT", "1", "2025", Xml("fts.xml"), true, url + "/saphety", "demo", "segredo", "demo", "", true));
            cSaphetyCommunication receiver = new cSaphetyCommunication();
            Assert.Equal(1, receiver.ListQueuedMessageIds(url + "/saphety", "demo", "segredo"));
            string id = receiver.MessagesIdsDescriptionA2()[1, 0], docID = "", docData = "", code = "", text = "";
            receiver.GetMessageData(url + "/saphety", "demo", "segredo", id, "demo", ref docID, ref docData, ref code, ref text);
            // Whitespace must be kept as received, or the canonical form changes and the digest no
            // longer matches.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(docData);
            SignedXml signed = new SignedXml(doc);
            // Loads the first XML-DSig Signature element; CheckSignature() with no arguments
            // verifies it against the key carried in its own KeyInfo.
            signed.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            Assert.True(signed.CheckSignature());
            // The indexer matches the qualified name, so this finds the first child element
            // written with the cbc prefix.
            Assert.Equal("FT 2025/1", doc.DocumentElement["cbc:ID"].InnerText);
        }

        [Fact]
        public void Errors_ComeBackAsExpText()
        {
            eInvoicing e = new eInvoicing();
            // Document number 99 has no rows: the error text comes back with an exp_ prefix and no
            // XML file is written.
            Assert.Equal("exp_Não existem registos!", e.Processa_Invoice_Saphety(sql.Server, "Verba0001", "sa", "x", pdf, "FT", "99", "2025", Xml("none.xml"), false, "", "", "", "", "", false));
            Assert.False(File.Exists(Xml("none.xml")));

            // A blank tax number on the debit note makes the mandatory-field check name
            // AccountingCustomerParty_ID, and the finally block restores 600000001.
            using (SqlConnection c = sql.Open("Verba0001")) new SqlCommand("Update MovCliente set Contribuinte = '' where Tipo = 'ND'", c).ExecuteNonQuery();
            try
            {
                Assert.Equal("exp_Campos obrigatórios por preencher: AccountingCustomerParty_ID", e.Processa_DebitNote_eSPap(sql.Server, "Verba0001", "sa", "x", pdf, "ND", "1", "2025", Xml("nd.xml"), false, "", "", "", "", false));
            }
            finally
            {
                using (SqlConnection c = sql.Open("Verba0001")) new SqlCommand("Update MovCliente set Contribuinte = '600000001' where Tipo = 'ND'", c).ExecuteNonQuery();
            }

            // The service rejects a document whose lines do not add up to its total.
            using (SqlConnection c = sql.Open("Verba0001")) new SqlCommand("Update MovCliente set Valor = 150 where Tipo = 'ND'", c).ExecuteNonQuery();
            try
            {
                // Header Valor 150 against lines adding up to 10.00 is rejected by the service,
                // and its message is returned after exp_.
                Assert.Equal("exp_The lines add up to 10.00, not to the LineExtensionAmount 150.00.", e.Processa_DebitNote_YetSpace(sql.Server, "Verba0001", "sa", "x", pdf, "ND", "1", "2025", Xml("nd.xml"), true, url + "/yetspace", "demo", "segredo", "", false));
                // Only the start of the iLink message is checked.
                Assert.StartsWith("exp_The lines add up to 10.00", e.Processa_DebitNote_iLink(sql.Server, "Verba0001", "sa", "x", pdf, "ND", "1", "2025", Xml("nd.xml"), true, url + "/ilink", "demo", "segredo", "", false));
            }
            finally
            {
                using (SqlConnection c = sql.Open("Verba0001")) new SqlCommand("Update MovCliente set Valor = 10 where Tipo = 'ND'", c).ExecuteNonQuery();
            }
            // A wrong service password comes back as the service's message after exp_.
            Assert.Equal("exp_Invalid credentials.", e.Processa_Invoice_Saphety2(sql.Server, "Verba0001", "sa", "x", pdf, "FT", "1", "2025", Xml("ft.xml"), true, url + "/saphety2", "demo", "wrong", ""));
        }
    }
}
