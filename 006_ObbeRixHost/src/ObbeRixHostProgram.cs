/*
 * Runs a Windows service that hosts ObbeRix.VeWebService as a WCF REST endpoint at this machine's
 * name and the port from ServiceConfig. When an update URL is configured, it also polls an update
 * web service every minute. Each poll compares the running service version with the published
 * setup version and downloads the silent installer when the local copy is missing or older. It
 * then checks the lowest database version across the configured companies against a published
 * minimum. When that check passes, it asks the ObbeRixSCM process to exit, launches
 * WebServiceUpdater.exe with the installer path and stops this service.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Description;
using System.Net;
using System.Data.SqlClient;
using System.IO;
using System.Diagnostics;
using System.Timers;


namespace ObbeRixHost {
    static class Program {
        static void Main() {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new ObbeRixHost() };
            ServiceBase.Run(ServicesToRun);
        }
    }

    class ObbeRixHost : ServiceBase {
        #region Variaveis

        /// <summary>
        /// Key passed to both GetServiceVersions and GetFileDateTime on the update web service.
        /// </summary>
        private const int UpdateServiceKey = 0;

        WebServiceHost host = null;
        /// <summary>
        /// Loaded in OnStart and read again by every timer tick for the port, update URL, config
        /// directory, server, credentials and company list.
        /// </summary>
        ObbeRixCom.ServiceConfig conf = null;
        private System.Timers.Timer tmrUpdate;

        #endregion


        #region InitializeComponent

        private IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This name has to match the ServiceName set in ObbeRixInst, or the service control
        /// manager cannot pair the installed service with this class.
        /// </summary>
        private void InitializeComponent() {
            this.ServiceName = "VeWebService";
        }

        #endregion
        
        #region Constructor

        public ObbeRixHost() {
            InitializeComponent();
        }

        #endregion

        protected override void OnStart(string[] args) {
            // OnStart blocks for ten seconds before anything is built, so the service reports
            // started only after this delay.
            Thread.Sleep(10000);

            String machineName = Environment.MachineName;
            conf = new ObbeRixCom.ServiceConfig();
            host = new WebServiceHost(typeof(ObbeRix.VeWebService), new Uri(String.Format("http://{0}:{1}/VeWebService",machineName,conf.ServerPort.ToString())));
            WebHttpBinding httpb = new WebHttpBinding();
            httpb.TransferMode = TransferMode.Buffered;
            // Every size and reader quota is raised to its maximum so large buffered requests are
            // not rejected by the binding's default limits.
            httpb.MaxReceivedMessageSize = Int32.MaxValue;
            httpb.MaxBufferPoolSize = long.MaxValue;
            httpb.MaxBufferSize = Int32.MaxValue;
            httpb.ReaderQuotas.MaxDepth = Int32.MaxValue;
            httpb.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            httpb.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            httpb.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            httpb.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
            host.AddServiceEndpoint(typeof(ObbeRix.IVeWebService), httpb, "");


            ChannelFactory<ObbeRix.IVeWebService> cf = new ChannelFactory<ObbeRix.IVeWebService>(httpb, String.Format("http://{0}:{1}/VeWebService", machineName, conf.ServerPort.ToString()));
            cf.Endpoint.Behaviors.Add(new WebHttpBehavior());
            cf.Endpoint.Behaviors.Add(new DispatcherSynchronizationBehavior(true, Int32.MaxValue));

            try {
                ObbeRix.IVeWebService client = cf.CreateChannel();
                // The ServiceBehaviorAttribute in the host description is changed in place before
                // Open, since behaviors are applied when the host opens; each call gets a fresh
                // service instance and faults carry exception details.
                for (int i = 0; i < host.Description.Behaviors.Count; i++) {
                    if (host.Description.Behaviors[i].GetType() == typeof(ServiceBehaviorAttribute)) {
                        ServiceBehaviorAttribute serviceBehavior = (ServiceBehaviorAttribute)host.Description.Behaviors[i];
                        serviceBehavior.ConcurrencyMode = ConcurrencyMode.Multiple;          
                        serviceBehavior.InstanceContextMode = InstanceContextMode.PerCall;
                        serviceBehavior.IncludeExceptionDetailInFaults = true;
                    }                
                }
                host.Open();



                #region Parte JALRIDOR - Testar se existe update para fazer passar para seccao do SCM

                // The timer exists only when an update URL is set, so tmrUpdate stays null
                // otherwise.
                if (conf.JalridorURL.Trim().Length > 0) {
                    tmrUpdate = new System.Timers.Timer();                  
                    tmrUpdate.AutoReset = true;                
                    tmrUpdate.Interval = 60000d;
                    tmrUpdate.Elapsed += new ElapsedEventHandler(tmrUpdate_Elapsed);
                    // The first check runs at once on a pool thread instead of waiting the first
                    // 60 seconds.
                    System.Threading.Tasks.Task.Run(() => tmrUpdate_Elapsed(null, null));
                }
                #endregion

            }
            catch (Exception e) {
                // The error is logged and rethrown so the service control manager sees the start
                // as failed.
                ObbeRixCom.MainMod.WriteEventLog(e, ObbeRixCom.MainMod.EventLogAppKey, "OnStart", "Open", EventLogEntryType.Error);
                throw;
            }


        }

        /// <summary>
        /// The timer is stopped on entry and restarted on every exit path except the one that
        /// launches the updater, so checks never overlap even with AutoReset on.
        /// </summary>
        void tmrUpdate_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            tmrUpdate.Stop();

            try {
                // Clears any exit file left by an earlier update attempt; a missing file or failed
                // delete is ignored.
                File.Delete(Path.Combine(conf.GetConfigDir(), ObbeRixCom.MainMod.SCMExitFileName));
            }
            catch { }


            ObbeRixCom.wsActualizacoes.ActualizacoesSoapClient wsAct = ObbeRixCom.MainMod.BuildWsJalridorActualizacoesClient();

            string srvName = @"VeWebService";
            string fileName = @"SetupVeWebService-Silent.exe";

            string updateDir = Path.Combine(conf.GetConfigDir(), "ServiceUpdate");
            if (!Directory.Exists(updateDir)) {
                Directory.CreateDirectory(updateDir);
            }

            string fullFileReal = Path.Combine(updateDir, fileName);


            string srvLastDate = "";
            string srvSetupVersion = "";
            string srvParentVersion = "";


            try {
                DataTable verbaVersionsTable = wsAct.GetServiceVersions(UpdateServiceKey, srvName);
                if (verbaVersionsTable.Rows.Count > 0) {
                    srvSetupVersion = verbaVersionsTable.Rows[0]["ServiceVersion"].ToString();
                    // With no rows both versions stay empty, and the string comparison below then
                    // treats any non-empty running version as current, so the check ends.
                    srvParentVersion = verbaVersionsTable.Rows[0]["ParentMinVersion"].ToString();
                }

            }
            catch (Exception ex) {
                ObbeRixCom.MainMod.WriteEventLog(ex, ObbeRixCom.MainMod.EventLogAppKey, "Update", "GetServiceVersion", EventLogEntryType.Error);
                tmrUpdate.Start();
                return;
            }

            string MinParentVersion = "";
            // Only the last entry starting with "vrb" (any case) and containing ':' is kept; for
            // "abc:1.0|VRB:2.5.0" MinParentVersion becomes "2.5.0". With no such entry it stays
            // empty.
            string[] minParentArray = srvParentVersion.Split(new Char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            try {
                for (int i = 0; i < minParentArray.Length; i++) {
                    if (minParentArray[i].ToLower().StartsWith("vrb") && minParentArray[i].Contains(":")){
                        MinParentVersion = minParentArray[i].Substring(minParentArray[i].IndexOf(":") + 1);
                    }
                }
            }
            catch (Exception ex) {
                ObbeRixCom.MainMod.WriteEventLog(ex, ObbeRixCom.MainMod.EventLogAppKey, "Update", "ParseParentVersion", EventLogEntryType.Error);
                tmrUpdate.Start();
                return;
            }


            string srv_version = new ObbeRix.VeWebService().ServiceVersion();

            // A plain string comparison: the update goes ahead only when the running version sorts
            // before the published setup version.
            if (srv_version.CompareTo(srvSetupVersion) >= 0) {
                tmrUpdate.Start();
                return;
            }

            try {
                srvLastDate = wsAct.GetFileDateTime(UpdateServiceKey, fileName);
            }
            catch (Exception ex) {
                ObbeRixCom.MainMod.WriteEventLog(ex, ObbeRixCom.MainMod.EventLogAppKey, "Update", "GetServiceVersion", EventLogEntryType.Error);
                tmrUpdate.Start();
                return;
            }

            bool downloadSetup = false;
            if (!File.Exists(fullFileReal)) {
                downloadSetup = true;
            }
            else {
                FileInfo fi = new FileInfo(fullFileReal);
                // The placeholder tokens are replaced afterwards to give the sortable form
                // yyyy-MM-ddTHH:mm:ss. That lets a string comparison with the server date decide
                // whether the local installer is older.
                string setupDate = fi.LastWriteTimeUtc.ToString("yyyy<@>MM<@>ddTHH<#>mm<#>ss");
                setupDate = setupDate.Replace("<@>", "-");
                setupDate = setupDate.Replace("<#>", ":");
                if (setupDate.CompareTo(srvLastDate) < 0) {
                    downloadSetup = true;
                }
            }

            if (downloadSetup) {
                //Apagado local
                try {
                    if (File.Exists(fullFileReal))
                        try {
                            // When the old installer cannot be deleted, the check gives up until
                            // the next tick rather than downloading over it.
                            File.Delete(fullFileReal);
                        }
                        catch {
                            tmrUpdate.Start();
                            return;
                        }
                    string fileDwnUrl = String.Format(@"{0}/{1}", conf.JalridorURL, fileName);
                    using (WebClient client = new WebClient())
                        client.DownloadFile(fileDwnUrl, fullFileReal);
                    if (File.Exists(fullFileReal)) {
                        //Data do file igual ao que esta no servidor
                        DateTime fileDate = DateTime.MinValue;
                        if (DateTime.TryParse(srvLastDate, out fileDate)) {
                            // Stamping the downloaded file with the server's time makes the next
                            // tick see it as current and skip the download; if the date does not
                            // parse, the file keeps its download time.
                            File.SetLastWriteTimeUtc(fullFileReal, fileDate);
                        }
                    }
                    else {
                        tmrUpdate.Start();
                        return;
                    }
                }
                catch (Exception ex) {
                    ObbeRixCom.MainMod.WriteEventLog(ex, ObbeRixCom.MainMod.EventLogAppKey, "Update", "DownloadFile", EventLogEntryType.Error);
                    tmrUpdate.Start();
                    return;
                }
            }
            string empVersion = "";
            bool isUpdated = false;
            bool startUpdate = false;

            // Each company has its own database named Verba plus its code. empVersion ends as the
            // lowest 12-character version found according to CompareVersions, or stays empty if
            // none qualifies.
            for (int i = 0; i < conf.Empresas.Count; i++) {
                SqlConnection con = new SqlConnection(ObbeRixCom.MainMod.ConnStrManual(conf.Server, String.Format("Verba{0}", conf.Empresas[i].Codigo), conf.Login, conf.Password));
                SqlCommand cmd = new SqlCommand();
                try {
                    con.Open();

                    cmd.Connection = con;
                    cmd.CommandText = "Select Versao from Actualiza";
                    string eVersao = cmd.ExecuteScalar().ToString();
                    if (eVersao == null)
                        eVersao = "";
                    // A 12-character value is read as three four-character groups, each passed
                    // through drint and joined with dots.
                    if (eVersao.Length == 12) {
                        string eMaj = eVersao.Substring(0, 4);
                        string eMin = eVersao.Substring(4, 4);
                        string eBuild = eVersao.Substring(8, 4);
                        eVersao = String.Format("{0}.{1}.{2}", ObbeRixCom.MainMod.drint(eMaj).ToString(), ObbeRixCom.MainMod.drint(eMin).ToString(), ObbeRixCom.MainMod.drint(eBuild).ToString());
                        if (empVersion.Length == 0) {
                            empVersion = eVersao;
                        }
                        else {
                            if (ObbeRixCom.MainMod.CompareVersions(eVersao, empVersion) < 0) {
                                empVersion = eVersao;
                            }
                        }
                    }
                }
                catch (Exception) {
                    // A company whose version cannot be read counts as the lowest version.
                    empVersion = "0.0.0";
                }


                // Cleanup runs after the catch, so the connection is closed and disposed whether
                // or not the read succeeded.
                cmd.Dispose();
                if (con.State == ConnectionState.Open)
                    con.Close();
                con.Dispose();
            }

            // The installer runs only when the lowest company version is at least the minimum
            // parsed from ParentMinVersion.
            if (ObbeRixCom.MainMod.CompareVersions(empVersion, MinParentVersion) >= 0) {
                startUpdate = true;
            }
            if (isUpdated) {
                startUpdate = false;
            }

            if (startUpdate) {

                Process[] scmProcesses = Process.GetProcessesByName("ObbeRixSCM");
                if (scmProcesses.Length > 0) {
                    try {
                        // Creates the exit file that the first ObbeRixSCM process is given up to
                        // 60 seconds to react to before the updater starts.
                        File.Create(Path.Combine(conf.GetConfigDir(), ObbeRixCom.MainMod.SCMExitFileName));
                        scmProcesses[0].WaitForExit(60000);
                    }
                    catch { 
                        tmrUpdate.Start();
                        return;
                    }
                }


                try {
                    // The updater receives one pipe-separated argument: the service name, the
                    // installer path, 30 and 3.
                    System.Diagnostics.Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebServiceUpdater.exe"), String.Format(@"VeWebService|{0}|{1}|{2}", fullFileReal, 30, 3));
                }
                catch (Exception ex) {
                    ObbeRixCom.MainMod.WriteEventLog(ex, ObbeRixCom.MainMod.EventLogAppKey, "StartSetup", "Start", EventLogEntryType.Error);
                    tmrUpdate.Start();
                    return;
                }
                // This service stops itself after the updater has been launched; the timer is not
                // restarted on this path.
                Stop();
                return;
            }
            tmrUpdate.Start();
        }


        /// <summary>
        /// Each step has its own empty catch, so a null timer, when no update URL was set, or a
        /// failed host close does not stop the other step or fail the stop.
        /// </summary>
        protected override void OnStop() {
            try {
                tmrUpdate.Stop();
            }
            catch { }

            try {
                host.Close();
            }
            catch { 
            
            }

        }

    }
}
