/*
 * Drives cSign end to end over the SqlServerStandIn fixture's server. A certificate folder is made
 * once by a bash script when the class is first used. Each test loads a fresh, numbered company
 * database with CertAntigo.sql, lets ActDB move the certificate, then calls Init. Tests sign XML
 * and PDF files written to a folder owned by the test instance, then check the result three ways:
 * XML signatures with SignedXml, PDF signatures with iTextSharp, and rows in ECU4_Sign_Documentos.
 * The Configura and Arquivo windows block in ShowDialog, so Run operates them from a WinForms
 * timer. The collection attribute serialises these tests with the others in the "config store"
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CyveVel;
using iTextSharp.text;
using iTextSharp.text.pdf;
using ObbeRixCom;
using Xunit;

namespace ObbeRix.Tests
{
    /// <summary>
    /// cSign as a COM host and e-invoicing use it, over the SQL Server stand-in, with a certificate
    /// made by 002_CyveVel/example/SignExample/make-cert.sh and moved by ActDB from its old table; the archive
    /// and settings windows are driven as a user does.
    /// </summary>
    [Collection("config store")]
    public class SignTests : IClassFixture<SqlServerStandIn>
    {
        /// <summary>
        /// Static, so the script runs once for all tests and every database loads the same
        /// CertAntigo.sql; if the script fails, the assertion throws inside the type initializer
        /// and no test of the class can run.
        /// </summary>
        private static readonly string CertDir = MakeCert();
        /// <summary>
        /// Shared by all instances; Interlocked.Increment gives every database its own name
        /// (VerbaSign1, VerbaSign2, …) even when two instances run at once.
        /// </summary>
        private static int nextDb;
        private readonly SqlServerStandIn sql;
        /// <summary>
        /// xunit makes a new instance for each test, so each test writes into its own GUID-named
        /// folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "obberix-sign-" + Guid.NewGuid().ToString("N"));

        public SignTests(SqlServerStandIn sql)
        {
            this.sql = sql;
            Directory.CreateDirectory(dir);
        }

        private static string MakeCert()
        {
            string d = Path.Combine(Path.GetTempPath(), "obberix-cert-" + Guid.NewGuid().ToString("N"));
            // bash gets the script path, the output folder and a password, each quoted so that
            // paths with spaces pass as one argument; UseShellExecute=false starts bash directly.
            Process p = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" segredo",
                Path.Combine(SqlServerStandIn.RepoRoot(), "002_CyveVel", "example", "SignExample", "make-cert.sh"), d)) { UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return d;
        }

        /// <summary>A new company database with the old certificate table, prepared by ActDB.</summary>
        private cSign Empresa(out string db, string sslpwd = "")
        {
            db = "VerbaSign" + Interlocked.Increment(ref nextDb);
            // Loads company.sql first, then the CertAntigo.sql that the script wrote into CertDir.
            sql.Load(db, Path.Combine(SqlServerStandIn.RepoRoot(), "sql", "company.sql"), Path.Combine(CertDir, "CertAntigo.sql"));
            cSign s = new cSign();
            // ActDB is told the old table's name and its certificate, password, reason and place
            // columns, and must succeed before Init reads the moved certificate.
            Assert.True(s.ActDB(sql.Server, db, "sa", "x", "CertAntigo", "Certificado", "Password", "Motivo", "Local", ""));
            // sslpwd is empty by default; the wrong-password test passes another value so that
            // signing is refused later.
            s.Init(sql.Server, db, "sa", "x", sslpwd);
            return s;
        }

        private string Xml(string name)
        {
            string f = Path.Combine(dir, name);
            // The Total element gives the XML test something to change after signing.
            File.WriteAllText(f, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Invoice>\n  <ID>FT 2026/7</ID>\n  <Total>100.00</Total>\n</Invoice>");
            return f;
        }

        private string Pdf(string name)
        {
            string f = Path.Combine(dir, name);
            Document d = new Document(PageSize.A4);
            PdfWriter.GetInstance(d, new FileStream(f, FileMode.Create));
            d.Open();
            // Two pages, so that a stamp can be placed on page 2.
            d.Add(new Paragraph("Página 1"));
            d.NewPage();
            d.Add(new Paragraph("Página 2"));
            d.Close();
            return f;
        }

        private static void Campos(cSign s, string opcao, string cod, string desc, string tipo, string user)
        {
            s.OpcaoID = opcao; s.Entidade_Cod = cod; s.Entidade_Desc = desc; s.Entidade_Tipo = tipo; s.Utilizador = user;
            s.Doc_Tipo = opcao; s.Doc_Numero = "7"; s.Doc_Data = "2026-05-04"; s.NumDocAT = "AT-" + cod; s.DescricaoGeral = "Doc " + cod; s.EmailsDest = cod + "@x.pt";
        }

        /// <summary>The signature fields of a PDF: verified, whole document, signer, page and rectangle.</summary>
        private static List<string> Assinaturas(string pdf)
        {
            AcroFields af = new PdfReader(pdf).AcroFields;
            return af.GetSignatureNames().Cast<string>().Select(n =>
            {
                PdfPkcs7 pk = af.VerifySignature(n);
                // One string per signature: whether it verifies, whether it covers the whole
                // document, and whether the signer's CN matches, then the rounded field position
                // (page, llx, lly, urx, ury). For example, "True True True 2 50 60 230 110" is a
                // 180 by 50 box on page 2.
                return string.Join(" ", new object[] { pk.Verify(), af.SignatureCoversWholeDocument(n), pk.SigningCertificate.SubjectDN.ToString().Contains("CN=Empresa Teste Lda") }
                    .Concat(af.GetFieldPositions(n).Select(v => (object)Math.Round(v))));
            }).ToList();
        }

        /// <summary>Runs act while a timer answers each modal window: a message box with its Yes or
        /// OK (its text kept), the folder dialog with OK, any other window by onDialog.</summary>
        private static List<string> Run(Action act, Action<Form> onDialog)
        {
            List<string> msgs = new List<string>();
            // The timer ticks every 100 ms while a window stays open, so this set makes each
            // window be handled only once.
            HashSet<Form> seen = new HashSet<Form>();
            Exception falha = null;
            // A single 60-second limit for the whole Run; after it, every modal window still open
            // is closed and only the first failure is kept.
            DateTime limite = DateTime.Now.AddSeconds(60);
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                // ToList copies the list first, because closing forms during the loop changes
                // Application.OpenForms.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Visible || !f.Modal) continue;
                    if (DateTime.Now > limite) { falha = falha ?? new TimeoutException(f.Text); f.Close(); continue; }
                    if (!seen.Add(f)) continue;
                    string tipo = f.GetType().Name;
                    // A message box's text is read from its private field and recorded before the
                    // box is answered.
                    if (tipo == "MessageBoxForm") msgs.Add(Ui.Get<string>(f, "msgbox_text"));
                    Button b = f.Controls.OfType<Button>().FirstOrDefault(x => x.Text == "Yes" || x.Text == "OK");
                    // BeginInvoke queues the answer on the form's thread so this tick returns
                    // first; any window that the click opens is picked up on a later tick.
                    f.BeginInvoke((Action)(() =>
                    {
                        // Turned back on while the answer runs, since Run switched it off only so
                        // that creating the window keeps the plain context.
                        WindowsFormsSynchronizationContext.AutoInstall = true;
                        // Message boxes and DialogForm windows get their Yes or OK clicked, and
                        // any other window goes to onDialog; an exception is recorded and its
                        // window closed, so act can return.
                        try { if (tipo == "MessageBoxForm" || tipo == "DialogForm") b.PerformClick(); else onDialog(f); }
                        catch (Exception ex) { falha = falha ?? ex; f.Close(); }
                    }));
                }
            };
            // While the window is made, the background loads of ePesqDinamic take a context that
            // ends them on the thread pool: Mono's WinForms context posts to the thread that first
            // made it (an earlier test's), and xunit's waits for a free test thread.
            SynchronizationContext antes = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // Without this, creating the first form would install a
            // WindowsFormsSynchronizationContext over the plain one set just above.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            t.Start();
            // act blocks in a modal loop on this thread; the timer ticks inside that loop.
            try { act(); }
            finally { t.Stop(); t.Dispose(); WindowsFormsSynchronizationContext.AutoInstall = true; SynchronizationContext.SetSynchronizationContext(antes); }
            // The first failure is thrown only after act returns, wrapped, so that a failed
            // assertion inside onDialog fails the test.
            if (falha != null) throw new Exception("dialog: " + falha.Message, falha);
            return msgs;
        }

        private static void Call(object o, string method, params object[] args)
        {
            // Looks up a non-public instance method by name alone, so the name must not be
            // overloaded or GetMethod throws.
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        /// <summary>A column of every row of an archive list.</summary>
        private static List<string> Coluna(Form f, string lista, string col)
        {
            eListView l = Ui.Get<eListView>(f, lista);
            // Sorted, so that assertions do not depend on the list's row order.
            return Enumerable.Range(0, l.Items.Count).Select(r => l.getColumnValue(r, col, false)).OrderBy(x => x).ToList();
        }

        private static void Pesquisar(Form f)
        {
            Ui.Click(f, "butPesquisar");
        }

        /// <summary>Types text into an ePesqDinamic once its load ends, and picks the first row it offers.</summary>
        private static string Escolhe(Form f, string pesq, string text)
        {
            ePesqDinamic p = Ui.Get<ePesqDinamic>(f, pesq);
            DateTime limite = DateTime.Now.AddSeconds(20);
            // Waits up to 20 s for bgwGetData, pumping messages meanwhile, so that the filter runs
            // against a list that has finished loading.
            while (Ui.Get<System.ComponentModel.BackgroundWorker>(p, "bgwGetData").IsBusy && DateTime.Now < limite) { Application.DoEvents(); Thread.Sleep(20); }
            Ui.Get<TextBox>(p, "txtPesq").Text = text;
            // Calls the KeyUp handler directly to apply the filter as if the text had been typed;
            // the filter must leave exactly one row.
            Call(p, "txtPesq_KeyUp", null, new KeyEventArgs(Keys.A));
            Assert.Equal(1, p.Listview.Items.Count);
            p.Listview.setSelectedItem(0);
            // Returns the chosen row as the control shows it, such as code and description, or the
            // user name alone.
            return p.Texto;
        }

        private int Count(string db, string where)
        {
            // The where clause is pasted into the SQL text as given, so callers pass only fixed
            // conditions.
            using (SqlConnection c = sql.Open(db))
                return Convert.ToInt32(new SqlCommand("Select count(*) from ECU4_Sign_Documentos Where " + where, c).ExecuteScalar());
        }

        [Fact]
        public void SignFile_Xml_VerifiesWithTheCertificate_AndFailsOnceItsContentChanges()
        {
            string db;
            cSign s = Empresa(out db);
            string xml = Xml("fatura.xml");
            // With true the XML is signed in place, so the returned path is the input path.
            Assert.Equal(xml, s.SignFile(xml, true));

            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(xml);
            Func<bool> verifica = () =>
            {
                SignedXml sx = new SignedXml(doc);
                // Takes the first Signature element in the XML-DSig namespace.
                sx.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
                // With true as the second argument, only the signature value is checked against
                // the certificate's key; the certificate chain is not validated.
                return sx.CheckSignature(new X509Certificate2(Path.Combine(CertDir, "cert.cer")), true);
            };
            Assert.True(verifica());
            // Only the loaded copy changes, not the file; verification then fails, which shows
            // that Total is covered by the signature.
            doc.GetElementsByTagName("Total")[0].InnerText = "1.00";
            Assert.False(verifica());
            Assert.Equal(1, Count(db, "Filename='" + xml + "' and Zip=1"));
        }

        [Fact]
        public void SignFile_Pdf_HasAValidSignature_AndItsStampAtTheManualPlace_OrTheNumberedOne()
        {
            string db;
            cSign s = Empresa(out db);
            s.Carimbo_Manual = true;
            s.Carimbo_Manual_X = 50; s.Carimbo_Manual_Y = 60; s.Carimbo_Manual_Pagina = 2;
            string manual = s.SignFile(Pdf("manual.pdf"));
            // A PDF is not signed in place but written next to the input with an _assinado suffix.
            Assert.Equal(Path.Combine(dir, "manual_assinado.pdf"), manual);
            // Page 2 with the lower-left corner at the chosen X=50, Y=60 and a 180 by 50 box.
            Assert.Equal(new[] { "True True True 2 50 60 230 110" }, Assinaturas(manual));

            s.Carimbo_Manual = false;
            // With the same 180 by 50 box, 395 and 772 leave 20 points to the right edge and the
            // top edge of the 595 by 842 page.
            s.Carimbo_Numero = 4;   // upper right of page 1 (A4: 595 x 842)
            Assert.Equal(new[] { "True True True 1 395 772 575 822" }, Assinaturas(s.SignFile(Pdf("numero.pdf"))));
        }

        [Fact]
        public void SignFile_WithAWrongCertificatePassword_IsRefused_AndFilesNothing()
        {
            string db;
            cSign s = Empresa(out db, "errada");
            string pdf = Pdf("doc.pdf");
            // Any exception type passes, but its message must be this exact text.
            Exception ex = Assert.ThrowsAny<Exception>(() => s.SignFile(pdf));
            Assert.Equal("A password do certificado não é válida.", ex.Message);
            // No row is written when signing is refused.
            Assert.Equal(0, Count(db, "1=1"));
        }

        [Fact]
        public void Configura_SavesTheOptionsStamp_ThatSignFileThenUses()
        {
            string db;
            cSign s = Empresa(out db);
            s.AppID = "VRB"; s.OpcaoID = "LST";
            // Before any configuration, the signature field has a zero rectangle, so the signature
            // has no visible stamp.
            Assert.Equal(new[] { "True True True 1 0 0 0 0" }, Assinaturas(s.SignFile(Pdf("a.pdf"))));   // no stamp yet
            Assert.Equal("LST:LST;", s.ListaOpcaoID());

            bool gravou = false;
            // Configura blocks in its window; onDialog finds the panel for option LST and fills it
            // in.
            Run(() => gravou = s.Configura(), f =>
            {
                cSignConfigura1_Carimbo l = f.Controls.Find("LST", true).OfType<cSignConfigura1_Carimbo>().Single();
                Assert.Equal("LST", l.chk_Listagem.Text);
                // The stamp option stays disabled until the listing option is ticked.
                Assert.False(l.chk_Carimbo.Enabled);
                l.chk_Listagem.Checked = true;
                l.chk_Carimbo.Checked = true;
                l.eint_X.Value = 300;
                l.eint_Y.Value = 400;
                l.chk_ImpCarimbo.Checked = true;
                ((Button)f.Controls.Find("butGravar", true)[0]).PerformClick();
            });
            Assert.True(gravou);
            // The saved X=300 and Y=400 give 300,400 to 480,450, the same 180 by 50 box.
            Assert.Equal(new[] { "True True True 1 300 400 480 450" }, Assinaturas(s.SignFile(Pdf("b.pdf"))));
        }

        [Fact]
        public void Arquivo_ListsEachSignedFileWithItsFields()
        {
            string db;
            cSign s = Empresa(out db);
            Campos(s, "FT", "C001", "Cliente Modelo", "C", "admin");
            s.SignFile(Xml("f.xml"));
            Campos(s, "NC", "F001", "Fornecedor Um", "F", "vendas");
            s.SignFile(Pdf("n.pdf"));

            List<string> linhas = null;
            Run(() => s.Arquivo(), f =>
            {
                eListView l = Ui.Get<eListView>(f, "lvwTabela");
                // Joins twelve archive columns per row with "|", and sorts the rows so that the
                // two signed files compare in a fixed order.
                linhas = Enumerable.Range(0, l.Items.Count).Select(r => string.Join("|", new[] { "OpcaoID", "Entidade_Cod", "Entidade_Desc", "Entidade_Tipo",
                    "DescricaoGeral", "Doc_Tipo", "Doc_Numero", "Doc_Data", "NumDocAT", "Utilizador", "Emails", "SignProvider" }
                    .Select(c => l.getColumnValue(r, c, false)))).OrderBy(x => x).ToList();
                Assert.Equal(0, Ui.Get<eListView>(f, "lvwTabelaLixo").Items.Count);
                Ui.Click(f, "butFechar");
            });
            // Entity types C and F appear as Cliente and Fornecedor, Doc_Data appears as its year
            // alone, and both rows show the same SignProvider.
            Assert.Equal(new[] {
                "FT|C001|Cliente Modelo|Cliente|Doc C001|FT|7|2026|AT-C001|admin|C001@x.pt|Certificado digital",
                "NC|F001|Fornecedor Um|Fornecedor|Doc F001|NC|7|2026|AT-F001|vendas|F001@x.pt|Certificado digital" }, linhas);
        }

        [Fact]
        public void Arquivo_Filters_ByDocumentType_EntityType_Entity_User_AndDates()
        {
            string db;
            cSign s = Empresa(out db);
            Campos(s, "FT", "C001", "Cliente Modelo", "C", "admin");
            s.SignFile(Xml("f.xml"));
            Campos(s, "NC", "F001", "Fornecedor Um", "F", "vendas");
            s.SignFile(Xml("n.xml"));
            Campos(s, "FT", "C002", "Cliente Antigo", "C", "admin");
            s.SignFile(Xml("a.xml"));
            using (SqlConnection c = sql.Open(db))
                new SqlCommand("Update ECU4_Sign_Documentos set Datasys='2020-02-03 10:00:00' Where Entidade_Cod='C002'", c).ExecuteNonQuery();

            Dictionary<string, List<string>> vistos = new Dictionary<string, List<string>>();
            Run(() => s.Arquivo(), f =>
            {
                vistos["inicio"] = Coluna(f, "lvwTabela", "Entidade_Cod");
                eCombo opcao = Ui.Get<eCombo>(f, "cmbOpcaoID"), tipo = Ui.Get<eCombo>(f, "eselTipoEntidade");
                opcao.Chave = "NC"; Pesquisar(f);
                vistos["NC"] = Coluna(f, "lvwTabela", "Entidade_Cod");
                opcao.Chave = "TODOS"; tipo.Chave = "C"; Pesquisar(f);
                vistos["C"] = Coluna(f, "lvwTabela", "Entidade_Cod");
                tipo.Chave = "TODOS";
                // "orn" matches only the F001 entity.
                Assert.Equal("F001 Fornecedor Um", Escolhe(f, "pesqEntidade", "orn"));
                Pesquisar(f);
                vistos["entidade"] = Coluna(f, "lvwTabela", "Entidade_Cod");
                // The entity text is cleared so that the next search filters only by user and
                // dates.
                Ui.Get<TextBox>(Ui.Get<ePesqDinamic>(f, "pesqEntidade"), "txtPesq").Text = "";
                Assert.Equal("admin", Escolhe(f, "pesqUtilizador", "dm"));
                // An earlier start date brings the moved C002 row back into the results.
                Ui.Get<DateTimePicker>(f, "dateIni").Value = new DateTime(2020, 1, 1);
                Pesquisar(f);
                vistos["admin desde 2020"] = Coluna(f, "lvwTabela", "Entidade_Cod");
                Ui.Click(f, "butFechar");
            });
            Assert.Equal(new[] { "C001", "F001" }, vistos["inicio"]);
            Assert.Equal(new[] { "F001" }, vistos["NC"]);
            Assert.Equal(new[] { "C001" }, vistos["C"]);
            Assert.Equal(new[] { "F001" }, vistos["entidade"]);
            Assert.Equal(new[] { "C001", "C002" }, vistos["admin desde 2020"]);
        }

        [Fact]
        public void Arquivo_SendsToTheBin_RestoresFromIt_AndDeletesInIt()
        {
            string db;
            cSign s = Empresa(out db);
            Campos(s, "FT", "C001", "Cliente Modelo", "C", "admin");
            s.SignFile(Xml("f.xml"));
            List<int> contagens = new List<int>();
            List<string> msgs = Run(() => s.Arquivo(), f =>
            {
                eListView arq = Ui.Get<eListView>(f, "lvwTabela"), lixo = Ui.Get<eListView>(f, "lvwTabelaLixo");
                TabControl tab = Ui.Get<TabControl>(f, "tabPag");
                // Ticks the first row, clicks the button, then records four counts: the archive
                // list, the bin list, rows with Eliminado=1, and all rows.
                Action<eListView, string> marca = (l, b) => { l.Items[0].Checked = true; Ui.Click(f, b); contagens.AddRange(new[] { arq.Items.Count, lixo.Items.Count, Count(db, "Eliminado=1"), Count(db, "1=1") }); };
                marca(arq, "butEliminar");
                // Tab 1 holds the bin list.
                tab.SelectedIndex = 1;
                marca(lixo, "butRestaurar");
                tab.SelectedIndex = 0;
                marca(arq, "butEliminar");
                tab.SelectedIndex = 1;
                marca(lixo, "butEliminar");
                Ui.Click(f, "butFechar");
            });
            // Read in groups of four: a row sent to the bin stays in the table with Eliminado=1,
            // restoring it clears the flag, and deleting it from the bin removes the row entirely.
            Assert.Equal(new[] { 0, 1, 1, 1, /* restored */ 1, 0, 0, 1, /* bin again */ 0, 1, 1, 1, /* deleted */ 0, 0, 0, 0 }, contagens);
            // Each click asks for confirmation, and Run answers every box with Yes.
            Assert.Equal(new[] { "Pretende enviar os documentos marcados para a reciclagem?", "Confirma o restauro dos documentos marcados?",
                "Pretende enviar os documentos marcados para a reciclagem?", "Pretende eliminar da reciclagem os documentos marcados ?" }, msgs);
        }

        [Fact]
        public void Arquivo_ExtractsTheSignedFile_ByteForByte_IntoTheChosenFolder()
        {
            string db;
            cSign s = Empresa(out db);
            Campos(s, "FT", "C001", "Cliente Modelo", "C", "admin");
            string assinado = s.SignFile(Pdf("fatura.pdf"));
            string pasta = Path.Combine(dir, "extraidos");
            Directory.CreateDirectory(pasta);
            // The folder dialog opens at LastPath, and Run confirms it with OK, so extraction goes
            // to the extraidos folder.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ECU4_Sign_Settings");
            key.SetValue("LastPath", pasta);
            key.Close();

            List<string> msgs = Run(() => s.Arquivo(), f =>
            {
                Ui.Get<eListView>(f, "lvwTabela").Items[0].Checked = true;
                Ui.Click(f, "butExtrair");
                Ui.Click(f, "butFechar");
            });
            Assert.Equal(new[] { "Extração de 1 documento(s) terminada com sucesso!" }, msgs);
            // The extracted copy keeps the signed file's name and must match it byte for byte.
            Assert.Equal(File.ReadAllBytes(assinado), File.ReadAllBytes(Path.Combine(pasta, "fatura_assinado.pdf")));
        }
    }
}
