namespace CyveVel
{
    partial class FilePreviewer
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilePreviewer));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtCurrentPage = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtPageCount = new System.Windows.Forms.TextBox();
            this.panPag = new System.Windows.Forms.Panel();
            this.butLastPage = new System.Windows.Forms.Button();
            this.butFirstPage = new System.Windows.Forms.Button();
            this.butNextPage = new System.Windows.Forms.Button();
            this.butPrevPage = new System.Windows.Forms.Button();
            this.panPic = new System.Windows.Forms.Panel();
            this.txtFocus = new System.Windows.Forms.TextBox();
            this.butZoomOut = new System.Windows.Forms.Button();
            this.butZoomMais = new System.Windows.Forms.Button();
            this.butZoomMenos = new System.Windows.Forms.Button();
            this.fswTempDir = new System.IO.FileSystemWatcher();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panPag.SuspendLayout();
            this.panPic.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fswTempDir)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 5);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Zoom";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Página";
            this.label2.MouseHover += new System.EventHandler(this.FilePreviewer_MouseHover);
            // 
            // txtCurrentPage
            // 
            this.txtCurrentPage.Location = new System.Drawing.Point(49, 2);
            this.txtCurrentPage.Name = "txtCurrentPage";
            this.txtCurrentPage.Size = new System.Drawing.Size(38, 20);
            this.txtCurrentPage.TabIndex = 1;
            this.txtCurrentPage.TabStop = false;
            this.txtCurrentPage.Text = "1";
            this.txtCurrentPage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtCurrentPage.Enter += new System.EventHandler(this.txt_Enter);
            this.txtCurrentPage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FilePreviewer_KeyDown);
            this.txtCurrentPage.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtCurrentPage_KeyUp);
            this.txtCurrentPage.Validated += new System.EventHandler(this.txtCurrentPage_Validated);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(93, 5);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(19, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "de";
            this.label3.MouseHover += new System.EventHandler(this.FilePreviewer_MouseHover);
            // 
            // txtPageCount
            // 
            this.txtPageCount.Enabled = false;
            this.txtPageCount.Location = new System.Drawing.Point(118, 2);
            this.txtPageCount.Name = "txtPageCount";
            this.txtPageCount.Size = new System.Drawing.Size(38, 20);
            this.txtPageCount.TabIndex = 3;
            this.txtPageCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtPageCount.MouseHover += new System.EventHandler(this.FilePreviewer_MouseHover);
            // 
            // panPag
            // 
            this.panPag.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panPag.Controls.Add(this.butLastPage);
            this.panPag.Controls.Add(this.butFirstPage);
            this.panPag.Controls.Add(this.butNextPage);
            this.panPag.Controls.Add(this.txtPageCount);
            this.panPag.Controls.Add(this.butPrevPage);
            this.panPag.Controls.Add(this.label3);
            this.panPag.Controls.Add(this.label2);
            this.panPag.Controls.Add(this.txtCurrentPage);
            this.panPag.Location = new System.Drawing.Point(136, 0);
            this.panPag.Margin = new System.Windows.Forms.Padding(0);
            this.panPag.Name = "panPag";
            this.panPag.Size = new System.Drawing.Size(277, 26);
            this.panPag.TabIndex = 5;
            this.panPag.MouseHover += new System.EventHandler(this.FilePreviewer_MouseHover);
            // 
            // butLastPage
            // 
            this.butLastPage.Image = global::CyveVel.Properties.Resources.navigate_right2_16;
            this.butLastPage.Location = new System.Drawing.Point(251, 0);
            this.butLastPage.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.butLastPage.Name = "butLastPage";
            this.butLastPage.Size = new System.Drawing.Size(26, 26);
            this.butLastPage.TabIndex = 7;
            this.butLastPage.TabStop = false;
            this.butLastPage.UseVisualStyleBackColor = true;
            this.butLastPage.Click += new System.EventHandler(this.butLastPage_Click);
            this.butLastPage.MouseHover += new System.EventHandler(this.FilePreviewer_MouseHover);
            // 
            // butFirstPage
            // 
            this.butFirstPage.Image = global::CyveVel.Properties.Resources.navigate_left2_16;
            this.butFirstPage.Location = new System.Drawing.Point(173, 0);
            this.butFirstPage.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.butFirstPage.Name = "butFirstPage";
            this.butFirstPage.Size = new System.Drawing.Size(26, 26);
            this.butFirstPage.TabIndex = 4;
            this.butFirstPage.TabStop = false;
            this.butFirstPage.UseVisualStyleBackColor = true;
            this.butFirstPage.Click += new System.EventHandler(this.butFirstPage_Click);
            this.butFirstPage.MouseHover += new System.EventHandler(this.FilePreviewer_MouseHover);
            // 
            // butNextPage
            // 
            this.butNextPage.Image = ((System.Drawing.Image)(resources.GetObject("butNextPage.Image")));
            this.butNextPage.Location = new System.Drawing.Point(225, 0);
            this.butNextPage.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.butNextPage.Name = "butNextPage";
            this.butNextPage.Size = new System.Drawing.Size(26, 26);
            this.butNextPage.TabIndex = 6;
            this.butNextPage.TabStop = false;
            this.toolTip.SetToolTip(this.butNextPage, "Página seguinte (Shift + botão direito do rato)");
            this.butNextPage.UseVisualStyleBackColor = true;
            this.butNextPage.Click += new System.EventHandler(this.butNextPage_Click);
            this.butNextPage.MouseHover += new System.EventHandler(this.FilePreviewer_MouseHover);
            // 
            // butPrevPage
            // 
            this.butPrevPage.Image = ((System.Drawing.Image)(resources.GetObject("butPrevPage.Image")));
            this.butPrevPage.Location = new System.Drawing.Point(199, 0);
            this.butPrevPage.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.butPrevPage.Name = "butPrevPage";
            this.butPrevPage.Size = new System.Drawing.Size(26, 26);
            this.butPrevPage.TabIndex = 5;
            this.butPrevPage.TabStop = false;
            this.toolTip.SetToolTip(this.butPrevPage, "Página anterior (Shift + botão esquerdo do rato)");
            this.butPrevPage.UseVisualStyleBackColor = true;
            this.butPrevPage.Click += new System.EventHandler(this.butPrevPage_Click);
            this.butPrevPage.MouseHover += new System.EventHandler(this.FilePreviewer_MouseHover);
            // 
            // panPic
            // 
            this.panPic.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panPic.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panPic.Controls.Add(this.txtFocus);
            this.panPic.Location = new System.Drawing.Point(0, 29);
            this.panPic.Name = "panPic";
            this.panPic.Size = new System.Drawing.Size(413, 415);
            this.panPic.TabIndex = 0;
            // 
            // txtFocus
            // 
            this.txtFocus.Location = new System.Drawing.Point(140, 184);
            this.txtFocus.Name = "txtFocus";
            this.txtFocus.Size = new System.Drawing.Size(87, 20);
            this.txtFocus.TabIndex = 0;
            this.txtFocus.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FilePreviewer_KeyDown);
            this.txtFocus.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FilePreviewer_KeyUp);
            // 
            // butZoomOut
            // 
            this.butZoomOut.Image = global::CyveVel.Properties.Resources.view_1_1_16;
            this.butZoomOut.Location = new System.Drawing.Point(94, 0);
            this.butZoomOut.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.butZoomOut.Name = "butZoomOut";
            this.butZoomOut.Size = new System.Drawing.Size(26, 26);
            this.butZoomOut.TabIndex = 4;
            this.butZoomOut.TabStop = false;
            this.toolTip.SetToolTip(this.butZoomOut, "Ajustar à Janela");
            this.butZoomOut.UseVisualStyleBackColor = true;
            this.butZoomOut.Click += new System.EventHandler(this.butZoomOut_Click);
            this.butZoomOut.MouseHover += new System.EventHandler(this.FilePreviewer_MouseHover);
            // 
            // butZoomMais
            // 
            this.butZoomMais.Image = ((System.Drawing.Image)(resources.GetObject("butZoomMais.Image")));
            this.butZoomMais.Location = new System.Drawing.Point(66, 0);
            this.butZoomMais.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.butZoomMais.Name = "butZoomMais";
            this.butZoomMais.Size = new System.Drawing.Size(26, 26);
            this.butZoomMais.TabIndex = 3;
            this.butZoomMais.TabStop = false;
            this.toolTip.SetToolTip(this.butZoomMais, "Aumentar (Ctrl + roda do rato)");
            this.butZoomMais.UseVisualStyleBackColor = true;
            this.butZoomMais.Click += new System.EventHandler(this.butZoomMais_Click);
            this.butZoomMais.MouseHover += new System.EventHandler(this.FilePreviewer_MouseHover);
            // 
            // butZoomMenos
            // 
            this.butZoomMenos.Image = ((System.Drawing.Image)(resources.GetObject("butZoomMenos.Image")));
            this.butZoomMenos.Location = new System.Drawing.Point(38, 0);
            this.butZoomMenos.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.butZoomMenos.Name = "butZoomMenos";
            this.butZoomMenos.Size = new System.Drawing.Size(26, 26);
            this.butZoomMenos.TabIndex = 2;
            this.butZoomMenos.TabStop = false;
            this.toolTip.SetToolTip(this.butZoomMenos, "Diminuir (Ctrl + roda do rato)");
            this.butZoomMenos.UseVisualStyleBackColor = true;
            this.butZoomMenos.Click += new System.EventHandler(this.butZoomMenos_Click);
            this.butZoomMenos.MouseHover += new System.EventHandler(this.FilePreviewer_MouseHover);
            // 
            // fswTempDir
            // 
            this.fswTempDir.EnableRaisingEvents = true;
            this.fswTempDir.SynchronizingObject = this;
            this.fswTempDir.Created += new System.IO.FileSystemEventHandler(this.fswTempDir_Created);
            this.fswTempDir.Deleted += new System.IO.FileSystemEventHandler(this.fswTempDir_Deleted);
            // 
            // FilePreviewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panPic);
            this.Controls.Add(this.panPag);
            this.Controls.Add(this.butZoomOut);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.butZoomMais);
            this.Controls.Add(this.butZoomMenos);
            this.DoubleBuffered = true;
            this.MinimumSize = new System.Drawing.Size(396, 186);
            this.Name = "FilePreviewer";
            this.Size = new System.Drawing.Size(413, 444);
            this.panPag.ResumeLayout(false);
            this.panPag.PerformLayout();
            this.panPic.ResumeLayout(false);
            this.panPic.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fswTempDir)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button butPrevPage;
        private System.Windows.Forms.Button butNextPage;
        private System.Windows.Forms.Button butZoomMais;
        private System.Windows.Forms.Button butZoomMenos;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button butZoomOut;
        private System.Windows.Forms.TextBox txtCurrentPage;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtPageCount;
        private System.Windows.Forms.Panel panPag;
        private System.Windows.Forms.Button butFirstPage;
        private System.Windows.Forms.Button butLastPage;
        private System.Windows.Forms.TextBox txtFocus;
        private System.Windows.Forms.Panel panPic;
        private System.IO.FileSystemWatcher fswTempDir;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
