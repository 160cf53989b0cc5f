// Part of the SQL Server stand-in (see Program.cs): the SQLite engine that holds each database,
// called through its C interface (Debian's libsqlite3), which gives what the TDS side needs and
// an ADO.NET provider hides: each column's declared type, each value's storage class, and the
// statements of a batch one by one.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SqlServerStandIn
{
    internal static class Native
    {
        private const string Lib = "libsqlite3.so.0";
        public const int SQLITE_OK = 0, SQLITE_ROW = 100, SQLITE_DONE = 101;
        public const int SQLITE_INTEGER = 1, SQLITE_FLOAT = 2, SQLITE_TEXT = 3, SQLITE_BLOB = 4, SQLITE_NULL = 5;
        public static readonly IntPtr TRANSIENT = new IntPtr(-1);

        [DllImport(Lib)] public static extern int sqlite3_open_v2(byte[] filename, out IntPtr db, int flags, IntPtr vfs);
        [DllImport(Lib)] public static extern int sqlite3_close_v2(IntPtr db);
        [DllImport(Lib)] public static extern int sqlite3_busy_timeout(IntPtr db, int ms);
        [DllImport(Lib)] public static extern int sqlite3_prepare_v2(IntPtr db, IntPtr sql, int nByte, out IntPtr stmt, out IntPtr tail);
        [DllImport(Lib)] public static extern int sqlite3_step(IntPtr stmt);
        [DllImport(Lib)] public static extern int sqlite3_finalize(IntPtr stmt);
        [DllImport(Lib)] public static extern int sqlite3_changes(IntPtr db);
        [DllImport(Lib)] public static extern IntPtr sqlite3_errmsg(IntPtr db);
        [DllImport(Lib)] public static extern int sqlite3_column_count(IntPtr stmt);
        [DllImport(Lib)] public static extern IntPtr sqlite3_column_name(IntPtr stmt, int i);
        [DllImport(Lib)] public static extern IntPtr sqlite3_column_decltype(IntPtr stmt, int i);
        [DllImport(Lib)] public static extern int sqlite3_column_type(IntPtr stmt, int i);
        [DllImport(Lib)] public static extern long sqlite3_column_int64(IntPtr stmt, int i);
        [DllImport(Lib)] public static extern double sqlite3_column_double(IntPtr stmt, int i);
        [DllImport(Lib)] public static extern IntPtr sqlite3_column_text(IntPtr stmt, int i);
        [DllImport(Lib)] public static extern IntPtr sqlite3_column_blob(IntPtr stmt, int i);
        [DllImport(Lib)] public static extern int sqlite3_column_bytes(IntPtr stmt, int i);
        [DllImport(Lib)] public static extern int sqlite3_bind_parameter_count(IntPtr stmt);
        [DllImport(Lib)] public static extern IntPtr sqlite3_bind_parameter_name(IntPtr stmt, int i);
        [DllImport(Lib)] public static extern int sqlite3_bind_null(IntPtr stmt, int i);
        [DllImport(Lib)] public static extern int sqlite3_bind_int64(IntPtr stmt, int i, long v);
        [DllImport(Lib)] public static extern int sqlite3_bind_double(IntPtr stmt, int i, double v);
        [DllImport(Lib)] public static extern int sqlite3_bind_text(IntPtr stmt, int i, byte[] v, int n, IntPtr destructor);
        [DllImport(Lib)] public static extern int sqlite3_bind_blob(IntPtr stmt, int i, byte[] v, int n, IntPtr destructor);

        public static string Utf8(IntPtr p)
        {
            if (p == IntPtr.Zero) return null;
            int n = 0;
            while (Marshal.ReadByte(p, n) != 0) n++;
            byte[] b = new byte[n];
            Marshal.Copy(p, b, 0, n);
            return Encoding.UTF8.GetString(b);
        }
    }

    /// <summary>An error raised by the engine, carried to the client as a TDS ERROR token.</summary>
    internal class SqlError : Exception
    {
        public int Number;
        public byte Class;
        public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
    }

    /// <summary>One result of one statement: columns (name, declared type), rows, rows changed.</summary>
    internal class StatementResult
    {
        public List<string> Names = new List<string>();
        public List<string> DeclTypes = new List<string>();
        public List<object[]> Rows = new List<object[]>();
        public bool HasColumns;
        public int RowsAffected = -1;
        public string Sql;
    }

    /// <summary>One open SQLite database file (or an in-memory one for master).</summary>
    internal class SqliteDb : IDisposable
    {
        private IntPtr db;

        public SqliteDb(string file)
        {
            // SQLITE_OPEN_READWRITE | SQLITE_OPEN_CREATE | SQLITE_OPEN_FULLMUTEX
            int rc = Native.sqlite3_open_v2(Encoding.UTF8.GetBytes(file + "\0"), out db, 0x2 | 0x4 | 0x10000, IntPtr.Zero);
            if (rc != Native.SQLITE_OK) throw new SqlError(4060, "Cannot open database file " + file);
            // A locked file makes a statement fail after five seconds, while SQL Server by default
            // waits on a lock without limit.
            Native.sqlite3_busy_timeout(db, 5000);
        }

        public void Dispose()
        {
            if (db != IntPtr.Zero) { Native.sqlite3_close_v2(db); db = IntPtr.Zero; }
        }

        private string ErrMsg() { return Native.sqlite3_errmsg(db) == IntPtr.Zero ? "" : Native.Utf8(Native.sqlite3_errmsg(db)); }

        /// <summary>Engine message → error number the client sees (SQL Server's numbers where one fits).</summary>
        private SqlError Error()
        {
            string m = ErrMsg();
            // Messages not matched below get 50000, where SQL Server would raise its own specific
            // number.
            int n = 50000;
            if (m.StartsWith("no such table")) n = 208;
            else if (m.StartsWith("no such column")) n = 207;
            else if (m.StartsWith("UNIQUE constraint")) n = 2627;
            else if (m.StartsWith("NOT NULL constraint")) n = 515;
            else if (m.Contains("syntax error")) n = 102;
            return new SqlError(n, m);
        }

        /// <summary>
        /// Runs every statement of sql (SQLite dialect) in turn, binding @names from args (keys
        /// lower-case without '@'), and returns one result per statement.
        /// </summary>
        public List<StatementResult> Execute(string sql, IDictionary<string, object> args)
        {
            List<StatementResult> results = new List<StatementResult>();
            byte[] bytes = Encoding.UTF8.GetBytes(sql + "\0");
            GCHandle h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                IntPtr start = h.AddrOfPinnedObject();
                IntPtr p = start;
                int total = bytes.Length - 1;
                while (true)
                {
                    int used = (int)(p.ToInt64() - start.ToInt64());
                    if (used >= total) break;
                    IntPtr stmt, tail;
                    // An error in any statement ends the whole batch and drops the results already
                    // gathered, while SQL Server carries on after many statement-level errors such
                    // as a duplicate key.
                    if (Native.sqlite3_prepare_v2(db, p, total - used, out stmt, out tail) != Native.SQLITE_OK)
                        throw Error();
                    string text = Encoding.UTF8.GetString(bytes, used, (int)(tail.ToInt64() - p.ToInt64())).Trim();
                    p = tail;
                    if (stmt == IntPtr.Zero) continue; // only blanks or comments left
                    try
                    {
                        results.Add(Run(stmt, text, args));
                    }
                    finally { Native.sqlite3_finalize(stmt); }
                }
            }
            finally { h.Free(); }
            return results;
        }

        private StatementResult Run(IntPtr stmt, string text, IDictionary<string, object> args)
        {
            StatementResult r = new StatementResult { Sql = text };
            int np = Native.sqlite3_bind_parameter_count(stmt);
            for (int i = 1; i <= np; i++)
            {
                string name = Native.Utf8(Native.sqlite3_bind_parameter_name(stmt, i)) ?? "";
                string key = name.TrimStart('@', ':', '$').ToLowerInvariant();
                object v;
                if (args == null || !args.TryGetValue(key, out v))
                    throw new SqlError(137, string.Format("Must declare the scalar variable \"@{0}\".", name.TrimStart('@', ':', '$')), 15);
                Bind(stmt, i, v);
            }
            int nc = Native.sqlite3_column_count(stmt);
            r.HasColumns = nc > 0;
            for (int i = 0; i < nc; i++)
            {
                r.Names.Add(Native.Utf8(Native.sqlite3_column_name(stmt, i)) ?? "");
                r.DeclTypes.Add(Native.Utf8(Native.sqlite3_column_decltype(stmt, i)));
            }
            while (true)
            {
                int rc = Native.sqlite3_step(stmt);
                if (rc == Native.SQLITE_DONE) break;
                if (rc != Native.SQLITE_ROW) throw Error();
                if (nc == 0) continue;
                object[] row = new object[nc];
                for (int i = 0; i < nc; i++) row[i] = Column(stmt, i);
                r.Rows.Add(row);
            }
            string first = text.TrimStart('(', ' ', '\t', '\r', '\n');
            int sp = 0;
            while (sp < first.Length && char.IsLetter(first[sp])) sp++;
            string verb = first.Substring(0, sp).ToUpperInvariant();
            // Only these four verbs get a count, so a SELECT keeps -1, whereas SQL Server also
            // counts the rows a SELECT returns.
            if (!r.HasColumns && (verb == "INSERT" || verb == "UPDATE" || verb == "DELETE" || verb == "REPLACE"))
                r.RowsAffected = Native.sqlite3_changes(db);
            return r;
        }

        private static object Column(IntPtr stmt, int i)
        {
            switch (Native.sqlite3_column_type(stmt, i))
            {
                case Native.SQLITE_INTEGER: return Native.sqlite3_column_int64(stmt, i);
                case Native.SQLITE_FLOAT: return Native.sqlite3_column_double(stmt, i);
                case Native.SQLITE_TEXT:
                    {
                        IntPtr t = Native.sqlite3_column_text(stmt, i);
                        int n = Native.sqlite3_column_bytes(stmt, i);
                        byte[] b = new byte[n];
                        if (n > 0) Marshal.Copy(t, b, 0, n);
                        return Encoding.UTF8.GetString(b);
                    }
                case Native.SQLITE_BLOB:
                    {
                        IntPtr t = Native.sqlite3_column_blob(stmt, i);
                        int n = Native.sqlite3_column_bytes(stmt, i);
                        byte[] b = new byte[n];
                        if (n > 0) Marshal.Copy(t, b, 0, n);
                        return b;
                    }
                default: return null;
            }
        }

        private static void Bind(IntPtr stmt, int i, object v)
        {
            if (v == null || v is DBNull) { Native.sqlite3_bind_null(stmt, i); return; }
            if (v is bool) { Native.sqlite3_bind_int64(stmt, i, (bool)v ? 1 : 0); return; }
            if (v is byte || v is short || v is int || v is long) { Native.sqlite3_bind_int64(stmt, i, Convert.ToInt64(v)); return; }
            // A decimal becomes a double, so digits beyond about fifteen are lost, unlike SQL
            // Server's exact decimal.
            if (v is decimal || v is double || v is float) { Native.sqlite3_bind_double(stmt, i, Convert.ToDouble(v)); return; }
            if (v is byte[]) { byte[] b = (byte[])v; Native.sqlite3_bind_blob(stmt, i, b, b.Length, Native.TRANSIENT); return; }
            string s = v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            byte[] u = Encoding.UTF8.GetBytes(s);
            Native.sqlite3_bind_text(stmt, i, u, u.Length, Native.TRANSIENT);
        }

        /// <summary>Declared type of every column of every table: table (lower) → column (lower) → type.</summary>
        public Dictionary<string, Dictionary<string, string>> Schema()
        {
            Dictionary<string, Dictionary<string, string>> s = new Dictionary<string, Dictionary<string, string>>();
            foreach (object[] t in Execute("select name from sqlite_master where type in ('table','view')", null)[0].Rows)
            {
                string table = (string)t[0];
                Dictionary<string, string> cols = new Dictionary<string, string>();
                foreach (object[] c in Execute("pragma table_info(\"" + table.Replace("\"", "\"\"") + "\")", null)[0].Rows)
                    cols[((string)c[1]).ToLowerInvariant()] = (c[2] as string ?? "").ToLowerInvariant();
                s[table.ToLowerInvariant()] = cols;
            }
            return s;
        }
    }
}
