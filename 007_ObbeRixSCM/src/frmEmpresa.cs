/*
 * Lets the user pick a company database on a SQL Server instance and edit that company's settings
 * row in its ObbeRix table. ShowForm is the entry point. It stores the server credentials and the
 * caller's list view, fills the company-code combo from the master database's list of databases
 * whose names start with "Verba", and opens the modal dialog. Picking a code calls
 * eselCodigo_onSelClick, which reopens that company's database to fill the movement-type combos,
 * the read-only company fields and the saved settings. The lookup handlers use the same stored
 * credentials and the current code. butOk validates the input, writes the row, and only then
 * updates the caller's list.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.ServiceProcess;

using ObbeRixCom;

namespace ObbeRixSCM
{
    public partial class frmEmpresa : Form
    {
        /// <summary>
        /// Mode and connection details saved by ShowForm. butOk, eselCodigo_onSelClick and every
        /// lookup handler build their connections from these, so they are empty until ShowForm has
        /// run.
        /// </summary>
        private string mModo = "", mServer = "", mLogin = "", mPassword = "";
        /// <summary>
        /// The caller's list of configured companies. It is read to reject duplicate codes and API
        /// keys, and written only after a successful save.
        /// </summary>
        private eListView mLvwEmpresas;

        /// <summary>
        /// The result reports only whether the database list loaded. It is false when the master
        /// query throws, and then the dialog is never shown. It stays true whether the user later
        /// presses Ok or Cancel.
        /// </summary>
        public bool ShowForm(string Modo, string Codigo, eListView lvwEmpresas, string Server, string Login, string Password)
        {
            bool Ok = true;

            mServer = Server; mLogin = Login; mPassword = Password;
            StringBuilder Lst = new StringBuilder();
            // The list string is made of key:text; pairs. It starts with ":;", a pair whose key
            // and text are both empty.
            Lst.Append(":;");

            mLvwEmpresas = lvwEmpresas; mModo = Modo;

            //Ligar à BD e carregar as empresas existentes
            try
            {
                // Connects to the master database of the given server, not to a company database,
                // because it lists databases.
                SqlConnection Conn = new SqlConnection(MainMod.ConnStrManual(Server, "master", Login, Password));
                Conn.Open();

                SqlCommand cmd = new SqlCommand();
                cmd.Connection = Conn;

                cmd.CommandText = "Select name from sysdatabases Where name like 'Verba%' Order By name";
                SqlDataReader dr = cmd.ExecuteReader();
                // Each entry takes the last four characters of the database name as both key and
                // text. For example, "VerbaXY12" gives "XY12:XY12;". Later connections rebuild the
                // name as "Verba" + code, so the round trip matches only when the name has exactly
                // four characters after "Verba". The 'Verba%' pattern ensures every name has at
                // least five characters, so the Substring start is never negative.
                while (dr.Read())
                    Lst.AppendFormat("{0}:{0};", dr["Name"].ToString().Substring(dr["Name"].ToString().Length - 4, 4));
                // The reader and connection are closed here only on success. If a call above
                // throws, the catch block shows the message and leaves them as they are.
                dr.Close(); dr.Dispose();
                Conn.Close(); Conn.Dispose();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Falha na ligação ao SQL Server", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Ok = false;
            }

            if (Ok)
            {
                // The list is assigned before the edit-mode key below, so the code being edited is
                // already among the entries when Chave is set.
                eselCodigo.Lista = Lst.ToString();
                // Only "A" locks the code. butOk treats any mode other than "N" as editing the
                // selected list row.
                if (Modo.Equals("A"))
                {
                    eselCodigo.Chave = Codigo;
                    eselCodigo.Enabled = false;
                }

                // Blocks until the form closes. The buttons set DialogResult, but that value is
                // not passed back through the return value.
                ShowDialog();
            }

            return Ok;
        }

        public frmEmpresa()
        {
            InitializeComponent();
        }

        private void butCancelar_Click(object sender, EventArgs e)
        {
            // Cancel writes nothing and leaves the caller's list unchanged.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void butOk_Click(object sender, EventArgs e)
        {
            // Validar se Empresa e API Key indicada

            if (eselCodigo.Chave.Trim().Equals(""))
            {
                MessageBox.Show("Não indicou o código da Empresa!", "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                eselCodigo.Focus();
                return;
            }

            if (txtAPIKey.Text.Trim().Length==0) {
                MessageBox.Show("Não indicou a API Key!","Atenção!",MessageBoxButtons.OK,MessageBoxIcon.Warning);
                txtAPIKey.Focus();
                return;
            } 

            // Scans every list row for the same API key. The comparison uses Equals on the raw
            // text, so it is exact and case-sensitive, and surrounding spaces count.
            for(int i=0; i<mLvwEmpresas.Items.Count; i++) {
                bool validar = true;

                // When editing, the row being edited is skipped, so keeping its own key is not
                // reported as a duplicate. This reads SelectedItems[0], so a row must be selected
                // in any mode other than "N".
                if (!mModo.Equals("N") && i == mLvwEmpresas.SelectedItems[0].Index)
                {
                    validar = false;
                }
                if (validar && mLvwEmpresas.getColumnValue(i, "APIKey", true).Equals(txtAPIKey.Text))                
                {
                    MessageBox.Show("A API Key já foi indicada!", "Registo já existente!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtAPIKey.Focus();
                    return;
                }
            }
           
            int Linha = 0;

            if (mModo.Equals("N"))
            {
                // New rows are added with AddNewItem using the code, and that code is what
                // ContainsKey checks here. This stops a second row for the same company.
                if (mLvwEmpresas.Items.ContainsKey(eselCodigo.Chave))
                {
                    MessageBox.Show("O código da empresa indicada já foi configurado!", "Registo já existente!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    eselCodigo.Focus();
                    return;
                }
            }

            // The target database is "Verba" followed by the selected code, the same name
            // eselCodigo_onSelClick reads from.
            SqlConnection Conn = new SqlConnection(MainMod.ConnStrManual(mServer, $"Verba{eselCodigo.Chave}", mLogin, mPassword));

            try
            {
                Conn.Open();

                SqlCommand cmd = new SqlCommand();
                cmd.Connection = Conn;

                // The ObbeRix table is handled as a single settings row per company database. An
                // empty table gets an Insert; otherwise the Update below, which has no Where
                // clause, rewrites every row in the table.
                cmd.CommandText = "Select Count(NumRegisto) as Contagem from ObbeRix";
                // The count decides below between Insert and Update. The command then gets its
                // parameters and new text and is run again on the same connection.
                int qt = MainMod.drint(cmd.ExecuteScalar());

                // The 40-character size matches the text box's MaxLength. A key made by butNewKey
                // is 36 characters, so it fits.
                cmd.Parameters.Add("@APIKey", SqlDbType.VarChar, 40).Value = txtAPIKey.Text;
                // These sizes cap the stored text: 2 characters for the user code, 10 for the
                // client template and 15 for the product template. SqlParameter cuts longer
                // variable-length input to the declared size.
                cmd.Parameters.Add("@UtilConfig", SqlDbType.VarChar, 2).Value = txtUtilConfig.Text;
                cmd.Parameters.Add("@ClienteTemplate", SqlDbType.VarChar, 10).Value = txtClienteTemplate.Text;
                cmd.Parameters.Add("@ProdutoTemplate", SqlDbType.VarChar, 15).Value = txtProdutoTemplate.Text;
                // Check boxes go into SmallInt columns through BoolToInt. eselCodigo_onSelClick
                // reverses this with drint and IntToBool when it loads the row.
                cmd.Parameters.Add("@ActivaClientes", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkActivaClientes.Checked);
                cmd.Parameters.Add("@ActivaProdutos", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkActivaProdutos.Checked);
                // Each movement-type column stores the Chave of its combo, which is a TabTipoMov
                // code from LoadTipoMov. A combo left on the blank entry stores its empty key.
                cmd.Parameters.Add("@Invoice", SqlDbType.VarChar, 3).Value = eselInvoice.Chave;
                cmd.Parameters.Add("@InvoiceReceipt", SqlDbType.VarChar, 3).Value = eselInvoiceReceipt.Chave;
                cmd.Parameters.Add("@SimplifiedInvoice", SqlDbType.VarChar, 3).Value = eselSimplifiedInvoice.Chave;
                cmd.Parameters.Add("@CreditNote", SqlDbType.VarChar, 3).Value = eselCreditNote.Chave;
                cmd.Parameters.Add("@DebitNote", SqlDbType.VarChar, 3).Value = eselDebitNote.Chave;
                cmd.Parameters.Add("@Transport", SqlDbType.VarChar, 3).Value = eselTransport.Chave;
                cmd.Parameters.Add("@Shipping", SqlDbType.VarChar, 3).Value = eselShipping.Chave;
                cmd.Parameters.Add("@Devolution", SqlDbType.VarChar, 3).Value = eselDevolution.Chave;
                cmd.Parameters.Add("@Quote", SqlDbType.VarChar, 3).Value = eselQuote.Chave;
                cmd.Parameters.Add("@Proforma", SqlDbType.VarChar, 3).Value = eselProforma.Chave;
                cmd.Parameters.Add("@Payment", SqlDbType.VarChar, 3).Value = eselPayment.Chave;
                // The "Act" flags are separate from the chosen codes. A type can keep its code
                // while being switched off.
                cmd.Parameters.Add("@InvoiceAct", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkInvoice.Checked);
                cmd.Parameters.Add("@InvoiceReceiptAct", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkInvoiceReceipt.Checked);
                cmd.Parameters.Add("@SimplifiedInvoiceAct", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkSimplifiedInvoice.Checked);
                cmd.Parameters.Add("@CreditNoteAct", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkCreditNote.Checked);
                cmd.Parameters.Add("@DebitNoteAct", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkDebitNote.Checked);
                cmd.Parameters.Add("@TransportAct", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkTransport.Checked);
                cmd.Parameters.Add("@ShippingAct", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkShipping.Checked);
                cmd.Parameters.Add("@DevolutionAct", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkDevolution.Checked);
                cmd.Parameters.Add("@QuoteAct", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkQuote.Checked);
                cmd.Parameters.Add("@ProformaAct", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkProforma.Checked);
                cmd.Parameters.Add("@PaymentAct", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkPayment.Checked);
                cmd.Parameters.Add("@ValidaCliContrib", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkValidaCliContrib.Checked);
                cmd.Parameters.Add("@ConsultaCli", SqlDbType.SmallInt).Value = MainMod.BoolToInt(chkConsultaCli.Checked);
                
                StringBuilder Sql = new StringBuilder();

                // Both statements use the same parameter set, so every column name added to one
                // must be added to the other and to the Parameters list above.
                if (qt == 0)
                {
                    Sql.AppendLine("Insert Into ObbeRix (");
                    Sql.AppendLine("APIKey, UtilConfig, ClienteTemplate, ProdutoTemplate, ActivaClientes, ActivaProdutos, ");
                    Sql.AppendLine("Invoice, InvoiceReceipt, SimplifiedInvoice, CreditNote, DebitNote, Transport, Shipping, Devolution, Quote, Proforma, Payment,");
                    Sql.AppendLine("InvoiceAct, InvoiceReceiptAct, SimplifiedInvoiceAct, CreditNoteAct, DebitNoteAct, TransportAct, ShippingAct, DevolutionAct, QuoteAct, ProformaAct, PaymentAct, ValidaCliContrib, ConsultaCli");
                    Sql.AppendLine(") values (");
                    Sql.AppendLine("@APIKey, @UtilConfig, @ClienteTemplate, @ProdutoTemplate, @ActivaClientes, @ActivaProdutos, ");
                    Sql.AppendLine("@Invoice, @InvoiceReceipt, @SimplifiedInvoice, @CreditNote, @DebitNote, @Transport, @Shipping, @Devolution, @Quote, @Proforma, @Payment,");
                    Sql.AppendLine("@InvoiceAct, @InvoiceReceiptAct, @SimplifiedInvoiceAct, @CreditNoteAct, @DebitNoteAct, @TransportAct, @ShippingAct, @DevolutionAct, @QuoteAct, @ProformaAct, @PaymentAct, @ValidaCliContrib, @ConsultaCli");
                    Sql.AppendLine(")");
                }
                else
                {
                    Sql.AppendLine("Update ObbeRix Set ");
                    Sql.AppendLine("APIKey = @APIKey ");
                    Sql.AppendLine(", UtilConfig = @UtilConfig ");
                    Sql.AppendLine(", ClienteTemplate = @ClienteTemplate ");
                    Sql.AppendLine(", ProdutoTemplate = @ProdutoTemplate");
                    Sql.AppendLine(", ActivaClientes = @ActivaClientes");
                    Sql.AppendLine(", ActivaProdutos = @ActivaProdutos");
                    Sql.AppendLine(", Invoice = @Invoice ");
                    Sql.AppendLine(", InvoiceReceipt = @InvoiceReceipt ");
                    Sql.AppendLine(", SimplifiedInvoice = @SimplifiedInvoice ");
                    Sql.AppendLine(", CreditNote = @CreditNote ");
                    Sql.AppendLine(", DebitNote = @DebitNote");
                    Sql.AppendLine(", Transport = @Transport");
                    Sql.AppendLine(", Shipping = @Shipping");
                    Sql.AppendLine(", Devolution = @Devolution");
                    Sql.AppendLine(", Quote = @Quote");
                    Sql.AppendLine(", Proforma = @Proforma");
                    Sql.AppendLine(", Payment = @Payment");
                    Sql.AppendLine(", InvoiceAct = @InvoiceAct ");
                    Sql.AppendLine(", InvoiceReceiptAct = @InvoiceReceiptAct ");
                    Sql.AppendLine(", SimplifiedInvoiceAct = @SimplifiedInvoiceAct ");
                    Sql.AppendLine(", CreditNoteAct = @CreditNoteAct ");
                    Sql.AppendLine(", DebitNoteAct = @DebitNoteAct");
                    Sql.AppendLine(", TransportAct = @TransportAct");
                    Sql.AppendLine(", ShippingAct = @ShippingAct");
                    Sql.AppendLine(", DevolutionAct = @DevolutionAct");
                    Sql.AppendLine(", QuoteAct = @QuoteAct");
                    Sql.AppendLine(", ProformaAct = @ProformaAct");
                    Sql.AppendLine(", PaymentAct = @PaymentAct");
                    Sql.AppendLine(", ValidaCliContrib = @ValidaCliContrib ");
                    Sql.AppendLine(", ConsultaCli = @ConsultaCli ");

                }

                // The command replaces the count query's text but keeps the parameters added after
                // it. A parameter the SQL does not use is simply ignored.
                cmd.CommandText = Sql.ToString();

                cmd.ExecuteNonQuery();
                Conn.Close(); Conn.Dispose();
            }
            catch (Exception ex)
            {
                // On failure the connection is closed and the method returns before DialogResult
                // is set, so the form stays open.
                Conn.Close(); Conn.Dispose();
                MessageBox.Show(ex.Message, "Ocorreu uma excepção", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The list row and OK are set only after the write succeeds. If it fails, the dialog
            // stays open with the user's values and the list is unchanged.
            if (mModo.Equals("N"))
            {
                // A new row's item key and its "Codigo" column both hold the code. That matches
                // the ContainsKey check earlier in this method.
                Linha = mLvwEmpresas.AddNewItem(eselCodigo.Chave);
                mLvwEmpresas.setColumnValue(Linha, "Codigo", eselCodigo.Chave);                    
            }
            else
                Linha = mLvwEmpresas.SelectedItems[0].Index;

            // Only the description and API key are copied to the list. The other settings live
            // only in the database row.
            mLvwEmpresas.setColumnValue(Linha, "Descricao", txtDescricao.Text);
            mLvwEmpresas.setColumnValue(Linha, "APIKey", txtAPIKey.Text);            

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Builds a combo list of movement types for one module and one or two classification
        /// codes. The connection must already be open; the caller owns it and closes it.
        /// </summary>
        private string LoadTipoMov(SqlConnection conn, string Modulo, string TipoMovClassifica, string TipoMovClassifica2, int Recibo)
        {
            StringBuilder Lst = new StringBuilder();
            StringBuilder Sql = new StringBuilder();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            // Only the first classification code is always added. The second is added only in the
            // two-code branch.
            cmd.Parameters.Add("@Modulo", SqlDbType.VarChar, 3).Value = Modulo;
            cmd.Parameters.Add("@TipoMovClassifica", SqlDbType.VarChar, 3).Value = TipoMovClassifica;
            cmd.Parameters.Add("@Recibo", SqlDbType.SmallInt).Value = Recibo;

            Sql.AppendLine("Select TabTipoMov.Codigo, TabTipoMov.Descricao ");
            Sql.AppendLine("from TabTipoMov ");
            Sql.AppendLine("Inner Join TabSituacao on TabSituacao.Codigo = TabTipoMov.Situacao ");
            // Every row must belong to the given module and match the given Recibo value. Its
            // TabSituacao row must have Movimenta=1, and AutoFacturacao must be 0.
            Sql.AppendLine("Where TabTipoMov.Modulo=@Modulo ");
            Sql.AppendLine("and TabTipoMov.Recibo=@Recibo ");
            Sql.AppendLine("and TabSituacao.Movimenta=1 ");
            Sql.AppendLine("and TabTipoMov.AutoFacturacao=0 ");

            // The two-code form is used only when both codes are non-empty. For example, ("GD",
            // "@@@") matches either code. With an empty second code, such as ("FT", ""), only the
            // single equality is added.
            if (TipoMovClassifica.Length > 0 && TipoMovClassifica2.Length > 0)
            {
                cmd.Parameters.Add("@TipoMovClassifica2", SqlDbType.VarChar, 3).Value = TipoMovClassifica2;
                Sql.AppendLine(" and (TabTipoMov.TipoMovClassifica=@TipoMovClassifica or TabTipoMov.TipoMovClassifica=@TipoMovClassifica2) ");
            } else
                Sql.AppendLine("and TabTipoMov.TipoMovClassifica=@TipoMovClassifica");

            // Each appended line ends in a newline, so clauses built in either branch stay
            // separated from "Order by".
            Sql.AppendLine("Order by TabTipoMov.Codigo");
            cmd.CommandText = Sql.ToString();

            // The list starts with the same empty ":;" pair as the company list. Each row then
            // adds code:code-description. For example, Codigo "FT1" with Descricao "Fatura" gives
            // "FT1:FT1-Fatura;".
            Lst.Append(":;");
            SqlDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
                Lst.AppendFormat("{0}:{0}-{1};", dr["Codigo"].ToString(), dr["Descricao"].ToString());
            // The reader is closed before returning. The caller runs several queries in a row on
            // this connection, and a SqlConnection allows only one open reader at a time by
            // default.
            dr.Close(); dr.Dispose();

            return Lst.ToString();
        }

        /// <summary>
        /// Runs when a company code is chosen. It reloads everything on the form for that company's
        /// database.
        /// </summary>
        private void eselCodigo_onSelClick(object Sender, string Chave)
        {
            // An empty key clears only the three read-only company fields. The combos, check boxes
            // and text fields keep whatever they last held.
            if (Chave.Trim().Length > 0)
            {
                SqlConnection Conn = new SqlConnection(MainMod.ConnStrManual(mServer, $"Verba{Chave}", mLogin, mPassword));

                try
                {
                    Conn.Open();
                    // All combo lists are filled before the saved row is read, so the stored codes
                    // below are set on combos that already hold that company's types.
                    eselInvoice.Lista = LoadTipoMov(Conn, "FC", "FT", "", 0);
                    eselInvoiceReceipt.Lista = LoadTipoMov(Conn, "FC", "FR", "", 0);
                    eselSimplifiedInvoice.Lista = LoadTipoMov(Conn, "FC", "FS", "", 0);
                    eselCreditNote.Lista = LoadTipoMov(Conn, "FC", "NC", "", 0);
                    eselDebitNote.Lista = LoadTipoMov(Conn, "FC", "ND", "", 0);
                    eselTransport.Lista = LoadTipoMov(Conn, "FC", "GT", "", 0);
                    eselShipping.Lista = LoadTipoMov(Conn, "FC", "GR", "", 0);
                    // The payment list uses module "CL" with Recibo 1, while every other list uses
                    // module "FC" with Recibo 0.
                    eselDevolution.Lista = LoadTipoMov(Conn, "FC", "GD", "@@@", 0);
                    eselQuote.Lista = LoadTipoMov(Conn, "FC", "@@@", "DC", 0);
                    eselProforma.Lista = LoadTipoMov(Conn, "FC", "@@@", "DC", 0);
                    eselPayment.Lista = LoadTipoMov(Conn, "CL", "RG", "@@@", 1);

                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = Conn;
                    // Only the first ParamGeral row is used. If there are no rows, the three
                    // fields keep their previous text.
                    cmd.CommandText = "Select ContribuinteEmpresa, NomeEmpresa, Ano from ParamGeral ";
                    SqlDataReader dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        txtDescricao.Text = dr["NomeEmpresa"].ToString();
                        txtContribuinte.Text = dr["ContribuinteEmpresa"].ToString();
                        txtAno.Text = dr["Ano"].ToString();
                    }
                    dr.Close(); dr.Dispose();

                    // Only the first ObbeRix row is read. This is the same single-row table butOk
                    // inserts into or updates.
                    cmd.CommandText = "Select * from ObbeRix";
                    dr = cmd.ExecuteReader();

                    if (dr.Read())
                    {
                        txtAPIKey.Text = dr["APIKey"].ToString();
                        // The API key is set before this block. If any later column is missing or
                        // cannot be converted, the remaining assignments are skipped, and the
                        // fields already set keep their new values.
                        try 
                        {
                            txtUtilConfig.Text = dr["UtilConfig"].ToString();
                            txtClienteTemplate.Text = dr["ClienteTemplate"].ToString();
                            txtProdutoTemplate.Text = dr["ProdutoTemplate"].ToString();
                            eselInvoice.Chave = dr["Invoice"].ToString();
                            eselInvoiceReceipt.Chave = dr["InvoiceReceipt"].ToString();
                            eselSimplifiedInvoice.Chave = dr["SimplifiedInvoice"].ToString();
                            eselCreditNote.Chave = dr["CreditNote"].ToString();
                            eselDebitNote.Chave = dr["DebitNote"].ToString();
                            eselTransport.Chave = dr["Transport"].ToString();
                            eselShipping.Chave = dr["Shipping"].ToString();
                            eselDevolution.Chave = dr["Devolution"].ToString();
                            eselQuote.Chave = dr["Quote"].ToString();
                            eselProforma.Chave = dr["Proforma"].ToString();
                            eselPayment.Chave = dr["Payment"].ToString();
                            chkActivaClientes.Checked = MainMod.IntToBool(MainMod.drint(dr["ActivaClientes"]));
                            chkActivaProdutos.Checked = MainMod.IntToBool(MainMod.drint(dr["ActivaProdutos"]));
                            chkInvoice.Checked = MainMod.IntToBool(MainMod.drint(dr["InvoiceAct"]));
                            chkInvoiceReceipt.Checked = MainMod.IntToBool(MainMod.drint(dr["InvoiceReceiptAct"]));
                            chkSimplifiedInvoice.Checked = MainMod.IntToBool(MainMod.drint(dr["SimplifiedInvoiceAct"]));
                            chkCreditNote.Checked = MainMod.IntToBool(MainMod.drint(dr["CreditNoteAct"]));
                            chkDebitNote.Checked = MainMod.IntToBool(MainMod.drint(dr["DebitNoteAct"]));
                            chkTransport.Checked = MainMod.IntToBool(MainMod.drint(dr["TransportAct"]));
                            chkShipping.Checked = MainMod.IntToBool(MainMod.drint(dr["ShippingAct"]));
                            chkDevolution.Checked = MainMod.IntToBool(MainMod.drint(dr["DevolutionAct"]));
                            chkQuote.Checked = MainMod.IntToBool(MainMod.drint(dr["QuoteAct"]));
                            chkProforma.Checked = MainMod.IntToBool(MainMod.drint(dr["ProformaAct"]));
                            chkPayment.Checked = MainMod.IntToBool(MainMod.drint(dr["PaymentAct"]));
                            chkValidaCliContrib.Checked = MainMod.IntToBool(MainMod.drint(dr["ValidaCliContrib"]));
                            chkConsultaCli.Checked = MainMod.IntToBool(MainMod.drint(dr["ConsultaCli"]));
                            chkValidaCliContrib.Checked = MainMod.IntToBool(MainMod.drint(dr["ValidaCliContrib"]));
                        }
                        catch (Exception)
                        {
                        }
                    }

                    dr.Close(); dr.Dispose();

                    Conn.Close(); Conn.Dispose();

                    // The Leave handlers are called directly with null arguments, which they never
                    // use. This refreshes the three description labels for the loaded codes. They
                    // open their own lookups, so the connection is already closed.
                    txtUtilConfig_Leave(null,null);
                    txtClienteTemplate_Leave(null, null);
                    txtProdutoTemplate_Leave(null, null);
                }
                catch (Exception ex)
                {
                    // Closes the connection on any failure, including one raised before the lists
                    // were filled. The form keeps its earlier contents.
                    Conn.Close(); Conn.Dispose();
                    MessageBox.Show(ex.Message, "Falha na ligação à Base de Dados!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
            else
            {
                txtDescricao.Text = "";
                txtContribuinte.Text = "";
                txtAno.Text = "";
            }
        }

        private void butNewKey_Click(object sender, EventArgs e)
        {
            // Guid.ToString() gives the 36-character hyphenated form. That fits the 40-character
            // MaxLength and the VarChar(40) column.
            txtAPIKey.Text = Guid.NewGuid().ToString();
            txtAPIKey.Focus();
        }

        private void txt_Enter(object sender, EventArgs e)
        {
            // Shared Enter handler for several text boxes. The cast requires the sender to be a
            // TextBox.
            TextBox tx = (TextBox)sender;
            tx.SelectAll();
        }

        private void tx_Enter(object sender, EventArgs e)
        {
            // Does the same as txt_Enter and is wired to the two template text boxes.
            TextBox tx = (TextBox)sender;
            tx.SelectAll();
        }

        private void txtClienteTemplate_Leave(object sender, EventArgs e)
        {
            // Each call builds a new frmPesq and targets the company database for the current
            // code. With no code chosen, the name is "Verba" alone. The Leave handlers pass false
            // as the last argument, while the matching buttons pass true.
            frmPesq T = new frmPesq();
            T.Pesq(mServer, mLogin, mPassword, $"Verba{eselCodigo.Chave}", "Clientes", "NumRegisto", "Codigo:Código;Descricao:Descrição;", txtClienteTemplate, lblClienteTemplate, false);
        }

        private void butClienteTemplate_Click(object sender, EventArgs e)
        {
            frmPesq T = new frmPesq();
            // The same Clientes lookup as on Leave, except that the last argument is true.
            T.Pesq(mServer, mLogin, mPassword, $"Verba{eselCodigo.Chave}", "Clientes", "NumRegisto", "Codigo:Código;Descricao:Descrição;", txtClienteTemplate, lblClienteTemplate, true);
        }

        private void txtProdutoTemplate_Leave(object sender, EventArgs e)
        {
            frmPesq T = new frmPesq();
            // Uses the Produtos table with the same key and column list as the client lookup.
            T.Pesq(mServer, mLogin, mPassword, $"Verba{eselCodigo.Chave}", "Produtos", "NumRegisto", "Codigo:Código;Descricao:Descrição;", txtProdutoTemplate, lblProdutoTemplate, false);
        }

        private void butProdutoTemplate_Click(object sender, EventArgs e)
        {
            frmPesq T = new frmPesq();
            T.Pesq(mServer, mLogin, mPassword, $"Verba{eselCodigo.Chave}", "Produtos", "NumRegisto", "Codigo:Código;Descricao:Descrição;", txtProdutoTemplate, lblProdutoTemplate, true);
        }

        private void butUtilConfig_Click(object sender, EventArgs e)
        {
            frmPesq T = new frmPesq();
            // Uses the Utilizador table and shows the Login column instead of Descricao.
            T.Pesq(mServer, mLogin, mPassword, $"Verba{eselCodigo.Chave}", "Utilizador", "NumRegisto", "Codigo:Código;Login:Login;", txtUtilConfig, lblUtilConfig, true);
        }

        private void txtUtilConfig_Leave(object sender, EventArgs e)
        {
            frmPesq T = new frmPesq();
            T.Pesq(mServer, mLogin, mPassword, $"Verba{eselCodigo.Chave}", "Utilizador", "NumRegisto", "Codigo:Código;Login:Login;", txtUtilConfig, lblUtilConfig, false);
        }

        private void frmEmpresa_Load(object sender, EventArgs e)
        {

        }
    }
}
