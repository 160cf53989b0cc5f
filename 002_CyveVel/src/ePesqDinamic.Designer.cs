using ObbeRixCom;

namespace CyveVel
{
    partial class ePesqDinamic
    {
        /// <summary> 
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Designer de Componentes

        /// <summary> 
        /// Método necessário para suporte ao Designer - não modifique 
        /// o conteúdo deste método com o editor de códigos.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txtPesq = new System.Windows.Forms.TextBox();
            this.lvwLista = new ObbeRixCom.eListView();
            this.SuspendLayout();
            // 
            // txtPesq
            // 
            this.txtPesq.Dock = System.Windows.Forms.DockStyle.Top;
            this.txtPesq.Location = new System.Drawing.Point(0, 0);
            this.txtPesq.Name = "txtPesq";
            this.txtPesq.Size = new System.Drawing.Size(411, 20);
            this.txtPesq.TabIndex = 0;
            this.txtPesq.Enter += new System.EventHandler(this.txtPesq_Enter);
            this.txtPesq.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPesq_KeyPress);
            this.txtPesq.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtPesq_KeyUp);
            this.txtPesq.Leave += new System.EventHandler(this.txtPesq_Leave);
            // 
            // lvwLista
            // 
            this.lvwLista.AllowSorting = true;
            this.lvwLista.BackColor = System.Drawing.SystemColors.Window;
            this.lvwLista.ColToFit = "";
            this.lvwLista.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvwLista.EnableInverte = false;
            this.lvwLista.FullRowSelect = true;
            this.lvwLista.HideSelection = false;
            this.lvwLista.Location = new System.Drawing.Point(0, 20);
            this.lvwLista.Name = "lvwLista";
            this.lvwLista.Size = new System.Drawing.Size(411, 178);
            this.lvwLista.TabIndex = 1;
            this.lvwLista.TabStop = false;
            this.lvwLista.UseCompatibleStateImageBehavior = false;
            this.lvwLista.View = System.Windows.Forms.View.Details;
            this.lvwLista.SelectedIndexChanged += new System.EventHandler(this.lvwLista_SelectedIndexChanged);
            this.lvwLista.DoubleClick += new System.EventHandler(this.lvwLista_DoubleClick);
            this.lvwLista.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lvwLista_KeyUp);
            // 
            // ePesqDinamic
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvwLista);
            this.Controls.Add(this.txtPesq);
            this.Name = "ePesqDinamic";
            this.Size = new System.Drawing.Size(411, 198);
            this.Load += new System.EventHandler(this.ePesqDinamic_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtPesq;
        private eListView lvwLista;

        public int MaxChrShow
        {
            set
            {
                m_max_chr_show = value;
            }
        }

        public int ColunaPreenche
        {
            set{
                m_coluna_preenche = value;
            }
        }

        public string Texto
        {
            get { return txtPesq.Text; }
        }

        public eListView Listview
        {
            get { return lvwLista; }
        }

        public string Selected_Col1
        {
            get { return m_selected_col1; }
        }

        public string Selected_Col2
        {
            get { return m_selected_col2; }
        }

        public string Selected_Col3
        {
            get { return m_selected_col3; }
        }




    }
}
