/*
 * Keeps the SQL Server settings given to Init, and each method that reads or writes the tables
 * opens its own connection through Abre and queries through Le, whose single @opcaoid parameter
 * defaults to the empty key of the general certificate row. ActDB creates that row and can fill
 * its certificate from an older table, and Configura edits the per-option rows in a window built
 * in code. SignFile ties the rest together: it loads the certificate, makes sure the current
 * OpcaoID has a row, passes the file to AssinaXml or AssinaPdf, then stores the result through
 * Arquiva. The caller sets the public properties before SignFile, and they end up in the stamp
 * text and in the archive row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Pkcs;

namespace CyveVel
{
    /// <summary>
    /// Signs files with the company's certificate and files each signed file in
    /// ECU4_Sign_Documentos. The certificate (PFX, password, reason, location) is in the row of
    /// ECU4_Sign_Settings whose OpcaoID is empty; each other row holds the stamp settings of one
    /// OpcaoID, saved by Configura. An XML file gets an enveloped XML-DSig signature; a PDF a
    /// signature whose stamp goes, in this order, where Carimbo_Manual_X/Y/Pagina say, at the
    /// numbered position Carimbo_Numero, or where the option's settings put it (none: no stamp).
    /// Errors are thrown, with their message.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("5C0E2F41-7A38-4D6B-9E51-2B8A6D3F1C07")]
    public class cSign : ISign
    {
        /// <summary>
        /// Connection settings stored by Init and used by Abre on every call; they stay empty until
        /// Init runs.
        /// </summary>
        private string m_SQLServer = "";
        private string m_SQLDatabase = "";
        private string m_SQLLogin = "";
        private string m_SQLPwd = "";
        /// <summary>
        /// When non-empty, this password is used instead of the PFX_Pwd stored with the certificate
        /// in SignFile.
        /// </summary>
        private string m_SSLpwd = "";

        /// <summary>Stamp width and height, in PDF points.</summary>
        public const float LarguraCarimbo = 180, AlturaCarimbo = 50;

        public string AppID { get; set; } = "";
        /// <summary>
        /// Selects the settings row that SignFile reads, or creates when it is missing, and is
        /// saved with the archived file; when empty, no option's stamp settings apply.
        /// </summary>
        public string OpcaoID { get; set; } = "";
        /// <summary>
        /// Arquiva copies these document fields, through Doc_Data, into the archive row, with null
        /// turned into empty; Doc_Tipo and Doc_Numero also end the stamp text.
        /// </summary>
        public string EmailsDest { get; set; } = "";
        public string NumDocAT { get; set; } = "";
        public string Utilizador { get; set; } = "";
        public string Entidade_Cod { get; set; } = "";
        public string Entidade_Desc { get; set; } = "";
        public string Entidade_Tipo { get; set; } = "";
        public string DescricaoGeral { get; set; } = "";
        public string Doc_Tipo { get; set; } = "";
        public string Doc_Numero { get; set; } = "";
        public string Doc_Data { get; set; } = "";
        /// <summary>
        /// Only AssinaPdf reads these: with Carimbo_Manual, X and Y give the stamp's lower-left
        /// corner in points and the page is clamped to the document's range; otherwise
        /// Carimbo_Numero 1 to 4 picks a corner.
        /// </summary>
        public bool Carimbo_Manual { get; set; }
        public int Carimbo_Manual_X { get; set; }
        public int Carimbo_Manual_Y { get; set; }
        public int Carimbo_Manual_Pagina { get; set; }
        public int Carimbo_Numero { get; set; }

        // ---------------------------------------------------------------------------
        public void Init(string SQLServer, string SQLDatabase, string SQLLogin, string SQLPwd, string SSLpwd)
        {
            m_SQLServer = SQLServer;
            m_SQLDatabase = SQLDatabase;
            m_SQLLogin = SQLLogin;
            m_SQLPwd = SQLPwd;
            // A null SSL password becomes empty, so SignFile can test its Length without a null
            // check.
            m_SSLpwd = SSLpwd ?? "";
        }

        private SqlConnection Abre()
        {
            // The caller owns the open connection returned here and disposes it with using.
            SqlConnection conn = new SqlConnection(MainMod.ConnStrManual(m_SQLServer, m_SQLDatabase, m_SQLLogin, m_SQLPwd));
            conn.Open();
            return conn;
        }

        private DataTable Le(SqlConnection conn, string sql, string opcao = "")
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            // Every query gets @opcaoid whether it uses it or not; the default empty value
            // addresses the general certificate row.
            cmd.Parameters.Add("@opcaoid", SqlDbType.VarChar, 10).Value = opcao;
            DataTable dt = new DataTable();
            // Fill also runs statements that return no rows, which is how ActDB sends its Insert
            // through Le.
            new SqlDataAdapter(cmd).Fill(dt);
            return dt;
        }

        // ---------------------------------------------------------------------------
        /// <summary>
        /// Gives the company database its general signing row and, while that row has no
        /// certificate, copies the certificate from old_pfxtable: the blob, password, reason and
        /// location fields the caller names (the password is vb6_sslpwd when its field is not
        /// named or empty). False on any error, which goes to the event log.
        /// </summary>
        public bool ActDB(string SQLServer, string SQLDatabase, string SQLLogin, string SQLPwd,
                          string old_pfxtable, string old_pfxblobfield, string old_pfxpwdfield,
                          string old_pfxreason, string old_pfxlocation, string vb6_sslpwd)
        {
            // Passes the SSL password already held, so only the connection settings change.
            Init(SQLServer, SQLDatabase, SQLLogin, SQLPwd, m_SSLpwd);
            try
            {
                using (SqlConnection conn = Abre())
                {
                    DataTable geral = Le(conn, "Select PFX from ECU4_Sign_Settings Where OpcaoID=@opcaoid");
                    // geral was read before this insert and is not read again, so a database that
                    // had no row still goes on to the copy step.
                    if (geral.Rows.Count == 0)
                    {
                        Le(conn, "Insert Into ECU4_Sign_Settings (OpcaoID, Descricao) values (@opcaoid, 'Geral')");
                    }
                    // There is nothing to copy when the general row already has a certificate or
                    // no old table is named.
                    if ((geral.Rows.Count > 0 && !(geral.Rows[0]["PFX"] is DBNull)) || (old_pfxtable ?? "").Trim().Length == 0)
                    {
                        return true;
                    }
                    // A field name left out becomes the SQL literal '', so the select still
                    // returns that column, holding an empty string.
                    Func<string, string> campo = f => (f ?? "").Trim().Length > 0 ? f : "''";
                    DataTable old = Le(conn, string.Format("Select top 1 {0} as PFX, {1} as Pwd, {2} as Reason, {3} as Location from {4}",
                        old_pfxblobfield, campo(old_pfxpwdfield), campo(old_pfxreason), campo(old_pfxlocation), old_pfxtable));
                    // An old table with no rows or a null blob leaves the general row without a
                    // certificate, yet still counts as success.
                    if (old.Rows.Count == 0 || old.Rows[0]["PFX"] is DBNull)
                    {
                        return true;
                    }
                    DataRow r = old.Rows[0];
                    string pwd = r["Pwd"].ToString();
                    SqlCommand cmd = new SqlCommand("Update ECU4_Sign_Settings set PFX=@pfx, PFX_Pwd=@pwd, PFX_Reason=@reason, PFX_Location=@location Where OpcaoID=''", conn);
                    cmd.Parameters.Add("@pfx", SqlDbType.VarBinary, -1).Value = r["PFX"];
                    // For example, an old row with an empty password and a given vb6_sslpwd stores
                    // vb6_sslpwd.
                    cmd.Parameters.Add("@pwd", SqlDbType.VarChar, 100).Value = pwd.Length > 0 ? pwd : (vb6_sslpwd ?? "");
                    cmd.Parameters.Add("@reason", SqlDbType.VarChar, 100).Value = r["Reason"].ToString();
                    cmd.Parameters.Add("@location", SqlDbType.VarChar, 100).Value = r["Location"].ToString();
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown; callers only see false.
                MainMod.WriteEventLog(ex, "CyveVel", "cSign", "ActDB", EventLogEntryType.Error);
                return false;
            }
        }

        // ---------------------------------------------------------------------------
        /// <summary>The document options (ECU4_Sign_Settings), "key:text;".</summary>
        public string ListaOpcaoID()
        {
            StringBuilder sb = new StringBuilder();
            using (SqlConnection conn = Abre())
            {
                // Leaves out the general row by comparing with the empty default of @opcaoid.
                foreach (DataRow r in Le(conn, "Select OpcaoID, Descricao from ECU4_Sign_Settings Where OpcaoID<>@opcaoid Order by OpcaoID").Rows)
                {
                    // For example, rows FT/Faturas and NC/Notas give "FT:Faturas;NC:Notas;".
                    sb.AppendFormat("{0}:{1};", r["OpcaoID"], r["Descricao"]);
                }
            }
            return sb.ToString();
        }

        public string ListaEntidade_Tipo()
        {
            return "C:Cliente;F:Fornecedor;O:Outra;";
        }

        /// <summary>Providers of the signature; 0, the certificate, also stands for no value.</summary>
        public string ListaSignProviders()
        {
            return "0:Certificado digital;";
        }

        // ---------------------------------------------------------------------------
        /// <summary>
        /// The stamp settings window: one cSignConfigura1_Carimbo row per option (its box signs
        /// with the option's own stamp: used, X, Y, printed); a row's context menu copies its
        /// values to every row. True when saved.
        /// </summary>
        public bool Configura()
        {
            using (SqlConnection conn = Abre())
            using (Form f = new Form())
            {
                DataTable dt = Le(conn, "Select OpcaoID, Descricao, Assina, Carimbo, Carimbo_X, Carimbo_Y, Carimbo_Imprime from ECU4_Sign_Settings Where OpcaoID<>@opcaoid Order by OpcaoID");
                f.Text = "Configuração da assinatura digital";
                f.StartPosition = FormStartPosition.CenterParent;
                f.Size = new System.Drawing.Size(720, 360);
                FlowLayoutPanel pan = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
                cSignConfigura1_Carimbo[] linhas = new cSignConfigura1_Carimbo[dt.Rows.Count];
                for (int i = 0; i < linhas.Length; i++)
                {
                    DataRow r = dt.Rows[i];
                    // Each row control's Name holds its OpcaoID, which the save loop uses as the
                    // Update key.
                    cSignConfigura1_Carimbo l = new cSignConfigura1_Carimbo { Name = r["OpcaoID"].ToString(), Height = 26 };
                    l.chk_Listagem.Text = r["Descricao"].ToString();
                    l.chk_Listagem.Checked = MainMod.drint(r["Assina"]) != 0;
                    l.chk_Carimbo.Checked = MainMod.drint(r["Carimbo"]) != 0;
                    // Stored values are clamped into the controls' ranges before they are set: X
                    // from 0 and Y from the control's own Minimum, each up to its Maximum.
                    l.eint_X.Value = Math.Min(l.eint_X.Maximum, Math.Max(0, MainMod.drint(r["Carimbo_X"])));
                    l.eint_Y.Value = Math.Min(l.eint_Y.Maximum, Math.Max(l.eint_Y.Minimum, MainMod.drint(r["Carimbo_Y"])));
                    l.chk_ImpCarimbo.Checked = MainMod.drint(r["Carimbo_Imprime"]) != 0;
                    // The handler reads linhas when the menu is clicked, after the loop has filled
                    // every slot, and copies one row's stamp values to all rows, the sender
                    // included; the Assina box keeps its value.
                    l.ContextMenuClick += (carimbo, x, y, imprime) =>
                    {
                        foreach (cSignConfigura1_Carimbo o in linhas)
                        {
                            o.chk_Carimbo.Checked = carimbo;
                            o.eint_X.Value = x;
                            o.eint_Y.Value = y;
                            o.chk_ImpCarimbo.Checked = imprime;
                        }
                    };
                    linhas[i] = l;
                    pan.Controls.Add(l);
                }
                FlowLayoutPanel botoes = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
                Button butGravar = new Button { Name = "butGravar", Text = "&Gravar", DialogResult = DialogResult.OK };
                Button butCancelar = new Button { Name = "butCancelar", Text = "&Cancelar", DialogResult = DialogResult.Cancel };
                // In right-to-left flow the first control sits rightmost, so Cancelar ends up on
                // the right with Gravar next to it.
                botoes.Controls.AddRange(new Control[] { butCancelar, butGravar });
                f.Controls.Add(pan);
                f.Controls.Add(botoes);
                f.AcceptButton = butGravar;
                f.CancelButton = butCancelar;
                // Closing or cancelling the window writes nothing.
                if (f.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                // The same command is used for every row; its parameters are cleared and added
                // again on each pass.
                SqlCommand cmd = new SqlCommand("Update ECU4_Sign_Settings set Assina=@assina, Carimbo=@carimbo, Carimbo_X=@x, Carimbo_Y=@y, Carimbo_Imprime=@imprime Where OpcaoID=@opcaoid", conn);
                foreach (cSignConfigura1_Carimbo l in linhas)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@assina", SqlDbType.Bit).Value = l.chk_Listagem.Checked;
                    cmd.Parameters.Add("@carimbo", SqlDbType.Bit).Value = l.chk_Carimbo.Checked;
                    cmd.Parameters.Add("@x", SqlDbType.Int).Value = MainMod.drint(l.eint_X.Value);
                    cmd.Parameters.Add("@y", SqlDbType.Int).Value = MainMod.drint(l.eint_Y.Value);
                    cmd.Parameters.Add("@imprime", SqlDbType.Bit).Value = l.chk_ImpCarimbo.Checked;
                    cmd.Parameters.Add("@opcaoid", SqlDbType.VarChar, 10).Value = l.Name;
                    cmd.ExecuteNonQuery();
                }
            }
            return true;
        }

        // ---------------------------------------------------------------------------
        public void Arquivo()
        {
            using (cSignArquivo f = new cSignArquivo(m_SQLServer, m_SQLDatabase, m_SQLLogin, m_SQLPwd, this))
            {
                f.ShowDialog();
            }
        }

        // ---------------------------------------------------------------------------
        /// <summary>Signs into a copy beside the file, "name_assinado.ext"; returns its path.</summary>
        public string SignFile(string FileToSign)
        {
            return SignFile(FileToSign, false);
        }

        /// <summary>
        /// Signs FileToSign (.xml or .pdf), in place when Substitui is true, files the signed file
        /// in ECU4_Sign_Documentos and returns its path.
        /// </summary>
        public string SignFile(string FileToSign, bool Substitui)
        {
            string ext = Path.GetExtension(FileToSign).ToLower();
            // For example, C:\Docs\f.pdf without Substitui becomes C:\Docs\f_assinado.pdf; a
            // relative name is first resolved against the current directory.
            string destino = Substitui ? FileToSign
                : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FileToSign)), Path.GetFileNameWithoutExtension(FileToSign) + "_assinado" + Path.GetExtension(FileToSign));
            // The test ignores case because ext was lowered above.
            if (ext != ".xml" && ext != ".pdf")
            {
                throw new Exception("Só se assinam ficheiros XML ou PDF: " + FileToSign);
            }
            using (SqlConnection conn = Abre())
            {
                DataTable geral = Le(conn, "Select PFX, PFX_Pwd, PFX_Reason, PFX_Location from ECU4_Sign_Settings Where OpcaoID=@opcaoid");
                // The certificate always comes from the general row, whatever OpcaoID is set.
                if (geral.Rows.Count == 0 || geral.Rows[0]["PFX"] is DBNull)
                {
                    throw new Exception("A empresa não tem certificado para assinar.");
                }
                DataRow g = geral.Rows[0];
                byte[] pfx = (byte[])g["PFX"];
                // When Init was given an SSL password it is used; when that password is empty, the
                // stored PFX_Pwd is tried.
                string pwd = m_SSLpwd.Length > 0 ? m_SSLpwd : g["PFX_Pwd"].ToString();
                X509Certificate2 cert;
                try
                {
                    cert = new X509Certificate2(pfx, pwd);
                }
                catch (CryptographicException)
                {
                    // A wrong password comes out as this message in place of the
                    // CryptographicException.
                    throw new Exception("A password do certificado não é válida.");
                }

                // With OpcaoID empty this reads the general row, whose stamp values are then
                // ignored because null is passed below.
                DataTable opcao = Le(conn, "Select Assina, Carimbo, Carimbo_X, Carimbo_Y, Carimbo_Imprime from ECU4_Sign_Settings Where OpcaoID=@opcaoid", OpcaoID ?? "");
                // opcao was read before the insert and stays empty, so a new option signs this
                // time with no stamp from its settings.
                if ((OpcaoID ?? "").Length > 0 && opcao.Rows.Count == 0)
                {
                    // A new option gets its row, with no stamp, for Configura and the archive's list.
                    SqlCommand ins = new SqlCommand("Insert Into ECU4_Sign_Settings (OpcaoID, AppID, Descricao, Assina, Carimbo, Carimbo_X, Carimbo_Y, Carimbo_Imprime) values (@opcaoid, @appid, @opcaoid, 0, 0, 0, 7, 1)", conn);
                    ins.Parameters.Add("@opcaoid", SqlDbType.VarChar, 10).Value = OpcaoID;
                    ins.Parameters.Add("@appid", SqlDbType.VarChar, 20).Value = AppID ?? "";
                    ins.ExecuteNonQuery();
                }

                if (ext == ".xml")
                {
                    // Both signers can overwrite the source when destino equals it: AssinaXml
                    // loads the whole document first, and AssinaPdf reads all the bytes before
                    // creating the output.
                    AssinaXml(FileToSign, destino, cert);
                }
                else
                {
                    AssinaPdf(FileToSign, destino, pfx, pwd, cert, g["PFX_Reason"].ToString(), g["PFX_Location"].ToString(),
                        (OpcaoID ?? "").Length > 0 && opcao.Rows.Count > 0 ? opcao.Rows[0] : null);
                }
                // Archiving runs only after signing has succeeded, on the same connection, and
                // stores the signed file, not the original.
                Arquiva(conn, destino);
            }
            return destino;
        }

        private static void AssinaXml(string origem, string destino, X509Certificate2 cert)
        {
            // Whitespace is kept so the bytes that are hashed match the text written out;
            // reformatting would break the digest.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(origem);
            SignedXml sx = new SignedXml(doc) { SigningKey = cert.PrivateKey };
            // An empty URI refers to the whole document, and the enveloped transform leaves the
            // Signature element out of the digest, so appending it afterwards keeps the signature
            // valid.
            Reference r = new Reference("");
            r.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            sx.AddReference(r);
            KeyInfo ki = new KeyInfo();
            // The certificate is embedded in KeyInfo so a verifier needs no separate copy of it.
            ki.AddClause(new KeyInfoX509Data(cert));
            sx.KeyInfo = ki;
            sx.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(sx.GetXml(), true));
            // Written without a byte order mark.
            File.WriteAllText(destino, doc.OuterXml, new UTF8Encoding(false));
        }

        private void AssinaPdf(string origem, string destino, byte[] pfx, string pwd, X509Certificate2 cert, string reason, string location, DataRow opcao)
        {
            // The PFX is loaded a second time as a Bouncy Castle store because SetCrypto takes
            // Bouncy Castle key and chain types; the X509Certificate2 is used only to name the
            // signer in the stamp text.
            Pkcs12Store st = new Pkcs12StoreBuilder().Build();
            st.Load(new MemoryStream(pfx), pwd.ToCharArray());
            // The first key entry is used; First throws when the PFX holds no key entry.
            string alias = st.Aliases.Cast<string>().First(st.IsKeyEntry);
            // The source is read fully into memory before the output file is created, which allows
            // destino to be the same file.
            PdfReader rd = new PdfReader(File.ReadAllBytes(origem));
            using (FileStream fs = new FileStream(destino, FileMode.Create))
            {
                // '\0' keeps the source's PDF version.
                PdfStamper stp = PdfStamper.CreateSignature(rd, fs, '\0');
                PdfSignatureAppearance sap = stp.SignatureAppearance;
                sap.SetCrypto(st.GetKey(alias).Key, st.GetCertificateChain(alias).Select(e => e.Certificate).ToArray(), null, PdfSignatureAppearance.WincerSigned);
                sap.Reason = reason;
                sap.Location = location;
                sap.Acro6Layers = true;
                // x stays -1 unless a branch below sets it, and that leaves the signature without
                // a visible stamp.
                int pagina = 1;
                float x = -1, y = -1;
                // Only the first page's size is used, and only for the numbered corners.
                iTextSharp.text.Rectangle pag = rd.GetPageSize(1);
                if (Carimbo_Manual)
                {
                    // For example, Carimbo_Manual_Pagina 0 gives page 1, and 9 on a 3-page file
                    // gives page 3.
                    pagina = Math.Max(1, Math.Min(rd.NumberOfPages, Carimbo_Manual_Pagina));
                    x = Carimbo_Manual_X;
                    y = Carimbo_Manual_Y;
                }
                else if (Carimbo_Numero >= 1 && Carimbo_Numero <= 4)
                {
                    // 1 bottom left, 2 bottom right, 3 top left, 4 top right of the first page.
                    x = Carimbo_Numero % 2 == 1 ? 20 : pag.Width - 20 - LarguraCarimbo;
                    // On a 595 by 842 page, position 2 gives x 595-20-180=395 and y 20; position 4
                    // gives x 395 and y 842-20-50=772.
                    y = Carimbo_Numero <= 2 ? 20 : pag.Height - 20 - AlturaCarimbo;
                }
                else if (opcao != null && MainMod.drint(opcao["Assina"]) != 0 && MainMod.drint(opcao["Carimbo"]) != 0 && MainMod.drint(opcao["Carimbo_Imprime"]) != 0)
                {
                    // The option's stamp is used only when signing, stamp and printing are all
                    // switched on.
                    x = MainMod.drint(opcao["Carimbo_X"]);
                    y = MainMod.drint(opcao["Carimbo_Y"]);
                }
                // A negative X, whether set manually or in the option's settings, also leaves the
                // signature without a visible stamp.
                if (x >= 0)
                {
                    sap.Layer2Text = string.Format("Assinado digitalmente por {0}\nData: {1:yyyy-MM-dd HH:mm}\n{2} {3}",
                        cert.GetNameInfo(X509NameType.SimpleName, false), DateTime.Now, Doc_Tipo, Doc_Numero);
                    // The rectangle starts at the lower-left corner x,y and has the fixed stamp
                    // size.
                    sap.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + LarguraCarimbo, y + AlturaCarimbo), pagina, null);
                }
                // Close writes the signature into fs, so it must run before the using block
                // disposes the stream.
                stp.Close();
            }
        }

        /// <summary>Files the signed file, gzip-compressed (Zip 1), with the stamp fields.</summary>
        private void Arquiva(SqlConnection conn, string ficheiro)
        {
            MemoryStream ms = new MemoryStream();
            // leaveOpen keeps ms usable; disposing the GZipStream first flushes the last
            // compressed block, which ToArray must include.
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress, true))
            {
                byte[] b = File.ReadAllBytes(ficheiro);
                gz.Write(b, 0, b.Length);
            }
            // SignProvider 0 and Eliminado 0 are fixed values, Zip 1 marks Bin as gzip data, and
            // Datasys comes from the server's clock.
            SqlCommand cmd = new SqlCommand("Insert Into ECU4_Sign_Documentos (SignProvider, Eliminado, OpcaoID, Entidade_Cod, Entidade_Desc, Entidade_Tipo, Doc_Tipo, Doc_Numero, Doc_Data, NumDocAT, DescricaoGeral, Emails, Utilizador, Datasys, Zip, Bin, Filename) " +
                "values (0, 0, @OpcaoID, @Entidade_Cod, @Entidade_Desc, @Entidade_Tipo, @Doc_Tipo, @Doc_Numero, @Doc_Data, @NumDocAT, @DescricaoGeral, @Emails, @Utilizador, getdate(), 1, @Bin, @Filename)", conn);
            string[,] campos = {
                { "@OpcaoID", OpcaoID }, { "@Entidade_Cod", Entidade_Cod }, { "@Entidade_Desc", Entidade_Desc }, { "@Entidade_Tipo", Entidade_Tipo },
                { "@Doc_Tipo", Doc_Tipo }, { "@Doc_Numero", Doc_Numero }, { "@Doc_Data", Doc_Data }, { "@NumDocAT", NumDocAT },
                { "@DescricaoGeral", DescricaoGeral }, { "@Emails", EmailsDest }, { "@Utilizador", Utilizador }, { "@Filename", ficheiro } };
            for (int i = 0; i < campos.GetLength(0); i++)
            {
                // Null values are stored as empty strings, and each VarChar size is taken from its
                // value.
                cmd.Parameters.Add(campos[i, 0], SqlDbType.VarChar).Value = campos[i, 1] ?? "";
            }
            cmd.Parameters.Add("@Bin", SqlDbType.VarBinary, -1).Value = ms.ToArray();
            cmd.ExecuteNonQuery();
        }
    }
}
