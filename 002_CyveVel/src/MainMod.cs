using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace CyveVel
{
    /// <summary>
    /// Helpers of 002. What ObbeRixCom.MainMod already does is handed on to it.
    /// </summary>
    public static partial class MainMod
    {
        public static string ConnStrManual(string Server, string Database, string Login, string Password)
        {
            return ObbeRixCom.MainMod.ConnStrManual(Server, Database, Login, Password);
        }

        public static int drint(object value)
        {
            return ObbeRixCom.MainMod.drint(value);
        }

        public static void WriteEventLog(Exception ex, string AppKey, string Section, string Method, EventLogEntryType type)
        {
            ObbeRixCom.MainMod.WriteEventLog(ex, AppKey, Section, Method, type);
        }

        /// <summary>null, DBNull, "" and text that is no number give 0.</summary>
        public static double drdouble(object value)
        {
            if (value == null || value is DBNull) { return 0; }
            try { return Convert.ToDouble(value, CultureInfo.InvariantCulture); } catch { return 0; }
        }

        /// <summary>Leaves the company database, so the pooled connection holds it no longer.</summary>
        public static void UseMaster(SqlConnection conn)
        {
            using (SqlCommand cmd = new SqlCommand("use master", conn)) { cmd.ExecuteNonQuery(); }
        }

        public static string File2Base64(string path)
        {
            return Convert.ToBase64String(File.ReadAllBytes(path));
        }
    }
}
