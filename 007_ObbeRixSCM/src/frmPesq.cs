/*
 * Looks up a code in a SQL Server table and writes the code and its description back into a
 * caller's TextBox and Label. Pesq first builds the list columns from Colunas. It then queries the
 * table, either for the one typed code or for every row. In list mode it shows itself as a modal
 * dialog so a row can be picked. In check mode it is never shown, and the row found is read
 * straight from the unshown list. Either way the outcome ends in txt, lbl and the returned bool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;

using ObbeRixCom;

namespace ObbeRixSCM
{
    /// <summary>
    /// Look-up of a code in a table of a company database. Colunas is "field:caption;": the first
    /// field is the code the text box holds, the second the description its label shows.
    /// </summary>
    public class frmPesq : Form
    {
        private eListView lvwPesq;
        private Button butOk;
        private Button butCancelar;

        public frmPesq()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lvwPesq = new ObbeRixCom.eListView();
            this.butOk = new System.Windows.Forms.Button();
            this.butCancelar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.lvwPesq.Location = new System.Drawing.Point(8, 8);
            this.lvwPesq.Name = "lvwPesq";
            this.lvwPesq.Size = new System.Drawing.Size(424, 280);
            this.lvwPesq.HideSelection = false;
            this.lvwPesq.MultiSelect = false;
            this.lvwPesq.DoubleClick += new System.EventHandler(this.butOk_Click);
            this.butOk.Location = new System.Drawing.Point(252, 296);
            this.butOk.Name = "butOk";
            this.butOk.Size = new System.Drawing.Size(87, 30);
            this.butOk.Text = "OK";
            this.butOk.Click += new System.EventHandler(this.butOk_Click);
            this.butCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.butCancelar.Location = new System.Drawing.Point(345, 296);
            this.butCancelar.Name = "butCancelar";
            this.butCancelar.Size = new System.Drawing.Size(87, 30);
            this.butCancelar.Text = "Cancelar";
            this.AcceptButton = this.butOk;
            this.CancelButton = this.butCancelar;
            this.ClientSize = new System.Drawing.Size(440, 334);
            this.Controls.Add(this.lvwPesq);
            this.Controls.Add(this.butOk);
            this.Controls.Add(this.butCancelar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPesq";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Pesquisa";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Lista false: checks the code typed in txt; a known code gets its description in lbl, an
        /// unknown one is cleared. Lista true: lists the table and puts the picked row's code and
        /// description in txt and lbl. Returns true when txt holds a known code.
        /// </summary>
        public bool Pesq(string Server, string Login, string Password, string Database, string Tabela, string CampoChave, string Colunas, TextBox txt, Label lbl, bool Lista)
        {
            // Field names in Colunas order: Campos[0] is the code field and Campos[1], if present,
            // the description field.
            List<string> Campos = new List<string>();
            // Index of the row to copy back; -1 means none was found or preselected.
            int Sel = -1;
            lvwPesq.ClearItems();
            // With "Codigo:Código;Nome:Nome;" the trailing empty entry is dropped, giving Campos
            // [Codigo, Nome] with widths 120 and 280. A pair without ':' uses the field name as
            // its caption.
            foreach (string par in Colunas.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] cp = par.Split(':');
                Campos.Add(cp[0]);
                lvwPesq.AppendColumn(cp[0], cp.Length > 1 ? cp[1] : cp[0], Campos.Count == 1 ? 120 : 280, HorizontalAlignment.Left, ColumnType.colString, -1, "");
            }

            // An empty code in check mode skips the database. The label is cleared but the text
            // box is left as it is.
            if (!Lista && txt.Text.Trim().Length == 0)
            {
                lbl.Text = "";
                return false;
            }

            try
            {
                using (SqlConnection Conn = new SqlConnection(MainMod.ConnStrManual(Server, Database, Login, Password)))
                {
                    Conn.Open();
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = Conn;
                    StringBuilder Sql = new StringBuilder();
                    // CampoChave is selected as well because each row's key in the list is taken
                    // from it.
                    Sql.AppendFormat("Select {0}, {1} from {2} ", CampoChave, string.Join(", ", Campos), Tabela);
                    if (!Lista)
                    {
                        Sql.AppendFormat("Where {0} = @Codigo ", Campos[0]);
                        cmd.Parameters.Add("@Codigo", SqlDbType.VarChar, 50).Value = txt.Text.Trim();
                    }
                    Sql.AppendFormat("Order By {0}", Campos[0]);
                    cmd.CommandText = Sql.ToString();

                    SqlDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        int Linha = lvwPesq.AddNewItem(dr[CampoChave].ToString(), false);
                        foreach (string c in Campos)
                            lvwPesq.setColumnValue(Linha, c, dr[c].ToString().Trim());
                        // In check mode every row returned matches, so Sel ends on the last one.
                        // In list mode the row whose code equals the typed code is preselected.
                        if (!Lista || lvwPesq.getColumnValue(Linha, Campos[0], true).Equals(txt.Text.Trim()))
                            Sel = Linha;
                    }
                    dr.Close(); dr.Dispose();
                }
            }
            catch (Exception ex)
            {
                // A connection or query failure leaves txt and lbl unchanged and returns false.
                MessageBox.Show(ex.Message, "Falha na ligação à Base de Dados!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (Lista)
            {
                if (Sel >= 0) lvwPesq.setSelectedItem(Sel);
                if (ShowDialog() != DialogResult.OK)
                    return lbl.Text.Length > 0;
                // butOk_Click sets OK only when a row is selected, so item 0 exists here.
                Sel = lvwPesq.SelectedItems[0].Index;
            }

            // The selection of a list that was never shown is not kept (Mono), so the row found
            // is held in Sel.
            if (Sel < 0)
            {
                txt.Text = "";
                lbl.Text = "";
                return false;
            }
            txt.Text = lvwPesq.getColumnValue(Sel, Campos[0], true);
            // With a single column there is no description, and the label is cleared.
            lbl.Text = Campos.Count > 1 ? lvwPesq.getColumnValue(Sel, Campos[1], true) : "";
            return true;
        }

        private void butOk_Click(object sender, EventArgs e)
        {
            // An OK click or a double-click with no row selected leaves the dialog open.
            if (lvwPesq.SelectedItems.Count == 0) { return; }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
