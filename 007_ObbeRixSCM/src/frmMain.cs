/*
 * Loads the service settings and the company list from a new ServiceConfig into the text boxes and
 * lvwEmpresas, and writes both back when Guardar is clicked. The company list view is the working
 * copy: the frmEmpresa dialog gets the list view itself and edits its rows, and conf.Empresas is
 * rebuilt from those rows only at save time. The dialog is also given the server, login and
 * password as typed, not as saved.
 */
using System;
using System.IO;
using System.Windows.Forms;

using ObbeRixCom;

namespace ObbeRixSCM
{
    /// <summary>
    /// Main window: the service settings and the companies of the config store and the company
    /// dialog (frmEmpresa). It closes when the host writes the exit file (MainMod.SCMExitFileName)
    /// before an update.
    /// </summary>
    public partial class frmMain : Form
    {
        /// <summary>
        /// Set in frmMain_Load and read again in butGuardar_Click, so the values written are the
        /// ones loaded plus the user's edits.
        /// </summary>
        private ServiceConfig conf;
        private FileSystemWatcher fswExit;

        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            conf = new ServiceConfig();
            txtServer.Text = conf.Server;
            txtLogin.Text = conf.Login;
            txtPassword.Text = conf.Password;
            txtServerPort.Text = conf.ServerPort.ToString();
            txtPrinter.Text = conf.Printer;
            txtServerAddress.Text = conf.ServerAddress;
            txtJalridorURL.Text = conf.JalridorURL;

            lvwEmpresas.ClearItems();
            foreach (Empresa emp in conf.Empresas)
            {
                int Linha = lvwEmpresas.AddNewItem(emp.Codigo, false);
                lvwEmpresas.setColumnValue(Linha, "Codigo", emp.Codigo);
                lvwEmpresas.setColumnValue(Linha, "Descricao", emp.Descricao);
                lvwEmpresas.setColumnValue(Linha, "APIKey", emp.APIKey);
                lvwEmpresas.setColumnValue(Linha, "AccountID", emp.AccountID);
            }

            fswExit = new FileSystemWatcher(conf.GetConfigDir(), MainMod.SCMExitFileName);
            // The watcher raises Created on a worker thread; with the form as SynchronizingObject
            // the handler runs on the UI thread, where Close may be called.
            fswExit.SynchronizingObject = this;
            fswExit.Created += (s, ev) => Close();
            // Turned on only after the handler is attached.
            fswExit.EnableRaisingEvents = true;
        }

        private void butNova_Click(object sender, EventArgs e)
        {
            frmEmpresa T = new frmEmpresa();
            // "N" with an empty code opens the dialog for a new company.
            T.ShowForm("N", "", lvwEmpresas, txtServer.Text, txtLogin.Text, txtPassword.Text);
        }

        private void butAlterar_Click(object sender, EventArgs e)
        {
            // Nothing is selected, so there is no code to pass.
            if (lvwEmpresas.SelectedItems.Count == 0) { return; }
            frmEmpresa T = new frmEmpresa();
            T.ShowForm("A", lvwEmpresas.getColumnValue(lvwEmpresas.SelectedItems[0].Index, "Codigo", true), lvwEmpresas, txtServer.Text, txtLogin.Text, txtPassword.Text);
        }

        private void butGuardar_Click(object sender, EventArgs e)
        {
            conf.Server = txtServer.Text;
            conf.Login = txtLogin.Text;
            conf.Password = txtPassword.Text;
            conf.ServerPort = MainMod.drint(txtServerPort.Text);
            conf.Printer = txtPrinter.Text;
            conf.ServerAddress = txtServerAddress.Text;
            conf.JalridorURL = txtJalridorURL.Text;

            // The list is rebuilt from scratch, so rows removed in the view drop out and the saved
            // order is the view's order.
            conf.Empresas.Clear();
            for (int i = 0; i < lvwEmpresas.Items.Count; i++)
            {
                // The constructor takes AccountID second, unlike the column order used in
                // frmMain_Load.
                conf.Empresas.Add(new Empresa(lvwEmpresas.getColumnValue(i, "Codigo", true),
                                              lvwEmpresas.getColumnValue(i, "AccountID", true),
                                              lvwEmpresas.getColumnValue(i, "Descricao", true),
                                              lvwEmpresas.getColumnValue(i, "APIKey", true)));
            }

            try
            {
                // If SaveConfig throws, conf keeps the new values in memory but the message box
                // reports the failure.
                conf.SaveConfig();
                MessageBox.Show("Configuração guardada.", "ObbeRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ocorreu uma excepção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
