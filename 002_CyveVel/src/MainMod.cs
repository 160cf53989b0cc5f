using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;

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

        /// <summary>Writes a blob (byte[]) to a file; null or DBNull gives an empty file.</summary>
        public static void BlobToFile(object blob, string path)
        {
            File.WriteAllBytes(path, blob as byte[] ?? new byte[0]);
        }

        /// <summary>Writes a gzip-compressed blob (as cSign stores it, Zip 1) to a file, uncompressed.</summary>
        public static void BlobZippedToFile(object blob, string path)
        {
            using (GZipStream gz = new GZipStream(new MemoryStream(blob as byte[] ?? new byte[0]), CompressionMode.Decompress))
            using (FileStream fs = File.Create(path))
            {
                gz.CopyTo(fs);
            }
        }
    }
}
