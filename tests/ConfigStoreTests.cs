/*
 * Tests that ServiceConfig keeps its settings and companies in an SQLite store under the folder
 * named by OBBERIX_CONFIG_DIR, and that MainMod.getConfig finds a company by its API key. Each
 * test first calls TestConfig.NewStore, then builds a ServiceConfig, changes it and calls
 * SaveConfig. A second ServiceConfig, or getConfig, then reads back what was saved.
 */
using System;
using System.IO;
using ObbeRixCom;
using Xunit;

namespace ObbeRix.Tests
{
    /// <summary>Tests that use the config store share one folder, so they run one at a time.</summary>
    [CollectionDefinition("config store", DisableParallelization = true)]
    public class ConfigStoreCollection { }

    public static class TestConfig
    {
        /// <summary>Points the program's config folder at an empty temporary one.</summary>
        public static string NewStore()
        {
            // The GUID makes the folder name unique, so each call gives a folder nothing has
            // written to yet; it is not created here, and the assert that follows NewStore shows
            // that ServiceConfig creates it.
            string dir = Path.Combine(Path.GetTempPath(), "obberix-tests-" + Guid.NewGuid().ToString("N"));
            // An environment variable is shared by the whole process, so a test running in
            // parallel would move the store under this one.
            Environment.SetEnvironmentVariable("OBBERIX_CONFIG_DIR", dir);
            return dir;
        }
    }

    [Collection("config store")]
    public class ConfigStoreTests
    {
        [Fact]
        public void SaveConfig_IsReadBackByANewServiceConfig()
        {
            string dir = TestConfig.NewStore();
            ServiceConfig conf = new ServiceConfig();
            Assert.True(File.Exists(Path.Combine(dir, "ObbeRix", "ObbeRix.db")));
            // A store that has never been saved reads as not configured and gives the default port
            // 8900.
            Assert.False(conf.PassaConfig);
            Assert.Equal(8900, conf.ServerPort);

            conf.Server = "127.0.0.1,14330"; conf.Login = "sa"; conf.Password = "segredo";
            conf.ServerPort = 8911; conf.Printer = "PDF"; conf.ServerAddress = "localhost";
            conf.JalridorURL = "http://127.0.0.1:8912/downloads";
            conf.Empresas.Add(new Empresa("0001", "ACC1", "Empresa Um", "key-1"));
            conf.Empresas.Add(new Empresa("0002", "ACC2", "Empresa Dois", "key-2"));
            conf.SaveConfig();

            // A new instance finds the store through the same variable, so these asserts show what
            // was written to the file, not what the first instance still holds in memory.
            ServiceConfig back = new ServiceConfig();
            Assert.True(back.PassaConfig);
            Assert.Equal("127.0.0.1,14330", back.Server);
            Assert.Equal("sa", back.Login);
            Assert.Equal("segredo", back.Password);
            using (var cn = new System.Data.SQLite.SQLiteConnection(back.ConnectionString))
            {
                cn.Open();
                var cmd = cn.CreateCommand();
                // ServiceConfig gives the password back as typed, but the Configura table does not
                // hold it in that form.
                cmd.CommandText = "Select Password from Configura";
                Assert.NotEqual("segredo", cmd.ExecuteScalar().ToString());
            }
            Assert.Equal(8911, back.ServerPort);
            Assert.Equal("PDF", back.Printer);
            Assert.Equal("localhost", back.ServerAddress);
            // The URL comes back with a trailing slash added to what was set.
            Assert.Equal("http://127.0.0.1:8912/downloads/", back.JalridorURL);
            Assert.Equal(2, back.Empresas.Count);
            Assert.Equal(new[] { "0002", "ACC2", "Empresa Dois", "key-2" },
                new[] { back.Empresas[1].Codigo, back.Empresas[1].AccountID, back.Empresas[1].Descricao, back.Empresas[1].APIKey });
        }

        [Fact]
        public void GetConfig_KnownKeyGivesItsCompany_UnknownKeyLeavesExeVersionEmpty()
        {
            TestConfig.NewStore();
            ServiceConfig conf = new ServiceConfig();
            conf.Empresas.Add(new Empresa("0001", "ACC1", "Empresa Um", "key-1"));
            // This company has an empty API key, so the loop's "" key checks that an empty key
            // does not match it.
            conf.Empresas.Add(new Empresa("0002", "ACC2", "Empresa Dois", ""));
            conf.SaveConfig();

            string storeId = "", dbPath = "", logo = "", exeVersion = "";
            MainMod.getConfig("key-1", ref storeId, ref dbPath, ref logo, ref exeVersion);
            Assert.Equal("0001", storeId);
            Assert.True(Directory.Exists(dbPath));
            Assert.NotEqual("", exeVersion.Trim());

            foreach (string key in new[] { "key-9", "", null })
            {
                // Both outputs are reset before each call, so a value left by an earlier call
                // cannot pass the asserts.
                storeId = ""; exeVersion = "";
                MainMod.getConfig(key, ref storeId, ref dbPath, ref logo, ref exeVersion);
                Assert.Equal("", exeVersion);
                Assert.Equal("", storeId);
            }
        }
    }
}
