/*
 * Windows Forms dialog for browsing, recycling, restoring, deleting and extracting the rows of
 * ECU4_Sign_Documentos. One filtered query in LoadRegistos fills two checkable lists, split by the
 * Eliminado flag: the archive tab gets rows with flag 0 and the recycle tab gets rows with flag 1.
 * The button handlers act on the checked rows of the current tab, find each database row through
 * the hidden NumRegisto column, and then reload the list that gains the rows. Each action opens
 * its own SqlConnection from the four stored connection values. The window size and the last
 * extraction folder are kept under one HKCU registry key.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CyveVel.Properties;
using ObbeRixCom;

namespace CyveVel {
    public class cSignArquivo : Form {
        /// <summary>
        /// Supplies the key:value lists for the combos and for the coded columns; it must be set
        /// before the Load event, which reads it.
        /// </summary>
        cSign mv_Sign;
        /// <summary>
        /// The four connection values are kept so each database action can build a fresh connection
        /// string; the database name also decides whether the document columns and filters exist.
        /// </summary>
        string m_SQLServer = "";
        string m_SQLDatabase = "";
        string m_SQLLogin = "";
        string m_SQLPwd = "";

        private IContainer components = null;
        private Button butFechar;
        private eListView lvwTabela;
        private DateTimePicker dateIni;
        private DateTimePicker dateFim;
        private eCombo cmbOpcaoID;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private TextBox txtDescricao;
        /// <summary>
        /// Holds the document type, number, year and NumDocAT filters; the constructor shows it
        /// only for databases whose name starts with one of the two checked prefixes.
        /// </summary>
        private Panel panGES;
        private Label label7;
        private TextBox txtAno;
        private Label label6;
        private TextBox txtNumero;
        private Label label5;
        private TextBox txtTipo;
        private Button butPesquisar;
        private TextBox txtNumDocAT;
        private Label label8;
        private ePesqDinamic pesqEntidade;
        private ePesqDinamic pesqUtilizador;
        private Label label9;
        private Button butEliminar;
        private TabControl tabPag;
        private TabPage tabPage1;
        private TabPage tabPage2;
        /// <summary>
        /// Recycle-tab list holding rows whose Eliminado flag is 1; it has the same columns as
        /// lvwTabela, so both can be filled by the same code.
        /// </summary>
        private eListView lvwTabelaLixo;
        private Button butRestaurar;
        private Button butExtrair;
        /// <summary>
        /// Destination chooser for extraction, preset from the LastPath registry value.
        /// </summary>
        private FolderBrowserDialog folderDlg;
        private eCombo eselTipoEntidade;
        private Label label10;

        // ---------------------------------------------------------------------------
        private void cSignArquivo_Load(object sender, System.EventArgs e) {
            cmbOpcaoID.Lista = "TODOS:TODOS;" + mv_Sign.ListaOpcaoID();
            eselTipoEntidade.Lista = "TODOS:TODOS;" + mv_Sign.ListaEntidade_Tipo();
            // Both lists start on TODOS, as LoadRegistos reads no filter from it.
            cmbOpcaoID.Chave = "TODOS";
            eselTipoEntidade.Chave = "TODOS";
            //
            lvwTabela.AppendColumn("Datasys", "Data Arquivo", 130, HorizontalAlignment.Left, ColumnType.colDateTime, 0, "");
            lvwTabela.AppendColumn("OpcaoID", "Tipo Doc.", 100, HorizontalAlignment.Left, ColumnType.colDefValues, 0, mv_Sign.ListaOpcaoID());
            lvwTabela.AppendColumn("Entidade_Cod", "Entidade", 80, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            lvwTabela.AppendColumn("Entidade_Desc", "Descrição Entidade", 100, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            lvwTabela.AppendColumn("Entidade_Tipo", "Tipo Ent.", 80, HorizontalAlignment.Left, ColumnType.colDefValues, 0, mv_Sign.ListaEntidade_Tipo());
            lvwTabela.AppendColumn("DescricaoGeral", "Descrição Geral", 200, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            // The four document columns are added only under this prefix test, and LoadRegistos
            // repeats the same test before writing to them, so values are never set on columns
            // that do not exist.
            if (m_SQLDatabase.ToLower().StartsWith("eurogest") || m_SQLDatabase.ToLower().StartsWith("verba")) {
                lvwTabela.AppendColumn("Doc_Tipo", "Tipo de Movimento", 80, HorizontalAlignment.Left, ColumnType.colString, 0, "");
                lvwTabela.AppendColumn("Doc_Numero", "Número do Documento", 80, HorizontalAlignment.Left, ColumnType.colString, 0, "");
                lvwTabela.AppendColumn("Doc_Data", "Ano do Documento", 80, HorizontalAlignment.Left, ColumnType.colString, 0, "");
                lvwTabela.AppendColumn("NumDocAT", "Ident. Única-AT", 140, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            }
            lvwTabela.AppendColumn("Utilizador", "Utilizador", 100, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            lvwTabela.AppendColumn("Emails", "Emails", 100, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            // Width 0 hides the record number, but it stays readable and is the key every delete,
            // restore and extract uses to find the database row.
            lvwTabela.AppendColumn("NumRegisto", "", 0, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            lvwTabela.AppendColumn("SignProvider", "Provedor", 100, HorizontalAlignment.Left, ColumnType.colDefValues, 0, mv_Sign.ListaSignProviders());

            //
            lvwTabelaLixo.AppendColumn("Datasys", "Data Arquivo", 130, HorizontalAlignment.Left, ColumnType.colDateTime, 0, "");
            lvwTabelaLixo.AppendColumn("OpcaoID", "Tipo Doc.", 100, HorizontalAlignment.Left, ColumnType.colDefValues, 0, mv_Sign.ListaOpcaoID());
            lvwTabelaLixo.AppendColumn("Entidade_Cod", "Entidade", 80, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            lvwTabelaLixo.AppendColumn("Entidade_Desc", "Descrição Entidade", 100, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            lvwTabelaLixo.AppendColumn("Entidade_Tipo", "Tipo Ent.", 80, HorizontalAlignment.Left, ColumnType.colDefValues, 0, mv_Sign.ListaEntidade_Tipo());
            lvwTabelaLixo.AppendColumn("DescricaoGeral", "Descrição Geral", 200, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            if (m_SQLDatabase.ToLower().StartsWith("eurogest") || m_SQLDatabase.ToLower().StartsWith("verba")) {
                lvwTabelaLixo.AppendColumn("Doc_Tipo", "Tipo de Movimento", 80, HorizontalAlignment.Left, ColumnType.colString, 0, "");
                lvwTabelaLixo.AppendColumn("Doc_Numero", "Número do Documento", 80, HorizontalAlignment.Left, ColumnType.colString, 0, "");
                lvwTabelaLixo.AppendColumn("Doc_Data", "Ano do Documento", 80, HorizontalAlignment.Left, ColumnType.colString, 0, "");
                lvwTabelaLixo.AppendColumn("NumDocAT", "Ident. Única-AT", 140, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            }
            lvwTabelaLixo.AppendColumn("Utilizador", "Utilizador", 100, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            lvwTabelaLixo.AppendColumn("Emails", "Emails", 100, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            lvwTabelaLixo.AppendColumn("NumRegisto", "", 0, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            lvwTabelaLixo.AppendColumn("SignProvider", "Provedor", 100, HorizontalAlignment.Left, ColumnType.colDefValues, 0, mv_Sign.ListaSignProviders());

            //
            LoadRegistos(true, true);
        }

        // ---------------------------------------------------------------------------
        public cSignArquivo(string SQLServer, string SQLDatabase, string SQLLogin, string SQLPwd, cSign si) {
            // Designer controls must exist before panGES, the lists and the pickers are touched
            // below.
            InitializeComponent();

            //
            if (SQLDatabase.ToLower().StartsWith("eurogest") || SQLDatabase.ToLower().StartsWith("verba")) {
                // Same database-name prefix test as in Load and LoadRegistos; all of them have to
                // agree, or the panel's filters and the document columns drift apart.
                panGES.Visible = true;
            } else {
                panGES.Visible = false;
            }

            //
            mv_Sign = si;

            //
            m_SQLServer = SQLServer;
            m_SQLDatabase = SQLDatabase;
            m_SQLLogin = SQLLogin;
            m_SQLPwd = SQLPwd;

            // 
            lvwTabela.EnableInverte = true;
            // Set after InitializeComponent, which had left it false.
            lvwTabelaLixo.EnableInverte = true;

            // 
            pesqEntidade.Init(this, m_SQLServer, m_SQLDatabase, m_SQLLogin, m_SQLPwd,
                "ECU4_Sign_Documentos",
                "Entidade_Cod", "Entidade_Desc", "Entidade_Tipo");
            // The third, zero-width column carries Entidade_Tipo alongside the visible code and
            // description.
            pesqEntidade.Listview.AppendColumn("Entidade_Cod", "Entidade", 100, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            pesqEntidade.Listview.AppendColumn("Entidade_Desc", "Descrição Entidade", 250, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            pesqEntidade.Listview.AppendColumn("Entidade_Tipo", "", 0, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            pesqEntidade.MaxChrShow = 3;
            pesqEntidade.ColunaPreenche = 2;

            // 
            pesqUtilizador.Init(this, m_SQLServer, m_SQLDatabase, m_SQLLogin, m_SQLPwd,
                "ECU4_Sign_Documentos",
                "Utilizador",
                "",
                "");
            pesqUtilizador.Listview.AppendColumn("Utilizador", "Utilizador", 130, HorizontalAlignment.Left, ColumnType.colString, 0, "");
            pesqUtilizador.MaxChrShow = 1;
            pesqUtilizador.ColunaPreenche = 1;


            //
            dateIni.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            dateFim.Value = DateTime.Now;

            // 
            ReadSettings();
        }

        // ---------------------------------------------------------------------------
        private void SaveSettings() {
            // CreateSubKey opens the key, or creates it on first save, so the write also works
            // when ReadSettings found nothing.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ECU4_Sign_Settings");
            key.SetValue("Arq_Size_W", this.Width);
            key.SetValue("Arq_Size_H", this.Height);
            key.Close();

        }

        // ---------------------------------------------------------------------------
        private void ReadSettings() {
            // default 
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ECU4_Sign_Settings");
            // A missing key means nothing was ever saved, so the designer size stays.
            if (key != null) {
                int largura = MainMod.drint(key.GetValue("Arq_Size_W"));
                int altura = MainMod.drint(key.GetValue("Arq_Size_H"));
                // Only positive values are applied, so a missing or zero entry keeps the current
                // width or height.
                if (largura > 0) {
                    this.Width = largura;
                }
                if (altura > 0) {
                    this.Height = altura;
                }
                key.Close();
            }
        }


        // ---------------------------------------------------------------------------
        private void butFechar_Click(object sender, EventArgs e) {
            // The size is written before closing, so the next ReadSettings restores it.
            SaveSettings();
            this.Close();
        }

        // ---------------------------------------------------------------------------
        private void cSignArquivo_KeyUp(object sender, KeyEventArgs e) {
        }

        // ---------------------------------------------------------------------------
        private void LoadRegistos(bool normais, bool eliminados) {
            //
            SqlConnection conn = new SqlConnection();
            // A new connection per call; it is closed and disposed in the finally block whatever
            // happens.
            conn.ConnectionString = MainMod.ConnStrManual(m_SQLServer, m_SQLDatabase, m_SQLLogin, m_SQLPwd);

            try {
                Cursor.Current = Cursors.WaitCursor;
                conn.Open();

                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;

                //
                StringBuilder sb = new StringBuilder();
                // Both live and recycled rows are fetched in one query; isnull makes a NULL
                // Eliminado count as 0 (live) and a NULL SignProvider read as 0.
                sb.Append("Select isnull(SignProvider,0) as SignProvider, NumRegisto, isnull(Eliminado,0) as Eliminado, OpcaoID, Entidade_Cod, Entidade_Desc, Entidade_Tipo, Doc_Tipo, Doc_Numero, Doc_Data, NumDocAT, DescricaoGeral, Emails, Utilizador, Datasys from ECU4_Sign_Documentos ");
                // Style 23 turns datasys into yyyy-mm-dd text, which sorts like a date and drops
                // the time, so every row of the end day matches.
                sb.Append("Where convert(varchar,datasys,23) >= @dataini and convert(varchar,datasys,23) <= @datafim ");
                cmd.Parameters.Add("dataini", SqlDbType.VarChar).Value = dateIni.Value.ToString("yyyy-MM-dd");
                cmd.Parameters.Add("datafim", SqlDbType.VarChar).Value = dateFim.Value.ToString("yyyy-MM-dd");
                // 
                if (!cmbOpcaoID.Chave.Equals("TODOS")) {
                    sb.Append(" and OpcaoID=@opcaoid ");
                    cmd.Parameters.Add("@opcaoid", SqlDbType.VarChar, 10).Value = cmbOpcaoID.Chave;
                }
                if (pesqEntidade.Texto.Trim().Length > 0) {
                    // Matches against code and description joined by a space, so the typed text
                    // can start the code, or run past the code into the description.
                    sb.Append(" and Entidade_Cod+' '+Entidade_Desc like @entidade_pesq ");
                    // "*" becomes "%" and a trailing "%" is appended, so a typed "AB*C" becomes
                    // "AB%C%" and matches any value starting with AB with a later C.
                    cmd.Parameters.Add("@entidade_pesq", SqlDbType.VarChar).Value = pesqEntidade.Texto.Replace("*", "%") + "%";
                }
                if (!eselTipoEntidade.Chave.Equals("TODOS")) {
                    sb.Append(" and Entidade_Tipo=@entidade_tipo ");
                    cmd.Parameters.Add("@Entidade_Tipo", SqlDbType.VarChar, 1).Value = eselTipoEntidade.Chave;
                }

                if (txtDescricao.Text.Trim().Length > 0) {
                    sb.Append(" and DescricaoGeral like @descricaogeral ");
                    cmd.Parameters.Add("@DescricaoGeral", SqlDbType.Text).Value = txtDescricao.Text.Replace("*", "%") + "%";
                }
                // These four filters run only when panGES is shown, under the same prefix test.
                if (m_SQLDatabase.ToLower().StartsWith("eurogest") || m_SQLDatabase.ToLower().StartsWith("verba")) {
                    if (txtTipo.Text.Trim().Length > 0) {
                        sb.Append(" and Doc_Tipo like @doc_tipo ");
                        cmd.Parameters.Add("@doc_tipo", SqlDbType.VarChar, 10).Value = txtTipo.Text.Replace("*", "%") + "%";
                    }
                    if (txtNumero.Text.Trim().Length > 0) {
                        sb.Append(" and Doc_Numero like @doc_numero ");
                        cmd.Parameters.Add("@doc_numero", SqlDbType.VarChar, 20).Value = txtNumero.Text.Replace("*", "%") + "%";
                    }
                    if (txtAno.Text.Trim().Length > 0) {
                        // Only the first four characters of Doc_Data are compared, matching the
                        // year shown in the column.
                        sb.Append(" and substring(Doc_Data,1,4) like @doc_ano ");
                        cmd.Parameters.Add("@doc_ano", SqlDbType.VarChar, 20).Value = txtAno.Text.Replace("*", "%") + "%";
                    }

                    if (txtNumDocAT.Text.Trim().Length > 0) {
                        sb.Append(" and NumDocAT like @NumDocAT ");
                        cmd.Parameters.Add("@NumDocAT", SqlDbType.VarChar, 30).Value = txtNumDocAT.Text.Replace("*", "%") + "%";
                    }
                }
                if (pesqUtilizador.Texto.Trim().Length > 0) {
                    sb.Append(" and Utilizador like @utilizador ");
                    // Unlike the other text filters, this one is trimmed before the wildcard swap.
                    cmd.Parameters.Add("@utilizador", SqlDbType.VarChar).Value = pesqUtilizador.Texto.Trim().Replace("*", "%") + "%";
                }

                // 
                sb.Append(" Order by DataSys Desc");

                //
                cmd.CommandText = sb.ToString();

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                //
                if (normais) {
                    lvwTabela.ClearItems();
                }
                if (eliminados) {
                    lvwTabelaLixo.ClearItems();
                }

                //
                string docData;
                int index;
                foreach (DataRow row in dt.Rows) {
                    docData = row["Doc_Data"].ToString();
                    // Values longer than four characters keep only their first four, e.g. a
                    // ten-character value shows just its first four; shorter values pass
                    // unchanged.
                    if (docData.Trim().Length > 4) { // Apartas o ano
                        docData = docData.Substring(0, 4);
                    }
                    // Rows flagged 1 go to the recycle list; all other values, including the
                    // isnull default of 0, go to the archive list.
                    if (MainMod.drint(row["Eliminado"]) == 1) {
                        if (eliminados) {
                            // The record number is both the item text and the hidden NumRegisto
                            // column.
                            index = lvwTabelaLixo.AddNewItem(row["NumRegisto"].ToString(), false);
                            lvwTabelaLixo.setColumnValue(index, "SignProvider", row["SignProvider"]);
                            lvwTabelaLixo.setColumnValue(index, "Datasys", row["Datasys"]);
                            lvwTabelaLixo.setColumnValue(index, "OpcaoID", row["OpcaoID"]);
                            lvwTabelaLixo.setColumnValue(index, "Entidade_Cod", row["Entidade_Cod"]);
                            lvwTabelaLixo.setColumnValue(index, "Entidade_Desc", row["Entidade_Desc"]);
                            lvwTabelaLixo.setColumnValue(index, "Entidade_Tipo", row["Entidade_Tipo"]);
                            lvwTabelaLixo.setColumnValue(index, "DescricaoGeral", row["DescricaoGeral"]);
                            if (m_SQLDatabase.ToLower().StartsWith("eurogest") || m_SQLDatabase.ToLower().StartsWith("verba")) {
                                lvwTabelaLixo.setColumnValue(index, "Doc_Tipo", row["Doc_Tipo"]);
                                lvwTabelaLixo.setColumnValue(index, "Doc_Numero", row["Doc_Numero"]);
                                lvwTabelaLixo.setColumnValue(index, "Doc_Data", docData);
                                lvwTabelaLixo.setColumnValue(index, "NumDocAT", row["NumDocAT"]);
                            }
                            lvwTabelaLixo.setColumnValue(index, "Emails", row["Emails"]);
                            lvwTabelaLixo.setColumnValue(index, "Utilizador", row["Utilizador"]);
                            lvwTabelaLixo.setColumnValue(index, "NumRegisto", row["NumRegisto"]);
                        }
                    } else {
                        if (normais) {
                            index = lvwTabela.AddNewItem(row["NumRegisto"].ToString(), false);
                            lvwTabela.setColumnValue(index, "SignProvider", row["SignProvider"]);
                            lvwTabela.setColumnValue(index, "Datasys", row["Datasys"]);
                            lvwTabela.setColumnValue(index, "OpcaoID", row["OpcaoID"]);
                            lvwTabela.setColumnValue(index, "Entidade_Cod", row["Entidade_Cod"]);
                            lvwTabela.setColumnValue(index, "Entidade_Desc", row["Entidade_Desc"]);
                            lvwTabela.setColumnValue(index, "Entidade_Tipo", row["Entidade_Tipo"]);
                            lvwTabela.setColumnValue(index, "DescricaoGeral", row["DescricaoGeral"]);
                            if (m_SQLDatabase.ToLower().StartsWith("eurogest") || m_SQLDatabase.ToLower().StartsWith("verba")) {
                                lvwTabela.setColumnValue(index, "Doc_Tipo", row["Doc_Tipo"]);
                                lvwTabela.setColumnValue(index, "Doc_Numero", row["Doc_Numero"]);
                                lvwTabela.setColumnValue(index, "Doc_Data", docData);
                                lvwTabela.setColumnValue(index, "NumDocAT", row["NumDocAT"]);
                            }
                            lvwTabela.setColumnValue(index, "Emails", row["Emails"]);
                            lvwTabela.setColumnValue(index, "Utilizador", row["Utilizador"]);
                            lvwTabela.setColumnValue(index, "NumRegisto", row["NumRegisto"]);
                        }
                    }
                }
            } catch (Exception ex) {
                // The cursor is reset before rethrowing; the finally block also resets it and
                // closes the connection.
                Cursor.Current = Cursors.Default;
                throw ex;
            }
            finally {
                if (conn.State == ConnectionState.Open) {
                    conn.Close();
                }
                conn.Dispose();
                Cursor.Current = Cursors.Default;
            }
        }

        // ---------------------------------------------------------------------------
        private void txtFiltro_Enter(object sender, EventArgs e) {
            // Wired to the filter text boxes' Enter event, so ActiveControl is the box just
            // entered; selecting all lets a new value replace the old one.
            TextBox tb = (TextBox)this.ActiveControl;
            tb.SelectAll();
        }

        // ---------------------------------------------------------------------------
        private void cSignArquivo_KeyPress(object sender, KeyPressEventArgs e) {
            // KeyPreview is on, so the form sees these keys first: Enter moves focus forward,
            // Escape moves it back, and Handled keeps the key from reaching the control.
            if (e.KeyChar == (char)Keys.Enter) {
                this.SelectNextControl(this.ActiveControl, true, true, true, true);
                e.Handled = true;
            } else if (e.KeyChar == (char)Keys.Escape) {
                this.SelectNextControl(this.ActiveControl, false, true, true, true);
                e.Handled = true;
            }
        }

        // ---------------------------------------------------------------------------
        private void butPesquisar_Click(object sender, EventArgs e) {
            // Both lists are reloaded with the current filters, then focus goes to the list on the
            // visible tab.
            LoadRegistos(true, true);
            if (tabPag.SelectedIndex == 0) {
                lvwTabela.Focus();
            } else {
                lvwTabelaLixo.Focus();
            }
        }

        // ---------------------------------------------------------------------------
        private void butEliminar_Click(object sender, EventArgs e) {
            int flagTipo;
            string strPergunta = "";

            // Tab 0 is the archive and tab 1 the recycle bin; with nothing checked the handler
            // returns before asking anything.
            if (tabPag.SelectedIndex == 0) {
                if (lvwTabela.getCheckedCount() == 0)
                    return;
                // flagTipo 0 means a soft delete (set Eliminado=1); 1 means a permanent delete of
                // rows already in the recycle bin.
                flagTipo = 0;
                strPergunta = "Pretende enviar os documentos marcados para a reciclagem?";
            } else {
                if (lvwTabelaLixo.getCheckedCount() == 0)
                    return;
                flagTipo = 1;
                strPergunta = "Pretende eliminar da reciclagem os documentos marcados ?";
            }

            DialogResult ret = MessageBox.Show(strPergunta, "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (ret == DialogResult.Yes) {
                //
                SqlConnection conn = new SqlConnection();
                conn.ConnectionString = MainMod.ConnStrManual(m_SQLServer, m_SQLDatabase, m_SQLLogin, m_SQLPwd);

                try {
                    Cursor.Current = Cursors.WaitCursor;
                    conn.Open();

                    // 
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;
                    // One command and one parameter are reused for all rows; only the value and
                    // the text change each pass.
                    cmd.Parameters.Add("@numregisto", SqlDbType.Int);

                    //
                    eListView listaOrigem;
                    if (flagTipo == 0) {
                        listaOrigem = lvwTabela;
                    } else {
                        listaOrigem = lvwTabelaLixo;
                    }

                    // Numa lista pequena faz sentido ao contrario, e tem de ser assim para apagar da lista
                    for (int r = listaOrigem.Items.Count - 1; r >= 0; r--) {
                        if (listaOrigem.Items[r].Checked) {

                            // Eliminar doc
                            int numRegisto = MainMod.drint(listaOrigem.getColumnValue(r, "NumRegisto", false));
                            if (flagTipo == 0) {
                                cmd.CommandText = "Update ECU4_Sign_Documentos set Eliminado=1 Where NumRegisto=@numregisto";
                            } else {
                                // The Eliminado=1 condition limits the delete to rows that are
                                // already recycled.
                                cmd.CommandText = "delete from ECU4_Sign_Documentos Where NumRegisto=@numregisto and Eliminado=1";
                            }
                            cmd.Parameters["@numregisto"].Value = numRegisto;
                            // Each row is committed on its own; if a later row fails, the rows
                            // already handled keep their change and are already off the list.
                            cmd.ExecuteNonQuery();

                            //
                            listaOrigem.Items.RemoveAt(r);
                        }
                    }

                    // Reloads only the recycle list, so rows just recycled show up there; the
                    // archive list was already trimmed by RemoveAt.
                    LoadRegistos(false, true); // para recalcular os elementos
                }
                catch (Exception ex) {
                    MessageBox.Show(ex.Message, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally {
                    conn.Close();
                    conn.Dispose();
                }
            } else {
                // nao faz nada
            }
        }

        // ---------------------------------------------------------------------------
        private void tabPag_SelectedIndexChanged(object sender, EventArgs e) {
            // The one delete button serves both tabs, so its label follows the tab; Restaurar is
            // only offered on the recycle tab.
            if (tabPag.SelectedIndex == 0) {
                butEliminar.Text = "&Enviar para Reciclagem";
                butRestaurar.Visible = false;
            } else {
                butEliminar.Text = "&Eliminar da Reciclagem";
                butRestaurar.Visible = true;
            }
        }

        // ---------------------------------------------------------------------------
        private void butRestaurar_Click(object sender, EventArgs e) {
            // An empty list or no checked items ends here with no prompt.
            if (lvwTabelaLixo.Items.Count == 0)
                return;
            if (lvwTabelaLixo.getCheckedCount() == 0)
                return;

            string strPergunta = "Confirma o restauro dos documentos marcados?";

            DialogResult ret = MessageBox.Show(strPergunta, "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (ret == DialogResult.Yes) {
                //
                SqlConnection conn = new SqlConnection();
                conn.ConnectionString = MainMod.ConnStrManual(m_SQLServer, m_SQLDatabase, m_SQLLogin, m_SQLPwd);

                try {
                    Cursor.Current = Cursors.WaitCursor;
                    conn.Open();

                    // 
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@numregisto", SqlDbType.Int);

                    //
                    eListView listaOrigem = lvwTabelaLixo;

                    // Numa lista pequena faz sentido ao contrario, e tem de ser assim para apagar da lista
                    for (int r = listaOrigem.Items.Count - 1; r >= 0; r--) {
                        if (listaOrigem.Items[r].Checked) {

                            int numRegisto = MainMod.drint(listaOrigem.getColumnValue(r, "NumRegisto", false));
                            // Setting Eliminado back to 0 makes LoadRegistos place the row in the
                            // archive list again.
                            cmd.CommandText = "Update ECU4_Sign_Documentos set Eliminado=0 Where NumRegisto=@numregisto";
                            cmd.Parameters["@numregisto"].Value = numRegisto;
                            cmd.ExecuteNonQuery();

                            //
                            listaOrigem.Items.RemoveAt(r);
                        }
                    }

                    // Reloads only the archive list so the restored rows reappear there; the
                    // recycle list was already trimmed.
                    LoadRegistos(true, false); // para recalcular os elementos
                }
                catch (Exception ex) {
                    MessageBox.Show(ex.Message, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }

        // ---------------------------------------------------------------------------
        private void butExtrair_Click(object sender, EventArgs e) {
            // At least one checked item on the current tab is needed before a folder is asked for.
            if (tabPag.SelectedIndex == 0) {
                if (lvwTabela.getCheckedCount() == 0)
                    return;
            } else {
                if (lvwTabelaLixo.getCheckedCount() == 0)
                    return;
            }

            //
            Microsoft.Win32.RegistryKey key = null;
            try {
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ECU4_Sign_Settings");
                if (key != null) {
                    // If LastPath was never saved, GetValue gives "" and the dialog has no preset
                    // folder.
                    folderDlg.SelectedPath = (key.GetValue("LastPath", "").ToString());
                    key.Close();
                }
            }
            catch (Exception) {
                // Any registry read failure just leaves the dialog without a preset folder.
                folderDlg.SelectedPath = "";
            }
            if (folderDlg.ShowDialog() == DialogResult.OK) {
                //
                SqlConnection conn = new SqlConnection();
                conn.ConnectionString = MainMod.ConnStrManual(m_SQLServer, m_SQLDatabase, m_SQLLogin, m_SQLPwd);

                try {
                    Cursor.Current = Cursors.WaitCursor;

                    // Em primeiro guardar a diretoria para reutilizar a proxima vez
                    key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ECU4_Sign_Settings");
                    key.SetValue("LastPath", folderDlg.SelectedPath);
                    key.Close();

                    Cursor.Current = Cursors.WaitCursor;
                    conn.Open();

                    // 
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;
                    cmd.Parameters.Add("@numregisto", SqlDbType.Int);

                    //
                    eListView listaOrigem;
                    if (tabPag.SelectedIndex == 0) {
                        listaOrigem = lvwTabela;
                    } else {
                        listaOrigem = lvwTabelaLixo;
                    }

                    bool extraiu = false;
                    int cntGrava = 0;
                    // Checked items are read in reverse list order; nothing is removed here, since
                    // extraction leaves the rows as they are.
                    for (int r = listaOrigem.Items.Count - 1; r >= 0; r--) {
                        if (listaOrigem.Items[r].Checked) {
                            // Gravar
                            int numRegisto = MainMod.drint(listaOrigem.getColumnValue(r, "NumRegisto", false));
                            // Zip becomes 0 when NULL, which selects the plain copy below.
                            cmd.CommandText = "Select isnull(Zip,0) as Zip, Bin,Filename from ECU4_Sign_Documentos Where NumRegisto=@numregisto";
                            cmd.Parameters["@numregisto"].Value = numRegisto;
                            SqlDataReader dr = cmd.ExecuteReader();
                            if (dr.Read()) {
                                string nomeGuardado = dr["filename"].ToString();
                                // Only the file-name part of the stored name is kept, so the file
                                // lands straight in the chosen folder.
                                string filename = Path.GetFileName(nomeGuardado);
                                FileInfo fi;
                                int cnt = 1;
                                string destino;
                                // The loop picks a free name: if "a.pdf" exists it tries
                                // "a_1.pdf", then "a_2.pdf", each time rebuilt from the stored
                                // base name, so the suffixes never pile up.
                                while (true) {
                                    destino = Path.Combine(folderDlg.SelectedPath, filename);
                                    fi = new FileInfo(destino);
                                    if (fi.Exists == false) {
                                        break;
                                    }
                                    // Existe, e dar um aspeto unico ao nome
                                    string novoNome = Path.GetFileNameWithoutExtension(nomeGuardado);
                                    novoNome = novoNome + "_" + cnt;
                                    cnt++;
                                    novoNome = novoNome + Path.GetExtension(destino);
                                    filename = novoNome;
                                }
                                // A Zip flag of 1 sends the blob through the unzipping writer; any
                                // other value writes the bytes as they are.
                                if (MainMod.drint(dr["zip"]) == 1) {
                                    MainMod.BlobZippedToFile(dr["Bin"], destino);
                                } else {
                                    MainMod.BlobToFile(dr["Bin"], destino);
                                }
                                extraiu = true;
                                cntGrava++;
                            }
                            // The reader must be closed before the next ExecuteReader on the same
                            // connection.
                            dr.Close();
                            dr.Dispose();
                        }
                    }

                    //
                    if (extraiu) {
                        Cursor.Current = System.Windows.Forms.Cursors.Default;
                        MessageBox.Show(string.Format("Extração de {0} documento(s) terminada com sucesso!", cntGrava), "Extrair", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch (Exception ex) {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show(ex.Message, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally {
                    conn.Close();
                    conn.Dispose();
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        // ---------------------------------------------------------------------------
        protected override void Dispose(bool disposing) {
            // Standard Form dispose: the designer's components container is released only on an
            // explicit Dispose.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // ---------------------------------------------------------------------------
        private void InitializeComponent() {
            this.components = new Container();
            this.dateIni = new DateTimePicker();
            this.dateFim = new DateTimePicker();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.txtDescricao = new TextBox();
            this.panGES = new Panel();
            this.txtNumDocAT = new TextBox();
            this.txtAno = new TextBox();
            this.txtNumero = new TextBox();
            this.txtTipo = new TextBox();
            this.label8 = new Label();
            this.label7 = new Label();
            this.label6 = new Label();
            this.label5 = new Label();
            this.label9 = new Label();
            this.tabPag = new TabControl();
            this.tabPage1 = new TabPage();
            this.tabPage2 = new TabPage();
            this.folderDlg = new FolderBrowserDialog();
            this.butExtrair = new Button();
            this.butRestaurar = new Button();
            this.butEliminar = new Button();
            this.butPesquisar = new Button();
            this.butFechar = new Button();
            this.label10 = new Label();
            this.eselTipoEntidade = new eCombo();
            this.pesqUtilizador = new ePesqDinamic();
            this.pesqEntidade = new ePesqDinamic();
            this.cmbOpcaoID = new eCombo();
            this.lvwTabela = new eListView();
            this.lvwTabelaLixo = new eListView();
            this.panGES.SuspendLayout();
            this.tabPag.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // dateIni
            // 
            this.dateIni.CustomFormat = "dd-MM-yyyy";
            this.dateIni.Format = DateTimePickerFormat.Short;
            this.dateIni.Location = new Point(5, 28);
            this.dateIni.Name = "dateIni";
            this.dateIni.Size = new Size(104, 20);
            this.dateIni.TabIndex = 1;
            // 
            // dateFim
            // 
            this.dateFim.CustomFormat = "dd-MM-yyyy";
            this.dateFim.Format = DateTimePickerFormat.Short;
            this.dateFim.Location = new Point(120, 28);
            this.dateFim.Name = "dateFim";
            this.dateFim.Size = new Size(104, 20);
            this.dateFim.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(2, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(88, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Arquivado entre :";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(2, 57);
            this.label2.Name = "label2";
            this.label2.Size = new Size(107, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Tipo de Documento :";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(233, 13);
            this.label3.Name = "label3";
            this.label3.Size = new Size(55, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Entidade :";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(233, 57);
            this.label4.Name = "label4";
            this.label4.Size = new Size(87, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Descrição geral :";
            // 
            // txtDescricao
            // 
            this.txtDescricao.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtDescricao.Location = new Point(236, 74);
            this.txtDescricao.Name = "txtDescricao";
            this.txtDescricao.Size = new Size(303, 20);
            this.txtDescricao.TabIndex = 8;
            this.txtDescricao.Enter += new EventHandler(this.txtFiltro_Enter);
            // 
            // panGES
            // 
            this.panGES.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.panGES.Controls.Add(this.txtNumDocAT);
            this.panGES.Controls.Add(this.txtAno);
            this.panGES.Controls.Add(this.txtNumero);
            this.panGES.Controls.Add(this.txtTipo);
            this.panGES.Controls.Add(this.label8);
            this.panGES.Controls.Add(this.label7);
            this.panGES.Controls.Add(this.label6);
            this.panGES.Controls.Add(this.label5);
            this.panGES.Location = new Point(702, 0);
            this.panGES.Name = "panGES";
            this.panGES.Size = new Size(160, 100);
            this.panGES.TabIndex = 13;
            // 
            // txtNumDocAT
            // 
            this.txtNumDocAT.Location = new Point(3, 74);
            this.txtNumDocAT.Name = "txtNumDocAT";
            this.txtNumDocAT.Size = new Size(154, 20);
            this.txtNumDocAT.TabIndex = 3;
            this.txtNumDocAT.Enter += new EventHandler(this.txtFiltro_Enter);
            // 
            // txtAno
            // 
            this.txtAno.Location = new Point(109, 28);
            this.txtAno.MaxLength = 4;
            this.txtAno.Name = "txtAno";
            this.txtAno.Size = new Size(48, 20);
            this.txtAno.TabIndex = 2;
            this.txtAno.Enter += new EventHandler(this.txtFiltro_Enter);
            // 
            // txtNumero
            // 
            this.txtNumero.Location = new Point(47, 28);
            this.txtNumero.Name = "txtNumero";
            this.txtNumero.Size = new Size(56, 20);
            this.txtNumero.TabIndex = 1;
            this.txtNumero.Enter += new EventHandler(this.txtFiltro_Enter);
            // 
            // txtTipo
            // 
            this.txtTipo.Location = new Point(3, 28);
            this.txtTipo.Name = "txtTipo";
            this.txtTipo.Size = new Size(38, 20);
            this.txtTipo.TabIndex = 0;
            this.txtTipo.Enter += new EventHandler(this.txtFiltro_Enter);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(3, 57);
            this.label8.Name = "label8";
            this.label8.Size = new Size(122, 13);
            this.label8.TabIndex = 6;
            this.label8.Text = "Identificação Única-AT :";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(106, 11);
            this.label7.Name = "label7";
            this.label7.Size = new Size(29, 13);
            this.label7.TabIndex = 4;
            this.label7.Text = "Ano:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(44, 11);
            this.label6.Name = "label6";
            this.label6.Size = new Size(50, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Número :";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(0, 11);
            this.label5.Name = "label5";
            this.label5.Size = new Size(31, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Tipo:";
            // 
            // label9
            // 
            this.label9.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label9.AutoSize = true;
            this.label9.Location = new Point(544, 58);
            this.label9.Name = "label9";
            this.label9.Size = new Size(56, 13);
            this.label9.TabIndex = 11;
            this.label9.Text = "Utilizador :";
            // 
            // tabPag
            // 
            this.tabPag.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabPag.Controls.Add(this.tabPage1);
            this.tabPag.Controls.Add(this.tabPage2);
            this.tabPag.Location = new Point(5, 102);
            this.tabPag.Name = "tabPag";
            this.tabPag.SelectedIndex = 0;
            this.tabPag.Size = new Size(972, 376);
            this.tabPag.TabIndex = 15;
            this.tabPag.SelectedIndexChanged += new EventHandler(this.tabPag_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.lvwTabela);
            this.tabPage1.Location = new Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(964, 350);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Documentos arquivados";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.lvwTabelaLixo);
            this.tabPage2.Location = new Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new Size(964, 350);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Reciclagem";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // butExtrair
            // 
            this.butExtrair.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.butExtrair.Image = Resources.folder3_document;
            this.butExtrair.Location = new Point(5, 484);
            this.butExtrair.Name = "butExtrair";
            this.butExtrair.Size = new Size(125, 40);
            this.butExtrair.TabIndex = 16;
            this.butExtrair.Text = "E&xtrair Documento";
            this.butExtrair.TextImageRelation = TextImageRelation.TextBeforeImage;
            this.butExtrair.UseVisualStyleBackColor = true;
            this.butExtrair.Click += new EventHandler(this.butExtrair_Click);
            // 
            // butRestaurar
            // 
            this.butRestaurar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.butRestaurar.Image = Resources.recycle_ok1;
            this.butRestaurar.Location = new Point(267, 484);
            this.butRestaurar.Name = "butRestaurar";
            this.butRestaurar.Size = new Size(125, 40);
            this.butRestaurar.TabIndex = 18;
            this.butRestaurar.Text = "&Restaurar";
            this.butRestaurar.TextImageRelation = TextImageRelation.TextBeforeImage;
            this.butRestaurar.UseVisualStyleBackColor = true;
            this.butRestaurar.Visible = false;
            this.butRestaurar.Click += new EventHandler(this.butRestaurar_Click);
            // 
            // butEliminar
            // 
            this.butEliminar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.butEliminar.Image = Resources.garbage;
            this.butEliminar.Location = new Point(136, 484);
            this.butEliminar.Name = "butEliminar";
            this.butEliminar.Size = new Size(125, 40);
            this.butEliminar.TabIndex = 17;
            this.butEliminar.Text = "Enviar para Reciclagem";
            this.butEliminar.TextImageRelation = TextImageRelation.TextBeforeImage;
            this.butEliminar.UseVisualStyleBackColor = true;
            this.butEliminar.Click += new EventHandler(this.butEliminar_Click);
            // 
            // butPesquisar
            // 
            this.butPesquisar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.butPesquisar.Image = Resources.Pesquisar1;
            this.butPesquisar.Location = new Point(869, 28);
            this.butPesquisar.Name = "butPesquisar";
            this.butPesquisar.Size = new Size(108, 68);
            this.butPesquisar.TabIndex = 14;
            this.butPesquisar.Text = "&Pesquisar";
            this.butPesquisar.TextAlign = ContentAlignment.BottomCenter;
            this.butPesquisar.TextImageRelation = TextImageRelation.ImageAboveText;
            this.butPesquisar.UseVisualStyleBackColor = true;
            this.butPesquisar.Click += new EventHandler(this.butPesquisar_Click);
            // 
            // butFechar
            // 
            this.butFechar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.butFechar.Image = Resources.Fechar_32;
            this.butFechar.Location = new Point(869, 484);
            this.butFechar.Name = "butFechar";
            this.butFechar.Size = new Size(108, 40);
            this.butFechar.TabIndex = 19;
            this.butFechar.Text = "&Fechar";
            this.butFechar.TextImageRelation = TextImageRelation.TextBeforeImage;
            this.butFechar.UseVisualStyleBackColor = true;
            this.butFechar.Click += new EventHandler(this.butFechar_Click);
            // 
            // label10
            // 
            this.label10.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label10.AutoSize = true;
            this.label10.Location = new Point(544, 9);
            this.label10.Name = "label10";
            this.label10.Size = new Size(94, 13);
            this.label10.TabIndex = 9;
            this.label10.Text = "Tipo de Entidade :";
            // 
            // eselTipoEntidade
            // 
            this.eselTipoEntidade.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.eselTipoEntidade.Chave = "";
            this.eselTipoEntidade.DropDownStyle = ComboBoxStyle.DropDownList;
            this.eselTipoEntidade.FormattingEnabled = true;
            this.eselTipoEntidade.Lista = "";
            this.eselTipoEntidade.Location = new Point(547, 28);
            this.eselTipoEntidade.Name = "eselTipoEntidade";
            this.eselTipoEntidade.Size = new Size(153, 21);
            this.eselTipoEntidade.TabIndex = 10;
            // 
            // pesqUtilizador
            // 
            this.pesqUtilizador.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.pesqUtilizador.Location = new Point(546, 74);
            this.pesqUtilizador.Name = "pesqUtilizador";
            this.pesqUtilizador.Size = new Size(154, 20);
            this.pesqUtilizador.TabIndex = 12;
            // 
            // pesqEntidade
            // 
            this.pesqEntidade.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pesqEntidade.Location = new Point(236, 28);
            this.pesqEntidade.Name = "pesqEntidade";
            this.pesqEntidade.Size = new Size(303, 20);
            this.pesqEntidade.TabIndex = 6;
            // 
            // cmbOpcaoID
            // 
            this.cmbOpcaoID.Chave = "";
            this.cmbOpcaoID.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbOpcaoID.FormattingEnabled = true;
            this.cmbOpcaoID.Lista = "";
            this.cmbOpcaoID.Location = new Point(5, 73);
            this.cmbOpcaoID.Name = "cmbOpcaoID";
            this.cmbOpcaoID.Size = new Size(219, 21);
            this.cmbOpcaoID.TabIndex = 4;
            // 
            // lvwTabela
            // 
            this.lvwTabela.AllowSorting = true;
            this.lvwTabela.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvwTabela.BackColor = SystemColors.Window;
            this.lvwTabela.BorderStyle = BorderStyle.None;
            this.lvwTabela.CheckBoxes = true;
            this.lvwTabela.ColToFit = "";
            this.lvwTabela.EnableInverte = false;
            this.lvwTabela.FullRowSelect = true;
            this.lvwTabela.HideSelection = false;
            this.lvwTabela.Location = new Point(0, 0);
            this.lvwTabela.Name = "lvwTabela";
            this.lvwTabela.Size = new Size(964, 350);
            this.lvwTabela.TabIndex = 13;
            this.lvwTabela.UseCompatibleStateImageBehavior = false;
            this.lvwTabela.View = View.Details;
            // 
            // lvwTabelaLixo
            // 
            this.lvwTabelaLixo.AllowSorting = true;
            this.lvwTabelaLixo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvwTabelaLixo.BackColor = SystemColors.Window;
            this.lvwTabelaLixo.BorderStyle = BorderStyle.None;
            this.lvwTabelaLixo.CheckBoxes = true;
            this.lvwTabelaLixo.ColToFit = "";
            this.lvwTabelaLixo.EnableInverte = false;
            this.lvwTabelaLixo.FullRowSelect = true;
            this.lvwTabelaLixo.HideSelection = false;
            this.lvwTabelaLixo.Location = new Point(0, 0);
            this.lvwTabelaLixo.Name = "lvwTabelaLixo";
            this.lvwTabelaLixo.Size = new Size(964, 350);
            this.lvwTabelaLixo.TabIndex = 14;
            this.lvwTabelaLixo.UseCompatibleStateImageBehavior = false;
            this.lvwTabelaLixo.View = View.Details;
            // 
            // cSignArquivo
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(985, 531);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.eselTipoEntidade);
            this.Controls.Add(this.dateIni);
            this.Controls.Add(this.pesqUtilizador);
            this.Controls.Add(this.pesqEntidade);
            this.Controls.Add(this.txtDescricao);
            this.Controls.Add(this.cmbOpcaoID);
            this.Controls.Add(this.butExtrair);
            this.Controls.Add(this.butRestaurar);
            this.Controls.Add(this.tabPag);
            this.Controls.Add(this.butEliminar);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.butPesquisar);
            this.Controls.Add(this.panGES);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dateFim);
            this.Controls.Add(this.butFechar);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(870, 270);
            this.Name = "cSignArquivo";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Arquivo de documentos assinados digitalmente";
            this.Load += new EventHandler(this.cSignArquivo_Load);
            this.KeyPress += new KeyPressEventHandler(this.cSignArquivo_KeyPress);
            this.KeyUp += new KeyEventHandler(this.cSignArquivo_KeyUp);
            this.panGES.ResumeLayout(false);
            this.panGES.PerformLayout();
            this.tabPag.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
