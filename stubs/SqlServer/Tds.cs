// Part of the SQL Server stand-in (see Program.cs): the TDS 7.4 side, as Mono's System.Data.SqlClient
// (the corefx one, managed SNI over TCP) speaks it: PRELOGIN (no encryption), LOGIN7, SQL batches,
// RPC (sp_executesql with typed parameters), attention; answers with LOGINACK, ENVCHANGE,
// COLMETADATA, ROW, DONE/DONEINPROC/DONEPROC, RETURNSTATUS and ERROR tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    internal class TdsServer
    {
        private readonly TcpListener listener;
        public readonly string DataDir;
        public readonly string Password;

        public TdsServer(int port, string dataDir, string password)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            DataDir = dataDir; Password = password;
        }

        public int Start()
        {
            listener.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Run()
        {
            while (true)
            {
                TcpClient c = listener.AcceptTcpClient();
                Thread th = new Thread(() => new TdsSession(this, c).Run()) { IsBackground = true };
                th.Start();
            }
        }

        /// <summary>Database names: master and the system ones, then one per .db file in the data folder.</summary>
        public List<string> Databases()
        {
            List<string> l = new List<string> { "master", "tempdb", "model", "msdb" };
            foreach (string f in Directory.GetFiles(DataDir, "*.db").Where(x => x.EndsWith(".db", StringComparison.OrdinalIgnoreCase)).OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                l.Add(Path.GetFileNameWithoutExtension(f));
            return l;
        }

        /// <summary>The file of a database, found whatever the case of its name; null if there is none.</summary>
        public string DatabaseFile(string name)
        {
            foreach (string f in Directory.GetFiles(DataDir, "*.db"))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }
    }

    internal enum ColKind { Str, Bin, Int, Bit, Dec, Float, Date }

    internal class TdsSession
    {
        private const byte PKT_BATCH = 1, PKT_RPC = 3, PKT_REPLY = 4, PKT_ATTENTION = 6, PKT_LOGIN7 = 16, PKT_PRELOGIN = 18;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        private static readonly Encoding Ansi = GetAnsi();

        private readonly TdsServer server;
        private readonly TcpClient client;
        private readonly NetworkStream ns;
        private SqliteDb db;
        private string dbName = "master", loginDb = "master";
        private bool reset;
        private int packetSize = 4096;
        private Dictionary<string, Dictionary<string, string>> schema;

        private static Encoding GetAnsi()
        {
            try { return Encoding.GetEncoding(1252); } catch (Exception) { return Encoding.GetEncoding(28591); }
        }

        public TdsSession(TdsServer server, TcpClient client)
        {
            this.server = server; this.client = client; ns = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] msg;
                while ((msg = ReadMessage(out type)) != null)
                {
                    // A pooled connection handed out again: back to the login's database, as the server does.
                    if (reset && !dbName.Equals(loginDb, StringComparison.OrdinalIgnoreCase)) Use(loginDb);
                    switch (type)
                    {
                        case PKT_PRELOGIN: PreLogin(); break;
                        case PKT_LOGIN7: Login(msg); break;
                        case PKT_BATCH: Batch(msg); break;
                        case PKT_RPC: Rpc(msg); break;
                        case PKT_ATTENTION: { TdsWriter w = new TdsWriter(); w.Done(0xFD, 0x20, 0, 0); Send(w); break; }
                        default:
                            {
                                TdsWriter w = new TdsWriter();
                                w.Error(new SqlError(50000, "The stand-in does not handle TDS message type " + type + "."));
                                w.Done(0xFD, 0x02, 0, 0);
                                Send(w); break;
                            }
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            finally
            {
                if (db != null) db.Dispose();
                client.Close();
            }
        }

        private bool ReadFull(byte[] b, int n)
        {
            int off = 0;
            while (off < n)
            {
                int r = ns.Read(b, off, n - off);
                if (r <= 0) return false;
                off += r;
            }
            return true;
        }

        private byte[] ReadMessage(out byte type)
        {
            type = 0;
            MemoryStream m = new MemoryStream();
            byte[] h = new byte[8];
            while (true)
            {
                if (!ReadFull(h, 8)) return null;
                type = h[0];
                if (m.Length == 0) reset = (h[1] & 0x18) != 0;
                int len = (h[2] << 8) | h[3];
                byte[] body = new byte[len - 8];
                if (!ReadFull(body, body.Length)) return null;
                m.Write(body, 0, body.Length);
                if ((h[1] & 1) != 0) return m.ToArray();
            }
        }

        private void Send(TdsWriter w)
        {
            byte[] data = w.ToArray();
            // Reply packets are capped at 4096 bytes even when the login asked for a larger size,
            // and that larger size is still echoed in the packet-size ENVCHANGE; a real server
            // splits replies at the negotiated size.
            int max = Math.Min(packetSize, 4096) - 8;
            int off = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - off);
                byte[] p = new byte[n + 8];
                p[0] = PKT_REPLY;
                p[1] = (byte)(off + n >= data.Length ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
                p[6] = id++;
                Buffer.BlockCopy(data, off, p, 8, n);
                ns.Write(p, 0, p.Length);
                off += n;
            } while (off < data.Length);
        }

        private void PreLogin()
        {
            // VERSION 15.0.2000, ENCRYPTION = not supported, INSTOPT ok, THREADID empty, MARS off.
            byte[][] opts = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            // The client's own PRELOGIN options are never read, so ENCRYPT_NOT_SUP is sent
            // whatever encryption it requested; a real server looks at that request and answers
            // according to its configuration.
            byte[] tokens = { 0, 1, 2, 3, 4 };
            TdsWriter w = new TdsWriter();
            int off = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                w.Byte(tokens[i]); w.Byte((byte)(off >> 8)); w.Byte((byte)off);
                w.Byte((byte)(opts[i].Length >> 8)); w.Byte((byte)opts[i].Length);
                off += opts[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] o in opts) w.Bytes(o);
            Send(w);
        }

        private static string LoginString(byte[] m, int at, bool password = false)
        {
            int off = BitConverter.ToUInt16(m, at), len = BitConverter.ToUInt16(m, at + 2);
            byte[] b = new byte[len * 2];
            Buffer.BlockCopy(m, off, b, 0, b.Length);
            if (password)
                for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)(((x & 0x0F) << 4) | (x >> 4)); }
            return Encoding.Unicode.GetString(b);
        }

        private void Login(byte[] m)
        {
            packetSize = (int)BitConverter.ToUInt32(m, 8);
            string user = LoginString(m, 40), pwd = LoginString(m, 44, true), database = LoginString(m, 68);
            TdsWriter w = new TdsWriter();
            if (server.Password != null && pwd != server.Password)
            {
                w.Error(new SqlError(18456, string.Format("Login failed for user '{0}'.", user), 14));
                w.Done(0xFD, 0x02, 0, 0); Send(w); return;
            }
            if (database.Length == 0) database = "master";
            try { Use(database); loginDb = dbName; }
            catch (SqlError e) { w.Error(e); w.Done(0xFD, 0x02, 0, 0); Send(w); return; }

            w.EnvChange(1, dbName, "master");
            w.Byte(0xE3); w.UShort(1 + 1 + Collation.Length + 1); w.Byte(7); w.Byte((byte)Collation.Length); w.Bytes(Collation); w.Byte(0);
            w.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            byte[] prog = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            w.Byte(0xAD); w.UShort(1 + 4 + 1 + prog.Length + 4);
            w.Byte(1); w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Byte((byte)(prog.Length / 2)); w.Bytes(prog);
            w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            w.Done(0xFD, 0, 0, 0);
            Send(w);
        }

        private void Use(string name)
        {
            SqliteDb next;
            string proper;
            // master is a new in-memory SQLite database on every switch to it, so tables made
            // there vanish on the next USE or when the session ends, unlike the persistent master
            // of a real server.
            if (name.Equals("master", StringComparison.OrdinalIgnoreCase)) { next = new SqliteDb(":memory:"); proper = "master"; }
            else
            {
                string f = server.DatabaseFile(name);
                if (f == null)
                    throw new SqlError(4060, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", name), 11);
                next = new SqliteDb(f); proper = Path.GetFileNameWithoutExtension(f);
            }
            if (db != null) db.Dispose();
            db = next; dbName = proper; schema = null;
        }

        private static int SkipAllHeaders(byte[] m)
        {
            // Only the ALL_HEADERS length is used, to skip the block; the transaction descriptor
            // and any other headers in it are ignored, whereas a real server reads them.
            return (int)BitConverter.ToUInt32(m, 0);
        }

        private void Batch(byte[] m)
        {
            int off = SkipAllHeaders(m);
            string sql = Encoding.Unicode.GetString(m, off, m.Length - off);
            TdsWriter w = new TdsWriter();
            Execute(sql, null, w, false);
            Send(w);
        }

        private void Rpc(byte[] m)
        {
            TdsReader r = new TdsReader(m, SkipAllHeaders(m));
            ushort nameLen = r.UShort();
            string proc;
            // Of the special procedure ids only 10, sp_executesql, is accepted; any other id, such
            // as that of sp_prepexec, gets error 2812 here, though a real server runs it.
            if (nameLen == 0xFFFF) { ushort id = r.UShort(); proc = id == 10 ? "sp_executesql" : "procid " + id; }
            else proc = r.Unicode(nameLen);
            r.UShort(); // option flags
            List<KeyValuePair<string, object>> ps = new List<KeyValuePair<string, object>>();
            // Reading stops at the first batch separator, so only the first RPC of a message runs;
            // a real server executes each RPC in the message. The status flags are skipped, so
            // output parameters never get RETURNVALUE tokens as they would from a real server.
            while (!r.End && m[r.Pos] != 0xFF && m[r.Pos] != 0x80)
            {
                string name = r.Unicode(r.Byte());
                r.Byte(); // status flags
                ps.Add(new KeyValuePair<string, object>(name, r.TypedValue()));
            }
            TdsWriter w = new TdsWriter();
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || ps.Count == 0)
            {
                w.Error(new SqlError(2812, string.Format("Could not find stored procedure '{0}'.", proc)));
                w.Done(0xFE, 0x02, 0, 0);
            }
            else
            {
                Dictionary<string, object> args = new Dictionary<string, object>();
                for (int i = 2; i < ps.Count; i++) args[ps[i].Key.TrimStart('@').ToLowerInvariant()] = ps[i].Value;
                Execute(Convert.ToString(ps[0].Value), args, w, true);
            }
            Send(w);
        }

        private void Execute(string sql, Dictionary<string, object> args, TdsWriter reply, bool rpc)
        {
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            TdsWriter w = new TdsWriter(); // goes out only whole, so an error never follows half a result
            try
            {
                // USE is honoured only when it is the whole batch; a USE inside a longer batch
                // goes to the translator like any other statement, whereas a real server switches
                // databases there too.
                System.Text.RegularExpressions.Match use = System.Text.RegularExpressions.Regex.Match(sql, @"^\s*use\s+\[?([^\]\s;]+)\]?\s*;?\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (use.Success)
                {
                    string old = dbName;
                    Use(use.Groups[1].Value);
                    w.EnvChange(1, dbName, old);
                    w.Done(done, (ushort)(rpc ? 1 : 0), 0, 0);
                    if (rpc) { w.Byte(0x79); w.Int(0); w.Done(0xFE, 0, 0, 0); }
                    reply.Bytes(w.ToArray());
                    return;
                }
                if (schema == null) schema = db.Schema();
                TSql tr = new TSql(schema, args);
                string lite = tr.Translate(sql);
                if (tr.UsesSysdatabases)
                {
                    db.Execute("create temp table if not exists sysdatabases (name text collate nocase, dbid int); delete from temp.sysdatabases", null);
                    List<string> names = server.Databases();
                    for (int i = 0; i < names.Count; i++)
                        db.Execute("insert into temp.sysdatabases values (@n, @i)", new Dictionary<string, object> { { "n", names[i] }, { "i", i + 1 } });
                }
                List<StatementResult> res = db.Execute(lite, args);
                if (res.Any(x => !x.HasColumns && System.Text.RegularExpressions.Regex.IsMatch(x.Sql, @"^\s*(create|alter|drop)\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                    schema = null;
                for (int i = 0; i < res.Count; i++)
                {
                    StatementResult s = res[i];
                    List<string> hints = i < tr.Hints.Count ? tr.Hints[i] : null;
                    if (s.HasColumns)
                    {
                        List<bool> unnamed = i < tr.Unnamed.Count ? tr.Unnamed[i] : null;
                        for (int c = 0; unnamed != null && c < unnamed.Count && c < s.Names.Count; c++)
                            if (unnamed[c]) s.Names[c] = "";
                        WriteResult(w, s, hints);
                        w.Done(done, (ushort)(0x10 | (i < res.Count - 1 || rpc ? 1 : 0)), 0xC1, s.Rows.Count);
                    }
                    else
                        w.Done(done, (ushort)((s.RowsAffected >= 0 ? 0x10 : 0) | (i < res.Count - 1 || rpc ? 1 : 0)), 0xC3, Math.Max(0, s.RowsAffected));
                }
                if (res.Count == 0 && !rpc) w.Done(0xFD, 0, 0, 0);
                if (rpc) { w.Byte(0x79); w.Int(0); w.Done(0xFE, 0, 0, 0); }
                reply.Bytes(w.ToArray());
            }
            catch (Exception ex)
            {
                SqlError e = ex as SqlError ?? new SqlError(50000, ex.Message);
                reply.Error(e);
                // The results gathered in w are dropped here, so an error in any statement
                // discards the rows and counts of every earlier statement of the batch; a real
                // server has already sent those before the error.
                reply.Done(done, (ushort)(0x02 | (rpc ? 1 : 0)), 0, 0);
                if (rpc) { reply.Byte(0x79); reply.Int(0); reply.Done(0xFE, 0x02, 0, 0); }
            }
        }

        private class Col { public ColKind Kind; public int Size; public byte Precision, Scale; }

        private static Col FromDecl(string decl)
        {
            if (decl == null) return null;
            string d = decl.ToLowerInvariant();
            if (d.Contains("char") || d.Contains("text") || d.Contains("clob") || d.Contains("uniqueidentifier")) return new Col { Kind = ColKind.Str };
            if (d.Contains("binary") || d.Contains("blob") || d.Contains("image")) return new Col { Kind = ColKind.Bin };
            if (d.StartsWith("bit")) return new Col { Kind = ColKind.Bit };
            if (d.StartsWith("bigint")) return new Col { Kind = ColKind.Int, Size = 8 };
            if (d.StartsWith("smallint")) return new Col { Kind = ColKind.Int, Size = 2 };
            if (d.StartsWith("tinyint")) return new Col { Kind = ColKind.Int, Size = 1 };
            if (d.Contains("int")) return new Col { Kind = ColKind.Int, Size = 4 };
            if (d.Contains("date") || d.Contains("time")) return new Col { Kind = ColKind.Date };
            if (d.Contains("float") || d.Contains("real") || d.Contains("double")) return new Col { Kind = ColKind.Float };
            if (d.StartsWith("decimal") || d.StartsWith("numeric") || d.Contains("money"))
            {
                byte p = 18, s = 0;
                if (d.Contains("money")) { p = 19; s = 4; }
                int a = d.IndexOf('('), b = d.IndexOf(')');
                if (a > 0 && b > a)
                {
                    string[] ps = d.Substring(a + 1, b - a - 1).Split(',');
                    byte.TryParse(ps[0].Trim(), out p);
                    if (ps.Length > 1) byte.TryParse(ps[1].Trim(), out s);
                }
                return new Col { Kind = ColKind.Dec, Precision = p, Scale = s };
            }
            return null;
        }

        private static bool Fits(Col c, object v)
        {
            if (v == null) return true;
            switch (c.Kind)
            {
                case ColKind.Str: return !(v is byte[]);
                case ColKind.Bin: return v is byte[];
                case ColKind.Int:
                case ColKind.Bit:
                    {
                        if (!(v is long)) return false;
                        long x = (long)v;
                        if (c.Kind == ColKind.Bit) return true;
                        return c.Size == 8 || (c.Size == 4 && x >= int.MinValue && x <= int.MaxValue) || (c.Size == 2 && x >= short.MinValue && x <= short.MaxValue) || (c.Size == 1 && x >= 0 && x <= 255);
                    }
                case ColKind.Dec:
                case ColKind.Float:
                    {
                        if (v is long || v is double) return true;
                        decimal d;
                        return v is string && decimal.TryParse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                    }
                case ColKind.Date:
                    {
                        DateTime d;
                        return v is string && (((string)v).Length == 0 || DateTime.TryParse((string)v, CultureInfo.InvariantCulture, DateTimeStyles.None, out d));
                    }
            }
            return false;
        }

        /// <summary>The TDS type of a result column: its declared type, else the type its SQL gives, else its values'.</summary>
        private static Col Resolve(StatementResult s, int i, string hint)
        {
            foreach (Col c in new[] { FromDecl(s.DeclTypes[i]), FromDecl(hint) })
                if (c != null && s.Rows.All(r => Fits(c, r[i])))
                    return c;
            bool anyStr = false, anyBin = false, anyReal = false, anyInt = false, big = false;
            foreach (object[] r in s.Rows)
            {
                object v = r[i];
                if (v is string) anyStr = true;
                else if (v is byte[]) anyBin = true;
                else if (v is double) anyReal = true;
                else if (v is long) { anyInt = true; if ((long)v > int.MaxValue || (long)v < int.MinValue) big = true; }
            }
            if (anyBin && !anyStr && !anyReal && !anyInt) return new Col { Kind = ColKind.Bin };
            if (anyStr || anyBin || !(anyReal || anyInt)) return new Col { Kind = ColKind.Str };
            if (anyReal) return new Col { Kind = ColKind.Float };
            return new Col { Kind = ColKind.Int, Size = big ? 8 : 4 };
        }

        private void WriteResult(TdsWriter w, StatementResult s, List<string> hints)
        {
            int n = s.Names.Count;
            Col[] cols = new Col[n];
            for (int i = 0; i < n; i++) cols[i] = Resolve(s, i, hints != null && i < hints.Count ? hints[i] : null);
            w.Byte(0x81); w.UShort(n);
            // Every column is reported nullable, strings as nvarchar(max) and binaries as
            // varbinary(max) whatever their declared length, and all date and time columns as
            // datetime; a real server reports each column's declared type, length and nullability.
            for (int i = 0; i < n; i++)
            {
                Col c = cols[i];
                w.UInt(0); w.UShort(0x0009); // user type; flags: nullable, updateable-unknown
                switch (c.Kind)
                {
                    case ColKind.Str: w.Byte(0xE7); w.UShort(0xFFFF); w.Bytes(Collation); break;
                    case ColKind.Bin: w.Byte(0xA5); w.UShort(0xFFFF); break;
                    case ColKind.Int: w.Byte(0x26); w.Byte((byte)c.Size); break;
                    case ColKind.Bit: w.Byte(0x68); w.Byte(1); break;
                    case ColKind.Float: w.Byte(0x6D); w.Byte(8); break;
                    case ColKind.Date: w.Byte(0x6F); w.Byte(8); break;
                    case ColKind.Dec: w.Byte(0x6A); w.Byte(17); w.Byte(c.Precision); w.Byte(c.Scale); break;
                }
                w.BVarChar(s.Names[i]);
            }
            foreach (object[] r in s.Rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < n; i++) w.Value(cols[i].Kind, cols[i].Size, cols[i].Scale, r[i]);
            }
        }

        private class TdsReader
        {
            private readonly byte[] m;
            public int Pos;
            public TdsReader(byte[] m, int pos) { this.m = m; Pos = pos; }
            public bool End { get { return Pos >= m.Length; } }
            public byte Byte() { return m[Pos++]; }
            public ushort UShort() { ushort v = BitConverter.ToUInt16(m, Pos); Pos += 2; return v; }
            public int Int() { int v = BitConverter.ToInt32(m, Pos); Pos += 4; return v; }
            public byte[] Bytes(int n) { byte[] b = new byte[n]; Buffer.BlockCopy(m, Pos, b, 0, n); Pos += n; return b; }
            public string Unicode(int chars) { string s = Encoding.Unicode.GetString(m, Pos, chars * 2); Pos += chars * 2; return s; }

            private byte[] Plp()
            {
                ulong total = BitConverter.ToUInt64(m, Pos); Pos += 8;
                if (total == 0xFFFFFFFFFFFFFFFF) return null;
                MemoryStream s = new MemoryStream();
                while (true)
                {
                    int n = Int();
                    if (n == 0) break;
                    s.Write(m, Pos, n); Pos += n;
                }
                return s.ToArray();
            }

            /// <summary>One parameter: TYPE_INFO then its value, as the CLR value SqlClient started from.</summary>
            public object TypedValue()
            {
                byte type = Byte();
                switch (type)
                {
                    case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                        {
                            Byte(); int len = Byte();
                            if (len == 0) return null;
                            byte[] b = Bytes(len);
                            switch (type)
                            {
                                case 0x26: return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? (object)BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                                case 0x68: return b[0] != 0;
                                case 0x6D: return len == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                                case 0x6E: return len == 4 ? BitConverter.ToInt32(b, 0) / 10000m : (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
                                case 0x6F:
                                    return len == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));
                                default: return new Guid(b).ToString();
                            }
                        }
                    case 0x6A: case 0x6C:
                        {
                            Byte(); Byte(); byte scale = Byte();
                            int len = Byte();
                            if (len == 0) return null;
                            byte[] b = Bytes(len);
                            int[] parts = new int[4];
                            for (int i = 0; i < 4 && 1 + i * 4 < len; i++) parts[i] = BitConverter.ToInt32(b, 1 + i * 4);
                            return new decimal(parts[0], parts[1], parts[2], b[0] == 0, scale);
                        }
                    case 0x28: { int len = Byte(); if (len == 0) return null; byte[] b = Bytes(3); return new DateTime(1, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16)); }
                    case 0x2A:
                        {
                            byte scale = Byte(); int len = Byte();
                            if (len == 0) return null;
                            byte[] b = Bytes(len);
                            int tl = len - 3;
                            long time = 0;
                            for (int i = tl - 1; i >= 0; i--) time = (time << 8) | b[i];
                            for (int i = scale; i < 7; i++) time *= 10;
                            return new DateTime(1, 1, 1).AddDays(b[tl] | (b[tl + 1] << 8) | (b[tl + 2] << 16)).AddTicks(time);
                        }
                    case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                        {
                            ushort max = UShort();
                            bool text = type != 0xA5 && type != 0xAD;
                            if (text) Bytes(5);
                            byte[] b;
                            if (max == 0xFFFF) b = Plp();
                            else { ushort len = UShort(); b = len == 0xFFFF ? null : Bytes(len); }
                            if (b == null) return null;
                            if (!text) return b;
                            return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Ansi.GetString(b);
                        }
                    case 0x23: case 0x63: case 0x22:
                        {
                            Int();
                            if (type != 0x22) Bytes(5);
                            int len = Int();
                            if (len == -1) return null;
                            byte[] b = Bytes(len);
                            return type == 0x22 ? (object)b : type == 0x63 ? Encoding.Unicode.GetString(b) : Ansi.GetString(b);
                        }
                    case 0x30: return Byte();
                    case 0x32: return Byte() != 0;
                    case 0x34: return (short)UShort();
                    case 0x38: return Int();
                    case 0x7F: { long v = BitConverter.ToInt64(m, Pos); Pos += 8; return v; }
                    case 0x3E: { double v = BitConverter.ToDouble(m, Pos); Pos += 8; return v; }
                    case 0x1F: return null;
                }
                throw new SqlError(8016, string.Format("The stand-in does not read parameters of TDS type 0x{0:x2}.", type));
            }
        }
    }

    internal class TdsWriter
    {
        private readonly MemoryStream m = new MemoryStream();
        public byte[] ToArray() { return m.ToArray(); }
        public void Byte(byte b) { m.WriteByte(b); }
        public void Bytes(byte[] b) { m.Write(b, 0, b.Length); }
        public void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void UInt(uint v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void USVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, string now, string old)
        {
            Byte(0xE3); UShort(1 + 1 + now.Length * 2 + 1 + old.Length * 2);
            Byte(type); BVarChar(now); BVarChar(old);
        }

        public void Done(byte token, ushort status, ushort cmd, long count)
        {
            Byte(token); UShort(status); UShort(cmd); Long(count);
        }

        public void Error(SqlError e)
        {
            string msg = e.Message, srv = "SqlServerStandIn";
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + srv.Length * 2 + 1 + 4);
            Int(e.Number); Byte(1); Byte(e.Class);
            // The server name is fixed, the procedure name is empty and the line number is always
            // 1; a real server reports its instance name and the line that failed.
            USVarChar(msg); BVarChar(srv); BVarChar(""); Int(1);
        }

        private void Plp(byte[] b)
        {
            Long(b.Length);
            if (b.Length > 0) { Int(b.Length); Bytes(b); }
            Int(0);
        }

        public void Value(ColKind k, int size, byte scale, object v)
        {
            if (v == null)
            {
                if (k == ColKind.Str || k == ColKind.Bin) Long(-1); else Byte(0);
                return;
            }
            switch (k)
            {
                case ColKind.Str:
                    Plp(Encoding.Unicode.GetBytes(v is double ? ((double)v).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture)));
                    break;
                case ColKind.Bin: Plp((byte[])v); break;
                case ColKind.Int:
                    {
                        long x = (long)v;
                        Byte((byte)size);
                        if (size == 1) Byte((byte)x); else if (size == 2) UShort((int)x); else if (size == 4) Int((int)x); else Long(x);
                        break;
                    }
                case ColKind.Bit: Byte(1); Byte((byte)((long)v != 0 ? 1 : 0)); break;
                case ColKind.Float: Byte(8); Bytes(BitConverter.GetBytes(System.Convert.ToDouble(v, CultureInfo.InvariantCulture))); break;
                case ColKind.Date:
                    {
                        DateTime d;
                        string s = (string)v;
                        if (s.Length == 0) d = new DateTime(1900, 1, 1);
                        else d = DateTime.Parse(s, CultureInfo.InvariantCulture);
                        DateTime b = new DateTime(1900, 1, 1);
                        int days = (int)Math.Floor((d - b).TotalDays);
                        uint ticks = (uint)Math.Round((d - b.AddDays(days)).TotalMilliseconds * 0.3);
                        Byte(8); Int(days); UInt(ticks);
                        break;
                    }
                case ColKind.Dec:
                    {
                        decimal d = v is string ? decimal.Parse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture) : System.Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                        d = Math.Round(d, scale, MidpointRounding.AwayFromZero);
                        decimal scaled = Math.Abs(d);
                        for (int i = 0; i < scale; i++) scaled *= 10;
                        int[] bits = decimal.GetBits(decimal.Truncate(scaled));
                        Byte(17); Byte((byte)(d < 0 ? 0 : 1));
                        Int(bits[0]); Int(bits[1]); Int(bits[2]); Int(0);
                        break;
                    }
            }
        }
    }
}
