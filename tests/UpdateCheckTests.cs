using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using ObbeRixCom;
using Xunit;

namespace ObbeRix.Tests
{
    /// <summary>
    /// The host's update check (006 tmrUpdate_Elapsed), run once on a real ObbeRixHost against the
    /// updates server stand-in and the SQL Server stand-in, both on free loopback ports.
    /// </summary>
    [Collection("config store")]
    public class UpdateCheckTests : IClassFixture<SqlServerStandIn>, IDisposable
    {
        /// <summary>
        /// The file name in the offers folder, in the download folder, and in the updater's log
        /// lines.
        /// </summary>
        private const string SetupName = "SetupVeWebService-Silent.exe";
        private const string HostVersion = "20230602"; // VeWebService.ServiceVersion()
        /// <summary>
        /// The check must copy this modification time onto the downloaded file; the first test
        /// compares it.
        /// </summary>
        private static readonly DateTime SetupDate = new DateTime(2024, 1, 2, 10, 11, 12, DateTimeKind.Utc);
        /// <summary>
        /// Arbitrary bytes; only their length (7) and their content are compared after the
        /// download.
        /// </summary>
        private static readonly byte[] SetupBytes = { 0x4D, 0x5A, 1, 2, 3, 4, 5 };

        private readonly SqlServerStandIn sql;
        private readonly string dir;
        private readonly string offers;
        private readonly string setup;
        private UpdatesServer.Server updates;
        private System.Timers.Timer timer;
        private WebServiceHost webHost;
        private Process scm;

        public UpdateCheckTests(SqlServerStandIn sql)
        {
            this.sql = sql;
            // NewStore gives each test a new config folder; the offers folder and the download
            // target both live under it.
            dir = TestConfig.NewStore();
            offers = Path.Combine(dir, "updates");
            Directory.CreateDirectory(offers);
            File.WriteAllBytes(Path.Combine(offers, SetupName), SetupBytes);
            File.SetLastWriteTimeUtc(Path.Combine(offers, SetupName), SetupDate);
            // This is where the host is expected to save the setup; UpdaterCalls filters the
            // shared log on this path.
            setup = Path.Combine(dir, "ObbeRix", "ServiceUpdate", SetupName);
        }

        /// <summary>
        /// Closes only what the test actually started; a test that never called StartUpdates leaves
        /// updates null.
        /// </summary>
        public void Dispose()
        {
            if (updates != null) updates.Dispose();
            if (timer != null) timer.Dispose();
            if (scm != null && !scm.HasExited) scm.Kill();
        }

        /// <summary>
        /// Binds port 0 so the OS picks a free loopback port, then frees it at once for whoever
        /// binds it next.
        /// </summary>
        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Offers one version of VeWebService with the given minimum back-office version.</summary>
        private void Offer(string version, string minParent)
        {
            // Writes one tab-separated line: a leading 0, the product name, the offered version,
            // and the minimum back-office version after the "VRB:" prefix.
            File.WriteAllText(Path.Combine(offers, "versions.txt"), string.Format("0\tVeWebService\t{0}\tVRB:{1}|\n", version, minParent));
        }

        /// <summary>Actualiza.Versao ("MMMMmmmmbbbb") of Verba0001 and Verba0002.</summary>
        private void Companies(string versao1, string versao2)
        {
            // Replaces the single Actualiza row of each Verba database with the given version
            // string; with "000100000432" against a minimum of "1.0.432" the first test expects
            // the update to go ahead.
            foreach (var db in new[] { Tuple.Create("Verba0001", versao1), Tuple.Create("Verba0002", versao2) })
                using (SqlConnection c = sql.Open(db.Item1))
                {
                    new SqlCommand("Delete from Actualiza", c).ExecuteNonQuery();
                    SqlCommand cmd = new SqlCommand("Insert Into Actualiza (Versao) values (@versao)", c);
                    cmd.Parameters.AddWithValue("@versao", db.Item2);
                    cmd.ExecuteNonQuery();
                }
        }

        /// <summary>
        /// Saves the config store (SQL stand-in, two companies, update URL on the given port) and
        /// runs one update check on a host whose web host is built but not opened.
        /// </summary>
        private void RunCheck(int updatesPort, params string[] moreCompanies)
        {
            ServiceConfig conf = new ServiceConfig();
            conf.Server = sql.Server; conf.Login = "sa"; conf.Password = "any";
            conf.JalridorURL = string.Format("http://127.0.0.1:{0}/downloads", updatesPort);
            conf.Empresas.Add(new Empresa("0001", "A1", "Empresa Um", "k1"));
            conf.Empresas.Add(new Empresa("0002", "A2", "Empresa Dois", "k2"));
            // Extra company codes are added with made-up account, name and key values, for
            // databases that may not exist.
            foreach (string codigo in moreCompanies) conf.Empresas.Add(new Empresa(codigo, "A" + codigo, "Empresa " + codigo, "k" + codigo));
            conf.SaveConfig();

            Type hostType = Assembly.Load("ObbeRixHost").GetType("ObbeRixHost.ObbeRixHost", true);
            // The true flag allows a non-public constructor, so the host is built without starting
            // the service.
            object host = Activator.CreateInstance(hostType, true);
            // The timer is given to the host unstarted, so its Enabled state after the check shows
            // what the check itself did.
            timer = new System.Timers.Timer(60000d) { AutoReset = true };
            // The web host is built on a free port but never opened; the tests only watch whether
            // the check closes it.
            webHost = new WebServiceHost(typeof(ObbeRix.VeWebService), new Uri(string.Format("http://127.0.0.1:{0}/VeWebService", FreePort())));
            BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic;
            // The host gets a new ServiceConfig object rather than conf, so it works from the
            // store that SaveConfig wrote above.
            hostType.GetField("conf", f).SetValue(host, new ServiceConfig());
            hostType.GetField("tmrUpdate", f).SetValue(host, timer);
            hostType.GetField("host", f).SetValue(host, webHost);
            // Null sender and event arguments stand for the timer's Elapsed call, which runs once
            // here and synchronously.
            hostType.GetMethod("tmrUpdate_Elapsed", f).Invoke(host, new object[] { null, null });
        }

        private int StartUpdates()
        {
            int port = FreePort();
            updates = new UpdatesServer.Server(offers, port);
            updates.Start();
            return port;
        }

        private string ExitFile { get { return Path.Combine(dir, "ObbeRix", MainMod.SCMExitFileName); } }

        /// <summary>Lines the updater stand-in recorded for this test's setup file.</summary>
        private string[] UpdaterCalls(int waitMs)
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebServiceUpdater.log");
            Stopwatch sw = Stopwatch.StartNew();
            do
            {
                string[] lines = File.Exists(log) ? Array.FindAll(File.ReadAllLines(log), l => l.Contains(setup)) : new string[0];
                // With waitMs 0 the log is read exactly once; otherwise it is polled every 100 ms
                // until a matching line shows up or the time runs out.
                if (lines.Length > 0 || sw.ElapsedMilliseconds >= waitMs) return lines;
                Thread.Sleep(100);
            } while (true);
        }

        private void AssertKeepsRunning()
        {
            // A check that decides not to update leaves the timer enabled, the web host not
            // closed, and the updater not started.
            Assert.True(timer.Enabled);
            Assert.NotEqual(CommunicationState.Closed, webHost.State);
            Assert.Empty(UpdaterCalls(0));
        }

        [Fact]
        public void NewerVersion_AllCompaniesAtMinimum_DownloadsSetup_AsksScmToQuit_StartsUpdater_AndStops()
        {
            // Offers a version above HostVersion, with both companies at or above the minimum.
            Offer("20991231", "1.0.432");
            Companies("000100001000", "000100000432");
            // ObbeRixSCM stand-in for this test: quits when the exit file appears.
            string scmExe = Path.Combine(dir, "ObbeRixSCM");
            // Copies /bin/sh to a file named ObbeRixSCM in the store folder, so the process
            // started next runs a shell under that name.
            Process.Start("cp", string.Format("/bin/sh \"{0}\"", scmExe)).WaitForExit();
            // The script loops until the exit file appears, so the process ends only if the check
            // creates that file.
            scm = Process.Start(new ProcessStartInfo(scmExe, string.Format("-c 'while [ ! -e \"{0}\" ]; do sleep 0.1; done'", ExitFile)) { UseShellExecute = false });

            RunCheck(StartUpdates());

            // The download must keep both the bytes and the UTC modification time of the offered
            // file.
            Assert.Equal(SetupBytes, File.ReadAllBytes(setup));
            Assert.Equal(SetupDate, File.GetLastWriteTimeUtc(setup));
            Assert.True(File.Exists(ExitFile));
            Assert.True(scm.WaitForExit(10000));
            string[] calls = UpdaterCalls(15000);
            Assert.Single(calls);
            // The log line must end with the product name, setup path, file size and two more
            // fields, all separated by tabs.
            Assert.EndsWith(string.Join("\t", "VeWebService", setup, SetupBytes.Length.ToString(), "30", "3"), calls[0]);
            Assert.Equal(CommunicationState.Closed, webHost.State);
            Assert.False(timer.Enabled);
        }

        [Fact]
        public void SameVersionOffered_DownloadsNothing_AndKeepsRunning()
        {
            // Offering the version the host already has must lead to no download at all.
            Offer(HostVersion, "1.0.432");
            Companies("000100001000", "000100000432");
            // An exit file left over from before must be removed by the check.
            Directory.CreateDirectory(Path.GetDirectoryName(ExitFile));
            File.WriteAllText(ExitFile, "");

            RunCheck(StartUpdates());

            Assert.False(File.Exists(ExitFile));
            Assert.False(File.Exists(setup));
            AssertKeepsRunning();
        }

        [Fact]
        public void CompanyBelowMinimumVersion_DoesNotStartTheUpdate_AndKeepsRunning()
        {
            Offer("20991231", "1.0.432");
            // The second company's version is below the minimum, so the check must stop before it
            // creates the exit file.
            Companies("000100000500", "000100000099");

            RunCheck(StartUpdates());

            Assert.False(File.Exists(ExitFile));
            AssertKeepsRunning();
        }

        [Fact]
        public void CompanyDatabaseUnreadable_DoesNotStartTheUpdate_AndKeepsRunning()
        {
            Offer("20991231", "1.0.432");
            Companies("000100001000", "000100000432");

            // Company 0003 has no Verba0003 database, so its version cannot be read and the update
            // must not start.
            RunCheck(StartUpdates(), "0003"); // no database Verba0003

            AssertKeepsRunning();
        }

        /// <summary>
        /// OnStart opens the service and leaves the update check to run on its own (here against a
        /// server that never answers); a second host on the same port fails to start and logs why.
        /// </summary>
        [Fact]
        public void OnStart_DoesNotWaitForTheUpdateCheck_AndFailsWhenThePortIsTaken()
        {
            // A listener that accepts connections but never answers, so the update check's request
            // hangs.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            ServiceConfig conf = new ServiceConfig();
            conf.ServerPort = FreePort();
            conf.JalridorURL = string.Format("http://127.0.0.1:{0}/downloads", ((IPEndPoint)silent.LocalEndpoint).Port);
            conf.SaveConfig();
            Type hostType = Assembly.Load("ObbeRixHost").GetType("ObbeRixHost.ObbeRixHost", true);
            BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic;
            // Two hosts built from the same saved config ask for the same ServerPort.
            object first = Activator.CreateInstance(hostType, true), second = Activator.CreateInstance(hostType, true);
            string log = Path.Combine(dir, "ObbeRix", MainMod.EventLogAppKey + ".log");

            Stopwatch sw = Stopwatch.StartNew();
            hostType.GetMethod("OnStart", f).Invoke(first, new object[] { new string[0] });
            // The first OnStart must return, and it must take between 10 and 15 seconds.
            Assert.InRange(sw.ElapsedMilliseconds, 10000, 15000);
            // The second host's port is already taken by the first, so its OnStart must throw and
            // log the failure under "OnStart.Open".
            Assert.ThrowsAny<Exception>(() => hostType.GetMethod("OnStart", f).Invoke(second, new object[] { new string[0] }));
            Assert.Contains("OnStart.Open", File.ReadAllText(log));

            silent.Stop();
            // After the silent listener stops, waits up to 10 seconds (100 steps of 100 ms) for
            // the check to log its failure before stopping the first host.
            for (int i = 0; i < 100 && !File.ReadAllText(log).Contains("Update.GetServiceVersion"); i++) Thread.Sleep(100);
            hostType.GetMethod("OnStop", f).Invoke(first, null);
        }

        [Fact]
        public void UpdatesServerDown_LogsTheError_AndKeepsRunning()
        {
            // Nothing listens on a freshly freed port, so fetching the offered version fails.
            RunCheck(FreePort());

            Assert.Contains("Update.GetServiceVersion", File.ReadAllText(Path.Combine(dir, "ObbeRix", MainMod.EventLogAppKey + ".log")));
            Assert.False(File.Exists(setup));
            AssertKeepsRunning();
        }
    }
}
