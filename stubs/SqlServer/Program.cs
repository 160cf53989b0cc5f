// Stand-in for Microsoft SQL Server, which parts 002, 006 and 007 reach through
// System.Data.SqlClient (company databases Verba<Codigo>, and master for the list of databases).
// It listens on 127.0.0.1, speaks the TDS that Mono's SqlClient speaks (Tds.cs), and runs each
// statement, put into SQLite's dialect (TSql.cs), on one SQLite file per database (Sqlite.cs):
// <data folder>/<Database>.db. Any login is accepted; with --password only that password is.
//
//   mono SqlServerStandIn.exe <port> <data folder> [--password P]
//       serves until killed; port 0 takes a free one. Prints "listening on 127.0.0.1:<port>".
//   mono SqlServerStandIn.exe load <data folder> <Database> <file.sql>...
//       creates <data folder>/<Database>.db if missing and runs the SQL files (SQLite dialect) in it.
using System;
using System.IO;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                if (args.Length >= 3 && args[0] == "load")
                {
                    Directory.CreateDirectory(args[1]);
                    using (SqliteDb db = new SqliteDb(Path.Combine(args[1], args[2] + ".db")))
                        for (int i = 3; i < args.Length; i++)
                            db.Execute(File.ReadAllText(args[i]), null);
                    Console.WriteLine("loaded {0}", Path.Combine(args[1], args[2] + ".db"));
                    return 0;
                }
                if (args.Length < 2)
                {
                    Console.Error.WriteLine("usage: SqlServerStandIn.exe <port> <data folder> [--password P]");
                    Console.Error.WriteLine("       SqlServerStandIn.exe load <data folder> <Database> <file.sql>...");
                    return 2;
                }
                string password = null;
                for (int i = 2; i < args.Length; i++)
                    if (args[i] == "--password" && i + 1 < args.Length) password = args[++i];
                Directory.CreateDirectory(args[1]);
                TdsServer server = new TdsServer(int.Parse(args[0]), args[1], password);
                int port = server.Start();
                Console.WriteLine("listening on 127.0.0.1:{0}", port);
                Console.Out.Flush();
                server.Run();
                return 0;
            }
            catch (SqlError e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
