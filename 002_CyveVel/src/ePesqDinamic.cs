/*
 * A search box control that loads the distinct values of up to three columns of a SQL Server table
 * into a DataTable on a background worker, started by Init. As the user types, once the text
 * reaches a minimum length, it filters those cached rows in memory with a LIKE expression on the
 * first two columns and shows the matches in a list that drops down under the text box. Picking a
 * row stores its column values for the Selected_Col properties and writes the first two into the
 * text box. Init must run before the control takes focus, because the Enter handler uses the
 * parent form it stores.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using ObbeRixCom;

using System.Windows;


namespace CyveVel
{
    public partial class ePesqDinamic : UserControl
    {
        #region propriedades publicas

        #endregion

        #region propriedades privadas

        private string m_col1name = ""; 
        private string m_col2name = ""; 
        private string m_col3name = "";
        /// <summary>
        /// An empty second or third column name means that column is left out of the query, the
        /// filter and the list.
        /// </summary>
        private string m_tabela = ""; 
        private string m_SQLServer = "";
        private string m_SQLDatabase = "";
        private string m_SQLLogin = "";
        private string m_SQLPwd = "";
        private Form m_parentForm;
        private BackgroundWorker bgwGetData;
        private System.Data.DataTable m_dt_tabela;
        private string m_selected_col1 = "";
        private string m_selected_col2 = "";
        private string m_selected_col3 = "";
        private int m_coluna_preenche = 1;

        /// <summary>
        /// Minimum number of typed characters before the cached rows are filtered and the list is
        /// shown.
        /// </summary>
        private int m_max_chr_show = 3;

        #endregion
        public ePesqDinamic()
        {
            InitializeComponent();

            bgwGetData = new BackgroundWorker();
            bgwGetData.DoWork += new System.ComponentModel.DoWorkEventHandler(bgwGetData_DoWork);
            bgwGetData.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgwGetData_RunWorkerCompleted);

            // Column headers are hidden so the list looks like a plain drop-down.
            lvwLista.HeaderStyle = ColumnHeaderStyle.None;

            this.Leave += new EventHandler(ePesqDinamic_Leave);
            this.Enter += new EventHandler(ePesqDinamic_Enter);

        }

        /// <summary>
        /// While the control has focus the parent form stops previewing keys, so Return and Escape
        /// typed here reach this control's own handlers first; Leave turns preview back on.
        /// </summary>
        void ePesqDinamic_Enter(object sender, EventArgs e)
        {
            m_parentForm.KeyPreview = false;
        }

        
        void ePesqDinamic_Leave(object sender, EventArgs e)
        {
            m_parentForm.KeyPreview = true;
            this.ViewLista(false);
        }


        void bgwGetData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on a worker thread and builds, for example, "Select distinct Nome ,Cod from
        /// Clientes " from col1 Nome, an empty col2 and col3 Cod. Column and table names are
        /// inserted as given. If Open fails, m_dt_tabela keeps its previous value, which is null on
        /// the first load.
        /// </summary>
        void bgwGetData_DoWork(object sender, DoWorkEventArgs e)
        {
            SqlConnection cnDb = new SqlConnection();
            cnDb.ConnectionString = MainMod.ConnStrManual(m_SQLServer, m_SQLDatabase, m_SQLLogin, m_SQLPwd);

            try
            {
                cnDb.Open();



                SqlCommand sqlCmd = new SqlCommand();
                sqlCmd.Connection = cnDb;

                StringBuilder sql = new StringBuilder();
                sql.AppendFormat("Select distinct ");
                sql.AppendFormat("{0} ", m_col1name);
                if (m_col2name.Trim().Length > 0)
                {
                    sql.AppendFormat(",{0}", m_col2name);
                }
                if (m_col3name.Trim().Length > 0)
                {
                    sql.AppendFormat(",{0}", m_col3name);
                }
                sql.AppendFormat(" from {0} ", m_tabela);
                sqlCmd.CommandText = sql.ToString();

                this.m_dt_tabela = new DataTable();
                SqlDataAdapter datAdapter = new SqlDataAdapter(sqlCmd);
                datAdapter.Fill(this.m_dt_tabela);

            }
            catch (Exception)
            {

            }
            finally
            {


                // The connection is closed only if it reached the open state, but it is disposed
                // in every case.
                if (cnDb.State == ConnectionState.Open)
                {
                    cnDb.Close();
                }
                cnDb.Dispose();
            }

        }

        #region metodos
        private void LoadListView()
        {

        }

        /// <summary>
        /// Stores the connection and column settings, then starts the load. It must not be called
        /// again while a load is still running, because RunWorkerAsync throws when the worker is
        /// busy.
        /// </summary>
        public void Init(Form parentform, string sqlserver, string database, string uid, string pwd
                                    ,string tabela, string col1_name, string col2_name, string col3_name)
        {

            this.m_parentForm = parentform;
            this.m_SQLServer = sqlserver;
            this.m_SQLDatabase = database;
            this.m_SQLLogin = uid;
            this.m_SQLPwd = pwd;
            this.m_tabela = tabela;
            this.m_col1name = col1_name;
            this.m_col2name = col2_name;
            this.m_col3name = col3_name;

            bgwGetData.RunWorkerAsync();
        }

        /// <summary>
        /// Prepares text for a DataColumn expression LIKE pattern: wildcard and bracket characters
        /// are wrapped in brackets so they match literally, and single quotes are doubled so they
        /// cannot close the quoted literal. For example, 50%o'k becomes 50[%]o''k.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                if (ch == '*' || ch == '%' || ch == '[' || ch == ']')
                {
                    sb.Append('[').Append(ch).Append(']');
                }
                else if (ch == '\'')
                {
                    sb.Append("''");
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds a filter such as " Nome like '%ana%'  or Cod like '%ana%' " and runs it over the
        /// cached table. The third column is never searched, only displayed. The list is cleared
        /// before Select runs, so if the table is still null, the exception is caught and the list
        /// stays empty.
        /// </summary>
        private void FilterData()
        {

            string p_pesq = EscapeLikeValue(txtPesq.Text);

            StringBuilder filtro = new StringBuilder();

            try
            {

                filtro.AppendFormat(" {0} like '%{1}%' ", this.m_col1name, p_pesq);
                if (m_col2name.Trim().Length > 0)
                {
                    filtro.AppendFormat(" or {0} like '%{1}%' ", m_col2name, p_pesq);
                }

                this.lvwLista.ClearItems();
                System.Data.DataRow[] selectedrows = this.m_dt_tabela.Select(filtro.ToString());


                foreach (System.Data.DataRow R in selectedrows)
                {
                    string c1 = "";
                    if (m_col1name.Trim().Length > 0)
                    {
                        c1 = R[m_col1name].ToString();
                    }
                    string c2 = "";
                    if (m_col2name.Trim().Length > 0)
                    {
                        c2 = R[m_col2name].ToString();
                    }

                    // A row is listed when either searched column has non-blank text, or only the
                    // first column when no second column is configured.
                    bool IncRow = (c1.Trim().Length > 0 || c2.Trim().Length > 0);
                    if (m_col2name.Trim().Length == 0)
                    {
                        IncRow = (c1.Trim().Length > 0);
                    }

                    if (IncRow)
                    {

                        // AddNewItem returns the new row index, and values are then placed by
                        // column name.
                        int r = lvwLista.AddNewItem("", false);
                        lvwLista.setColumnValue(r, m_col1name, R[m_col1name].ToString());
                        if (m_col2name.Trim().Length > 0)
                        {
                            lvwLista.setColumnValue(r, m_col2name, R[m_col2name].ToString());
                        }

                        if (m_col3name.Trim().Length > 0)
                        {
                            lvwLista.setColumnValue(r, m_col3name, R[m_col3name].ToString());
                        }
                    }

                }


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The list opens only when it has items; the control grows to the text box height plus 250
        /// while the list itself is 200 high, and hiding collapses it back to the text box alone.
        /// </summary>
        private void ViewLista(bool visible)
        {
            if (visible)
            {
                if (lvwLista.Items.Count > 0)
                {
                    this.lvwLista.Visible = true;
                    this.Height = txtPesq.Height + 250;
                    this.lvwLista.Height = 200;
                    

                }
            }
            else
            {
                this.lvwLista.Visible = false;
                this.Height = txtPesq.Height;
            }

        }

        #endregion

        /// <summary>
        /// Return moves focus forward to the parent form's next tab stop and Escape moves it
        /// backward, nesting into containers and without wrapping.
        /// </summary>
        private void txtPesq_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((int)e.KeyChar == (int)Keys.Return)
            {
                m_parentForm.SelectNextControl(this, true, true, true, false);
            }
            else if ((int)e.KeyChar == (int)Keys.Escape)
            {
                m_parentForm.SelectNextControl(this, false, true, true, false);
            }
        }

        private void ePesqDinamic_Load(object sender, EventArgs e)
        {
            this.lvwLista.Visible = false;
            this.Height = txtPesq.Height;
        }

        private void txtPesq_Leave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Down moves into the list and selects its first item. Any other key filters only once
        /// enough characters are typed and no load is running. With the default of 3, typing an
        /// hides the list and typing ana filters it. Return, Escape and Tab still refresh the items
        /// but do not open the list.
        /// </summary>
        private void txtPesq_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == (int)Keys.Down)
            {
                if (this.lvwLista.Items.Count > 0)
                {
                    this.lvwLista.setSelectedItem(0);
                    this.lvwLista.Focus();
                }
            }
            else
            {
                if (txtPesq.Text.Length >= m_max_chr_show)
                {
                    if (!bgwGetData.IsBusy)
                    {
                        FilterData();

                        if (e.KeyValue != (int)Keys.Return && e.KeyValue != (int)Keys.Escape && e.KeyValue != (int)Keys.Tab)
                        {
                            ViewLista(true);
                        }
                    }
                }
                else
                {
                    ViewLista(false);
                }

            }


        }

        /// <summary>
        /// Escape only closes the list, while Return closes it and returns focus to the text box
        /// with the chosen text.
        /// </summary>
        private void lvwLista_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == (int)Keys.Escape)
            {
                ViewLista(false);
            }
            else if (e.KeyValue == (int)Keys.Return)
            {
                ViewLista(false);
                txtPesq.Focus();
            }

        }

        /// <summary>
        /// Values are read back from the list row rather than from the DataTable. The text box
        /// shows the first two values joined by a space and trimmed, so Ana with an empty second
        /// value shows Ana.
        /// </summary>
        private void lvwLista_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvwLista.SelectedItems.Count > 0)
            {

                m_selected_col1 = "";
                m_selected_col2 = "";
                m_selected_col3 = "";

                int r = lvwLista.SelectedItems[0].Index;

                m_selected_col1 = lvwLista.getColumnValue(r, m_col1name, false).ToString();
                if (m_col2name.Trim().Length > 0)
                {
                    m_selected_col2 = lvwLista.getColumnValue(r, m_col2name, false).ToString();
                }
                if (m_col3name.Trim().Length > 0)
                {
                    m_selected_col3 = lvwLista.getColumnValue(r, m_col3name, false).ToString();
                }

                txtPesq.Text = (m_selected_col1 + " " + m_selected_col2).Trim();

            }
        }

        /// <summary>
        /// The selection was already captured by SelectedIndexChanged, so a double-click only
        /// closes the list and refocuses the text box.
        /// </summary>
        private void lvwLista_DoubleClick(object sender, EventArgs e)
        {
            ViewLista(false);
            txtPesq.Focus();
        }

        /// <summary>
        /// Selecting the whole text on entry means the next keystroke replaces the previous search
        /// or selection.
        /// </summary>
        private void txtPesq_Enter(object sender, EventArgs e)
        {
            txtPesq.SelectAll();
        }



    }
}
