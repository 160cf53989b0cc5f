/*
 * A WinForms user control with a "Listagem" checkbox and a panel holding a stamp checkbox, X and Y
 * number fields and a print checkbox. Ticking or enabling "Listagem" turns the stamp checkbox and
 * both coordinates on or off together. A context menu shared by the panel's inputs raises
 * ContextMenuClick with the current four values. Parent code reaches the inner controls through
 * read-only properties.
 */
using System;
using System.Windows.Forms;
namespace CyveVel
{
    public class cSignConfigura1_Carimbo : UserControl
    {
        /// <summary>
        /// Backing delegate for ContextMenuClick; it stays null until a handler is added, so the
        /// click handler invokes it with ?.Invoke.
        /// </summary>
        private delContextMenu contextMenuClick;
        private System.Windows.Forms.CheckBox chkCarimbo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown eintX;
        private System.Windows.Forms.NumericUpDown eintY;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkListagem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripActualizarTodos;
        private System.Windows.Forms.Panel panCarimbo;
        private System.Windows.Forms.CheckBox chkImpCarimbo;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Handlers are kept in contextMenuClick, which only the context menu click invokes.
        /// </summary>
        public event delContextMenu ContextMenuClick
        {
            add
            {
                contextMenuClick = (delContextMenu)Delegate.Combine(contextMenuClick, value);
            }
            remove
            {
                contextMenuClick = (delContextMenu)Delegate.Remove(contextMenuClick, value);
            }
        }

        public cSignConfigura1_Carimbo()
        {
            InitializeComponent();
        }

        public System.Windows.Forms.Panel Panel_Carimbo
        {
            get
            {
                return panCarimbo;
            }
        }


        public System.Windows.Forms.CheckBox chk_Listagem
        {
            get { return chkListagem; }
        }

        public System.Windows.Forms.CheckBox chk_Carimbo
        {
            get
            {
                return chkCarimbo;
            }
        }

        public System.Windows.Forms.CheckBox chk_ImpCarimbo
        {
            get
            {
                return chkImpCarimbo;
            }
        }

        public System.Windows.Forms.NumericUpDown eint_X
        {
            get { return eintX; }
        }

        public System.Windows.Forms.NumericUpDown eint_Y
        {
            get { return eintY; }
        }

        /// <summary>
        /// Copies chkListagem's Enabled state, not its Checked state, onto the stamp checkbox and
        /// both coordinates; chkImpCarimbo is left unchanged.
        /// </summary>
        private void chkListagem_EnabledChanged(object sender, EventArgs e)
        {
            bool liga = chkListagem.Enabled;
            chkCarimbo.Enabled = liga;
            eintX.Enabled = liga;
            eintY.Enabled = liga;
        }

        /// <summary>
        /// Sends the stamp flag, X and Y converted through MainMod.drint, and the print flag to
        /// every attached handler; nothing runs if none is attached.
        /// </summary>
        private void toolStripActualizarTodos_Click(System.Object sender, System.EventArgs e)
        {
            contextMenuClick?.Invoke(chkCarimbo.Checked, MainMod.drint(eintX.Value), MainMod.drint(eintY.Value), chk_ImpCarimbo.Checked);
        }

        private void chkListagem_CheckedChanged(object sender, System.EventArgs e)
        {
            bool liga = chkListagem.Checked;
            chkCarimbo.Enabled = liga;
            eintX.Enabled = liga;
            eintY.Enabled = liga;
        }

        /// <summary>
        /// Selects the first three characters of the value, so a fresh entry overwrites them; with
        /// 12345 only "123" is selected.
        /// </summary>
        private void eintX_Enter(System.Object sender, System.EventArgs e)
        {
            eint_X.Select(0, 3);
        }

        private void eintY_Enter(System.Object sender, System.EventArgs e)
        {
            eintY.Select(0, 3);
        }

        /// <summary>
        /// The container also owns contextMenuStrip1, because the menu was created with it, so
        /// disposing the container disposes the menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// eintX runs from 0 to 99999, and eintY runs from 7 to 99999 and starts at 7; chkCarimbo,
        /// eintX and eintY start disabled until chkListagem changes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.chkCarimbo = new System.Windows.Forms.CheckBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripActualizarTodos = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.eintX = new System.Windows.Forms.NumericUpDown();
            this.eintY = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.chkListagem = new System.Windows.Forms.CheckBox();
            this.panCarimbo = new System.Windows.Forms.Panel();
            this.chkImpCarimbo = new System.Windows.Forms.CheckBox();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eintX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.eintY)).BeginInit();
            this.panCarimbo.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkCarimbo
            // 
            this.chkCarimbo.AutoSize = true;
            this.chkCarimbo.ContextMenuStrip = this.contextMenuStrip1;
            this.chkCarimbo.Enabled = false;
            this.chkCarimbo.Location = new System.Drawing.Point(3, 5);
            this.chkCarimbo.Name = "chkCarimbo";
            this.chkCarimbo.Size = new System.Drawing.Size(86, 17);
            this.chkCarimbo.TabIndex = 0;
            this.chkCarimbo.Text = "Usa Carimbo";
            this.chkCarimbo.UseVisualStyleBackColor = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripActualizarTodos});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(199, 26);
            // 
            // toolStripActualizarTodos
            // 
            this.toolStripActualizarTodos.Name = "toolStripActualizarTodos";
            this.toolStripActualizarTodos.Size = new System.Drawing.Size(198, 22);
            this.toolStripActualizarTodos.Text = "Atualizar Todos os Itens";
            this.toolStripActualizarTodos.Click += new System.EventHandler(this.toolStripActualizarTodos_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(97, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(17, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "X:";
            // 
            // eintX
            // 
            this.eintX.ContextMenuStrip = this.contextMenuStrip1;
            this.eintX.Enabled = false;
            this.eintX.Location = new System.Drawing.Point(113, 1);
            this.eintX.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.eintX.Name = "eintX";
            this.eintX.Size = new System.Drawing.Size(46, 20);
            this.eintX.TabIndex = 2;
            this.eintX.Enter += new System.EventHandler(this.eintX_Enter);
            // 
            // eintY
            // 
            this.eintY.ContextMenuStrip = this.contextMenuStrip1;
            this.eintY.Enabled = false;
            this.eintY.Location = new System.Drawing.Point(177, 1);
            this.eintY.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.eintY.Minimum = new decimal(new int[] {
            7,
            0,
            0,
            0});
            this.eintY.Name = "eintY";
            this.eintY.Size = new System.Drawing.Size(46, 20);
            this.eintY.TabIndex = 4;
            this.eintY.Value = new decimal(new int[] {
            7,
            0,
            0,
            0});
            this.eintY.Enter += new System.EventHandler(this.eintY_Enter);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(162, 7);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(17, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Y:";
            // 
            // chkListagem
            // 
            this.chkListagem.AutoSize = true;
            this.chkListagem.Location = new System.Drawing.Point(3, 2);
            this.chkListagem.Name = "chkListagem";
            this.chkListagem.Size = new System.Drawing.Size(68, 17);
            this.chkListagem.TabIndex = 5;
            this.chkListagem.Text = "Listagem";
            this.chkListagem.UseVisualStyleBackColor = true;
            this.chkListagem.CheckedChanged += new System.EventHandler(this.chkListagem_CheckedChanged);
            this.chkListagem.EnabledChanged += new System.EventHandler(this.chkListagem_EnabledChanged);
            // 
            // panCarimbo
            // 
            this.panCarimbo.Controls.Add(this.chkImpCarimbo);
            this.panCarimbo.Controls.Add(this.eintX);
            this.panCarimbo.Controls.Add(this.chkCarimbo);
            this.panCarimbo.Controls.Add(this.label1);
            this.panCarimbo.Controls.Add(this.eintY);
            this.panCarimbo.Controls.Add(this.label2);
            this.panCarimbo.Location = new System.Drawing.Point(225, -1);
            this.panCarimbo.Name = "panCarimbo";
            this.panCarimbo.Size = new System.Drawing.Size(294, 26);
            this.panCarimbo.TabIndex = 6;
            // 
            // chkImpCarimbo
            // 
            this.chkImpCarimbo.AutoSize = true;
            this.chkImpCarimbo.ContextMenuStrip = this.contextMenuStrip1;
            this.chkImpCarimbo.Location = new System.Drawing.Point(228, 5);
            this.chkImpCarimbo.Name = "chkImpCarimbo";
            this.chkImpCarimbo.Size = new System.Drawing.Size(65, 17);
            this.chkImpCarimbo.TabIndex = 6;
            this.chkImpCarimbo.Text = "Imprime ";
            this.chkImpCarimbo.UseVisualStyleBackColor = true;
            // 
            // cSignConfigura1_Carimbo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panCarimbo);
            this.Controls.Add(this.chkListagem);
            this.Name = "cSignConfigura1_Carimbo";
            this.Size = new System.Drawing.Size(518, 20);
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.eintX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.eintY)).EndInit();
            this.panCarimbo.ResumeLayout(false);
            this.panCarimbo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
