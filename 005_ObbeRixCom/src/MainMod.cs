using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace ObbeRixCom
{
    /// <summary>
    /// Helpers shared by the service (004), its host (006) and the configuration program (007).
    /// </summary>
    public static partial class MainMod
    {
        /// <summary>Key of the Blowfish encryption of the password kept in the config store.</summary>
        public const string benc = "ObbeRixCfg#2023";
        public const string EventLogAppKey = "ObbeRix";
        /// <summary>Written in the config folder by the host to ask ObbeRixSCM to quit.</summary>
        public const string SCMExitFileName = "ObbeRixSCM.exit";

        /// <summary>
        /// Maps an api_key to its company in the config store. An unknown key leaves the
        /// values untouched, so ExeVersion stays empty.
        /// </summary>
        public static void getConfig(string api_key, ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion)
        {
            api_key = checkString(api_key, true);
            if (api_key.Length == 0) { return; }
            ServiceConfig conf = new ServiceConfig();
            foreach (Empresa emp in conf.Empresas)
            {
                if (emp.APIKey.Equals(api_key))
                {
                    StoreId = emp.Codigo;
                    DbPath = getConfigPath(Path.Combine("ObbeRix", "Verba" + emp.Codigo));
                    MasterLogo = Path.Combine(DbPath, "Logo.jpg");
                    ExeVersion = typeof(MainMod).Assembly.GetName().Version.ToString();
                    return;
                }
            }
        }

        /// <summary>
        /// Folder of the program's files, created when missing. Under the common application
        /// data folder, or under OBBERIX_CONFIG_DIR when that is set.
        /// </summary>
        public static string getConfigPath(string name)
        {
            string root = Environment.GetEnvironmentVariable("OBBERIX_CONFIG_DIR");
            if (string.IsNullOrEmpty(root)) { root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
            string path = Path.Combine(root, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string getSQLiteConnectionstr(string path)
        {
            return string.Format("Data Source={0}", path);
        }

        public static string getConfigPrinter()
        {
            return new ServiceConfig().Printer;
        }

        /// <summary>Base address of the service, as the host opens it.</summary>
        public static string getServerHttpPath()
        {
            ServiceConfig conf = new ServiceConfig();
            string address = conf.ServerAddress.Trim().Length > 0 ? conf.ServerAddress.Trim() : Environment.MachineName;
            return string.Format("http://{0}:{1}", address, conf.ServerPort);
        }

        public static string ConnStrManual(string Server, string Database, string Login, string Password)
        {
            return string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3}", Server, Database, Login, Password);
        }

        public static string checkString(string value, bool trim = false)
        {
            if (value == null) { return ""; }
            return trim ? value.Trim() : value;
        }

        /// <summary>Pads value on the left with chr up to len characters.</summary>
        public static string Zerar(string value, int len, string chr)
        {
            StringBuilder sb = new StringBuilder(checkString(value));
            while (sb.Length < len) { sb.Insert(0, chr); }
            return sb.ToString();
        }

        public static int drint(object value)
        {
            if (value == null || value is DBNull) { return 0; }
            try { return Convert.ToInt32(value, CultureInfo.InvariantCulture); } catch { return 0; }
        }

        public static decimal drdecimal(object value)
        {
            if (value == null || value is DBNull) { return 0; }
            if (value is string) { return ProcessDecimalFromRequest((string)value); }
            try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); } catch { return 0; }
        }

        /// <summary>A number as the request sends it, with a point or a comma; anything else is 0.</summary>
        public static decimal ProcessDecimalFromRequest(string value)
        {
            decimal result;
            value = checkString(value, true).Replace(",", ".");
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>"yyyy-mm-dd" of the back office to "dd/mm/yyyy"; other text gives "".</summary>
        public static string ConvertFromVBDate(string value)
        {
            value = checkString(value, true);
            if (value.Length < 10) { return ""; }
            return string.Format("{0}/{1}/{2}", value.Substring(8, 2), value.Substring(5, 2), value.Substring(0, 4));
        }

        public static string FDNum(double value, int decimals)
        {
            return value.ToString("F" + decimals, CultureInfo.InvariantCulture);
        }

        public static int BoolToInt(bool value)
        {
            return value ? 1 : 0;
        }

        public static bool IntToBool(int value)
        {
            return value != 0;
        }

        public static string BlowfishEncrypt(string plain, string key)
        {
            byte[] data = Blowfish(true, Encoding.UTF8.GetBytes(checkString(plain)), key);
            return Convert.ToBase64String(data);
        }

        /// <summary>Empty or unreadable text gives "".</summary>
        public static string BlowfishDecrypt(string cipher, string key)
        {
            try
            {
                return Encoding.UTF8.GetString(Blowfish(false, Convert.FromBase64String(checkString(cipher)), key));
            }
            catch
            {
                return "";
            }
        }

        private static byte[] Blowfish(bool encrypt, byte[] data, string key)
        {
            PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new BlowfishEngine(), new Pkcs7Padding());
            cipher.Init(encrypt, new KeyParameter(Encoding.UTF8.GetBytes(key)));
            return cipher.DoFinal(data);
        }

        /// <summary>
        /// The system event log where there is one; under Mono, which has none, the line goes to
        /// ObbeRix.log in the config folder.
        /// </summary>
        public static void WriteEventLog(Exception ex, string AppKey, string Section, string Method, EventLogEntryType type)
        {
            string text = string.Format("{0} {1} {2}.{3}: {4}", DateTime.Now.ToString("s"), type, Section, Method, ex == null ? "" : ex.Message);
            try
            {
                if (Type.GetType("Mono.Runtime") == null)
                {
                    EventLog.WriteEntry(AppKey, text, type);
                    return;
                }
            }
            catch { }
            try { File.AppendAllText(Path.Combine(getConfigPath("ObbeRix"), AppKey + ".log"), text + Environment.NewLine); } catch { }
        }
    }
}
