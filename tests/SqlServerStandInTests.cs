using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using ObbeRixCom;
using Xunit;

namespace ObbeRix.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) on a free loopback port over a temporary
    /// data folder holding Verba0001, Verba0002 (sql/company.sql) and Outra, and stops it at the end.
    /// </summary>
    public class SqlServerStandIn : IDisposable
    {
        public readonly string Server;
        public readonly string DataDir;
        private readonly Process proc;
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerStandIn.exe");

        public SqlServerStandIn()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "obberix-sql-" + Guid.NewGuid().ToString("N"));
            string schema = Path.Combine(RepoRoot(), "sql", "company.sql");
            // All three databases get the same schema; the list test expects only the two whose
            // names start with Verba.
            foreach (string db in new[] { "Verba0001", "Verba0002", "Outra" }) Load(db, schema);
            proc = Run("0 \"" + DataDir + "\"");
            string line = proc.StandardOutput.ReadLine() ?? "";
            Assert.StartsWith("listening on 127.0.0.1:", line);
            Server = "127.0.0.1," + line.Substring(line.LastIndexOf(':') + 1);
        }

        /// <summary>Creates database (if missing) in the data folder and runs the SQL files in it.</summary>
        public void Load(string database, params string[] sqlFiles)
        {
            // Each SQL file path is quoted so that a path with spaces stays one argument.
            Process p = Run("load \"" + DataDir + "\" " + database + " " + string.Join(" ", Array.ConvertAll(sqlFiles, f => "\"" + f + "\"")));
            // Reading all output before WaitForExit keeps the child from blocking on a full stdout
            // pipe, which would make the wait hang.
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>
        /// Walks up from the test binaries' folder until it finds the solution file; with none on
        /// the way, GetDirectoryName eventually returns null and Path.Combine throws.
        /// </summary>
        public static string RepoRoot()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "ObbeRix.slnx"))) d = Path.GetDirectoryName(d);
            return d;
        }

        private static Process Run(string args)
        {
            // UseShellExecute must be false for output redirection; every launch goes through mono
            // with the executable's path quoted.
            ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args)
            { UseShellExecute = false, RedirectStandardOutput = true };
            return Process.Start(si);
        }

        public SqlConnection Open(string database)
        {
            // The same login and password serve every database; Open returns an already opened
            // connection that the caller must dispose.
            SqlConnection c = new SqlConnection(MainMod.ConnStrManual(Server, database, "sa", "any"));
            c.Open();
            return c;
        }

        public void Dispose()
        {
            // The process may already have ended, and Kill on an exited process throws;
            // WaitForExit makes sure it is gone before its folder is deleted.
            if (!proc.HasExited) proc.Kill();
            proc.WaitForExit();
            // Pooled connections to the killed server would otherwise be handed out again to later
            // code in the same test process.
            SqlConnection.ClearAllPools();
            Directory.Delete(DataDir, true);
        }
    }

    public class SqlServerStandInTests : IClassFixture<SqlServerStandIn>
    {
        private readonly SqlServerStandIn sql;
        public SqlServerStandInTests(SqlServerStandIn sql) { this.sql = sql; }

        private static int Insert(SqlConnection c, string opcao, string tipo, DateTime datasys, object signProvider, byte[] bin)
        {
            SqlCommand cmd = new SqlCommand("Insert Into ECU4_Sign_Documentos (SignProvider, OpcaoID, Entidade_Tipo, Doc_Tipo, Datasys, Zip, Bin, Filename) values (@sp, @opcao, @tipo, 'FT', @datasys, 0, @bin, 'doc.pdf'); Select @@identity", c);
            cmd.Parameters.Add("@sp", SqlDbType.Int).Value = signProvider;
            cmd.Parameters.Add("@opcao", SqlDbType.VarChar, 10).Value = opcao;
            cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 1).Value = tipo;
            cmd.Parameters.Add("@datasys", SqlDbType.DateTime).Value = datasys;
            // A null file goes as DBNull; size -1 declares varbinary(max), so the 300000-byte file
            // below is not truncated.
            cmd.Parameters.Add("@bin", SqlDbType.VarBinary, -1).Value = (object)bin ?? DBNull.Value;
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        [Fact]
        public void DatabaseListQuery_OfFrmEmpresa_ReturnsTheVerbaDatabases()
        {
            List<string> names = new List<string>();
            using (SqlConnection c = sql.Open("master"))
            using (SqlDataReader dr = new SqlCommand("Select name from sysdatabases Where name like 'Verba%' Order By name", c).ExecuteReader())
                while (dr.Read()) names.Add(dr["Name"].ToString());
            // The like filter leaves out Outra, and Order By fixes the order the assertion
            // compares.
            Assert.Equal(new[] { "Verba0001", "Verba0002" }, names);
        }

        [Fact]
        public void ParameterizedSelect_WithIsnullAndTop_ReturnsTheExpectedRows()
        {
            using (SqlConnection c = sql.Open("Verba0001"))
            {
                // a has a null SignProvider, which the isnull in the query turns into 0.
                int a = Insert(c, "ARQ", "C", new DateTime(2024, 3, 1, 9, 0, 0), DBNull.Value, null);
                int b = Insert(c, "ARQ", "C", new DateTime(2024, 3, 31, 23, 59, 0), 2, null);
                // Excluded from the result by Entidade_Tipo; the next row is excluded because its
                // day falls after the end of the range.
                Insert(c, "ARQ", "F", new DateTime(2024, 3, 15), 1, null);
                Insert(c, "ARQ", "C", new DateTime(2024, 4, 1), 1, null);

                // As cSignArquivo.cs:222-249: style-23 dates, and a parameter named in another case.
                SqlCommand cmd = new SqlCommand("Select top 2 isnull(SignProvider,0) as SignProvider, NumRegisto, Datasys from ECU4_Sign_Documentos with(nolock) " +
                    "Where convert(varchar,datasys,23) >= @dataini and convert(varchar,datasys,23) <= @datafim and Entidade_Tipo=@entidade_tipo Order by DataSys Desc", c);
                cmd.Parameters.Add("dataini", SqlDbType.VarChar).Value = "2024-03-01";
                cmd.Parameters.Add("datafim", SqlDbType.VarChar).Value = "2024-03-31";
                cmd.Parameters.Add("@Entidade_Tipo", SqlDbType.VarChar, 1).Value = "C";
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);

                // Of the two type C rows in range, descending Datasys puts b first; "top 2" still
                // lets both through.
                Assert.Equal(2, dt.Rows.Count);
                Assert.Equal(new object[] { 2, b, new DateTime(2024, 3, 31, 23, 59, 0) }, dt.Rows[0].ItemArray);
                Assert.Equal(new object[] { 0, a, new DateTime(2024, 3, 1, 9, 0, 0) }, dt.Rows[1].ItemArray);
            }
        }

        [Fact]
        public void Update_ReportsItsRowCount()
        {
            using (SqlConnection c = sql.Open("Verba0002"))
            {
                // Both rows go into Verba0002, which no other test in this class writes to, so the
                // final unfiltered update counts exactly these two.
                int a = Insert(c, "UPD", "C", DateTime.Today, 1, null);
                Insert(c, "UPD", "C", DateTime.Today, 1, null);
                SqlCommand cmd = new SqlCommand("Update ECU4_Sign_Documentos set Eliminado=1 Where NumRegisto=@numregisto", c);
                cmd.Parameters.Add("@numregisto", SqlDbType.Int).Value = a;
                Assert.Equal(1, cmd.ExecuteNonQuery());
                // Reusing the command with an id that no row has checks that a zero row count is
                // reported, not an error.
                cmd.Parameters["@numregisto"].Value = -1;
                Assert.Equal(0, cmd.ExecuteNonQuery());
                Assert.Equal(2, new SqlCommand("Update ECU4_Sign_Documentos Set Zip = 0", c).ExecuteNonQuery());
            }
        }

        [Fact]
        public void BinaryColumn_RoundTripsAFileUnchanged()
        {
            // The fixed seed 7 gives the same 300000 bytes on every run.
            byte[] file = new byte[300000];
            new Random(7).NextBytes(file);
            string path = Path.Combine(sql.DataDir, "in.bin");
            File.WriteAllBytes(path, file);
            using (SqlConnection c = sql.Open("Verba0001"))
            {
                int id = Insert(c, "BIN", "C", DateTime.Now, 1, File.ReadAllBytes(path));
                SqlCommand cmd = new SqlCommand("Select isnull(Zip,0) as Zip, Bin,Filename from ECU4_Sign_Documentos Where NumRegisto=@numregisto", c);
                cmd.Parameters.Add("@numregisto", SqlDbType.Int).Value = id;
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    Assert.True(dr.Read());
                    Assert.Equal(0, dr["zip"]);
                    Assert.Equal(file, (byte[])dr["Bin"]);
                }
            }
        }

        [Fact]
        public void FailingStatement_RaisesSqlExceptionWithTheEngineMessage()
        {
            using (SqlConnection c = sql.Open("Verba0001"))
            {
                // No Actualizacao table exists in the loaded schema, so the statement fails on the
                // server side.
                SqlException e = Assert.Throws<SqlException>(() => new SqlCommand("Select Versao from Actualizacao", c).ExecuteScalar());
                // 208 is the number SQL Server uses for an invalid object name, which SqlClient
                // code may test for.
                Assert.Equal(208, e.Number);
                Assert.Equal("no such table: Actualizacao", e.Errors[0].Message);
                // The connection stays usable after the error.
                Assert.Equal(0, new SqlCommand("Select Count(NumRegisto) as Contagem from ObbeRix", c).ExecuteScalar());
            }
        }
    }
}
