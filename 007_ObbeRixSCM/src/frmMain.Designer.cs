namespace ObbeRixSCM
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Label AddLabel(System.Windows.Forms.Control Pai, string Texto, int X, int Y)
        {
            System.Windows.Forms.Label lbl = new System.Windows.Forms.Label();
            lbl.AutoSize = true;
            lbl.Location = new System.Drawing.Point(X, Y + 3);
            lbl.Text = Texto;
            Pai.Controls.Add(lbl);
            return lbl;
        }

        private System.Windows.Forms.TextBox AddTextBox(System.Windows.Forms.Control Pai, string Nome, int X, int Y, int Largura)
        {
            System.Windows.Forms.TextBox tx = new System.Windows.Forms.TextBox();
            tx.Name = Nome;
            tx.Location = new System.Drawing.Point(X, Y);
            tx.Size = new System.Drawing.Size(Largura, 20);
            Pai.Controls.Add(tx);
            return tx;
        }

        private System.Windows.Forms.Button AddButton(string Nome, string Texto, int X, int Y, System.EventHandler Click)
        {
            System.Windows.Forms.Button bt = new System.Windows.Forms.Button();
            bt.Name = Nome;
            bt.Text = Texto;
            bt.Location = new System.Drawing.Point(X, Y);
            bt.Size = new System.Drawing.Size(110, 30);
            bt.UseVisualStyleBackColor = true;
            bt.Click += Click;
            this.Controls.Add(bt);
            return bt;
        }

        private void InitializeComponent()
        {
            this.grpSQL = new System.Windows.Forms.GroupBox();
            this.grpServico = new System.Windows.Forms.GroupBox();
            this.lvwEmpresas = new ObbeRixCom.eListView();
            this.SuspendLayout();
            // 
            // grpSQL
            // 
            this.grpSQL.Location = new System.Drawing.Point(12, 8);
            this.grpSQL.Size = new System.Drawing.Size(596, 78);
            this.grpSQL.Text = "SQL Server";
            AddLabel(this.grpSQL, "Servidor", 8, 20);
            this.txtServer = AddTextBox(this.grpSQL, "txtServer", 90, 20, 200);
            AddLabel(this.grpSQL, "Utilizador", 8, 48);
            this.txtLogin = AddTextBox(this.grpSQL, "txtLogin", 90, 48, 200);
            AddLabel(this.grpSQL, "Password", 310, 48);
            this.txtPassword = AddTextBox(this.grpSQL, "txtPassword", 380, 48, 200);
            this.txtPassword.PasswordChar = '*';
            // 
            // grpServico
            // 
            this.grpServico.Location = new System.Drawing.Point(12, 92);
            this.grpServico.Size = new System.Drawing.Size(596, 106);
            this.grpServico.Text = "Serviço";
            AddLabel(this.grpServico, "Porta", 8, 20);
            this.txtServerPort = AddTextBox(this.grpServico, "txtServerPort", 90, 20, 80);
            AddLabel(this.grpServico, "Impressora", 310, 20);
            this.txtPrinter = AddTextBox(this.grpServico, "txtPrinter", 380, 20, 200);
            AddLabel(this.grpServico, "Endereço", 8, 48);
            this.txtServerAddress = AddTextBox(this.grpServico, "txtServerAddress", 90, 48, 200);
            AddLabel(this.grpServico, "Actualizações", 8, 76);
            this.txtJalridorURL = AddTextBox(this.grpServico, "txtJalridorURL", 90, 76, 490);
            // 
            // lvwEmpresas
            // 
            this.lvwEmpresas.Location = new System.Drawing.Point(12, 206);
            this.lvwEmpresas.Name = "lvwEmpresas";
            this.lvwEmpresas.Size = new System.Drawing.Size(480, 200);
            this.lvwEmpresas.HideSelection = false;
            this.lvwEmpresas.MultiSelect = false;
            this.lvwEmpresas.AppendColumn("Codigo", "Código", 60, System.Windows.Forms.HorizontalAlignment.Left, ObbeRixCom.ColumnType.colString, -1, "");
            this.lvwEmpresas.AppendColumn("Descricao", "Descrição", 170, System.Windows.Forms.HorizontalAlignment.Left, ObbeRixCom.ColumnType.colString, -1, "");
            this.lvwEmpresas.AppendColumn("APIKey", "API Key", 245, System.Windows.Forms.HorizontalAlignment.Left, ObbeRixCom.ColumnType.colString, -1, "");
            this.lvwEmpresas.AppendColumn("AccountID", "", 0, System.Windows.Forms.HorizontalAlignment.Left, ObbeRixCom.ColumnType.colString, -1, "");
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(620, 456);
            this.Controls.Add(this.grpSQL);
            this.Controls.Add(this.grpServico);
            this.Controls.Add(this.lvwEmpresas);
            this.butNova = AddButton("butNova", "Nova", 498, 206, new System.EventHandler(this.butNova_Click));
            this.butAlterar = AddButton("butAlterar", "Alterar", 498, 242, new System.EventHandler(this.butAlterar_Click));
            this.butGuardar = AddButton("butGuardar", "Guardar", 498, 416, new System.EventHandler(this.butGuardar_Click));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ObbeRix - Configuração do Serviço";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox grpSQL;
        private System.Windows.Forms.GroupBox grpServico;
        private System.Windows.Forms.TextBox txtServer;
        private System.Windows.Forms.TextBox txtLogin;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtServerPort;
        private System.Windows.Forms.TextBox txtPrinter;
        private System.Windows.Forms.TextBox txtServerAddress;
        private System.Windows.Forms.TextBox txtJalridorURL;
        private ObbeRixCom.eListView lvwEmpresas;
        private System.Windows.Forms.Button butNova;
        private System.Windows.Forms.Button butAlterar;
        private System.Windows.Forms.Button butGuardar;
    }
}
