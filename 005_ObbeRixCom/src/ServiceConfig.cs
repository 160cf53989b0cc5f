/*
 * Keeps the service's settings and a list of companies with their account IDs and API keys in a
 * local SQLite database inside the application's config directory. Constructing a ServiceConfig
 * creates the database file if needed, brings its tables up to the current layout through
 * UpdateLocalDB, and then loads the values through RefreshConfig. The class holds the loaded
 * values in fields, and callers can change them through properties. SaveConfig writes every field
 * and the whole company list back to the database. The database password is stored encrypted and
 * is decrypted when it is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Text;
using System.ServiceModel;
using System.Windows.Forms;


namespace ObbeRixCom
{
    /// <summary>
    /// One company entry as stored in the Empresas table, holding four text values that SaveConfig
    /// and RefreshConfig copy to and from columns of the same names.
    /// </summary>
    public class Empresa
    {
        /// <summary>
        /// All four fields start as empty strings, so an Empresa built with the parameterless
        /// constructor never returns null from its properties unless a setter assigns null.
        /// </summary>
        private string mCodigo = "";
        private string mAccountID = "";
        private string mDescricao = "";
        private string mAPIKey = "";

        public Empresa()
        {
        }

        public Empresa(string iCodigo, string iAccountID, string iDescricao, string iAPIKey)
        {
            mCodigo = iCodigo;
            mAccountID = iAccountID;
            mDescricao = iDescricao;
            mAPIKey = iAPIKey;
        }

        public string Codigo
        {
            get { return mCodigo; }
            set { mCodigo = value; }
        }

        public string Descricao
        {
            get { return mDescricao; }
            set { mDescricao = value; }
        }

        public string AccountID
        {
            get { return mAccountID; }
            set { mAccountID = value; }
        }

        public string APIKey
        {
            get { return mAPIKey; }
            set { mAPIKey = value; }
        }
    };

    /// <summary>
    /// Loaded settings live only in the fields below. Changing a property does not touch the
    /// database until SaveConfig is called.
    /// </summary>
    public class ServiceConfig
    {
        public List<Empresa> Empresas
        {
            get { return mEmpresas; }
            set { mEmpresas = value; }
        }
        public int ServerPort
        {
            get { return mServerPort; }
            set { mServerPort = value; }
        }
        /// <summary>
        /// Read-only to callers. RefreshConfig sets it to true only when Configura held at least
        /// one row, so false means the settings are defaults and have never been saved.
        /// </summary>
        public bool PassaConfig
        {
            get { return mPassaConfig; }
        }
        /// <summary>
        /// The full path of the ObbeRix.db file, not the directory that GetConfigDir returns.
        /// </summary>
        public string ConfigPath
        {
            get { return mConfigPath; }
        }
        public string ConnectionString
        {
            get { return mConnectionString; }
        }
        public string Server
        {
            get { return mServer; }
            set { mServer = value; }
        }
        public string Login
        {
            get { return mLogin; }
            set { mLogin = value; }
        }
        public string Password
        {
            get { return mPassword; }
            set { mPassword = value; }
        }
        public string Printer
        {
            get { return mPrinter; }
            set { mPrinter = value; }
        }
        public string ServerAddress
        {
            get { return mServerAddres; }
            set { mServerAddres = value; }
        }
        public string JalridorURL
        {
            get {  return mJalridorURL; }
            set { mJalridorURL = value; }
        }
        public string GetConfigDir()
        {
            return MainMod.getConfigPath("ObbeRix");
        }
        string mServer = "";
        string mLogin = "";
        string mPassword = "";
        string mConfigPath = "";
        string mConnectionString = "";
        /// <summary>
        /// This port is kept whenever Configura is empty, because RefreshConfig only overwrites it
        /// when a row is read.
        /// </summary>
        int mServerPort = 8900;
        bool mPassaConfig = false;
        string mPrinter = "";
        string mServerAddres = "";
        /// <summary>
        /// A public field as well as the JalridorURL property, so either can change the same value.
        /// </summary>
        public string mJalridorURL = "";
        List<Empresa> mEmpresas = new List<Empresa>();
        /// <summary>
        /// The steps run in order: find the path, make sure the file exists, prove it opens,
        /// upgrade the schema on that connection, release it, and then load the settings on a fresh
        /// connection.
        /// </summary>
        public ServiceConfig()
        {
            // The database file sits in the config directory given by MainMod under the name
            // ObbeRix.db.
            mConfigPath = GetConfigDir();
            mConfigPath = Path.Combine(mConfigPath, "ObbeRix.db");
            
            try
            {
                // If the file cannot be created, the error is ignored here. The Open call below
                // then reports the problem.
                if (!System.IO.File.Exists(mConfigPath)) { SQLiteConnection.CreateFile(mConfigPath); };
            }
            catch
            {
            }


            mConnectionString = MainMod.getSQLiteConnectionstr(mConfigPath);
            SQLiteConnection sqLiteconn = new SQLiteConnection(mConnectionString);
            try
            {
                sqLiteconn.Open();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                // Schema errors are discarded here, and UpdateLocalDB already swallows the error
                // from each statement.
                UpdateLocalDB(sqLiteconn);
            }
            catch
            {
            }
            sqLiteconn.Close();
            sqLiteconn.Dispose();
            try
            {
                // Any read failure, such as a missing column, reaches the caller, so construction
                // fails instead of giving back half-loaded settings.
                RefreshConfig();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the settings as a single Configura row and replaces the whole Empresas table with
        /// the current mEmpresas list, all on one connection and one reused command.
        /// </summary>
        public void SaveConfig()
        {
            SQLiteConnection sqLiteconn = new SQLiteConnection(mConnectionString);
            try
            {
                sqLiteconn.Open();
                SQLiteCommand cmdSqlite = new SQLiteCommand();
                cmdSqlite.Connection = sqLiteconn;
                cmdSqlite.CommandText = "Select Count(NumRegisto) as Contagem " +
                                        "from Configura";
                
                // The row count chooses between inserting the first row and updating the existing
                // ones. For example, a count of 0 on a new database leads to the Insert.
                int cNumR = MainMod.drint(cmdSqlite.ExecuteScalar());

                StringBuilder sb = new StringBuilder();
                if (cNumR == 0)
                {
                    sb.AppendLine("Insert Into Configura (");
                    sb.AppendLine("Server, Login, Password, ServerPort, Printer, ServerAddress, JalridorURL");
                    sb.AppendLine(") values (");
                    sb.AppendLine("@Server, @Login, @Password, @ServerPort, @Printer, @ServerAddress, @JalridorURL");
                    sb.AppendLine(")");
                }
                else
                {
                    // The Update has no Where clause, so every Configura row gets the same values.
                    // RefreshConfig only reads the first row.
                    sb.AppendLine("Update Configura Set ");
                    sb.AppendLine(" Server = @Server ");
                    sb.AppendLine(", Login = @Login ");
                    sb.AppendLine(", Password = @Password ");
                    sb.AppendLine(", ServerPort = @ServerPort ");
                    sb.AppendLine(", Printer = @Printer ");
                    sb.AppendLine(", ServerAddress = @ServerAddress ");
                    sb.AppendLine(", JalridorURL = @JalridorURL ");
                }
                cmdSqlite.CommandText = sb.ToString();
                cmdSqlite.Parameters.Add("@Server", DbType.String).Value = mServer;
                cmdSqlite.Parameters.Add("@Login", DbType.String).Value = mLogin;
                // The password is encrypted with MainMod.benc before it is stored. RefreshConfig
                // reverses this with BlowfishDecrypt and the same key, so both must change
                // together.
                cmdSqlite.Parameters.Add("@Password", DbType.String).Value = MainMod.BlowfishEncrypt(mPassword, MainMod.benc);
                cmdSqlite.Parameters.Add("@ServerPort", DbType.Int32).Value = mServerPort;
                cmdSqlite.Parameters.Add("@Printer", DbType.String).Value = mPrinter;
                cmdSqlite.Parameters.Add("@ServerAddress", DbType.String).Value = mServerAddres;
                cmdSqlite.Parameters.Add("@JalridorURL", DbType.String).Value = mJalridorURL;
                cmdSqlite.ExecuteNonQuery();

                // Every existing company row is deleted first, so the table ends up matching
                // mEmpresas exactly, including removals and an empty list.
                cmdSqlite.CommandText = " Delete from Empresas";
                cmdSqlite.ExecuteNonQuery();

                // Clearing the parameters drops the seven settings parameters, which the Insert
                // below does not use. The four company parameters are then declared once and only
                // their values change on each pass.
                cmdSqlite.Parameters.Clear();
                cmdSqlite.Parameters.Add("@Codigo", DbType.String);
                cmdSqlite.Parameters.Add("@AccountID", DbType.String);
                cmdSqlite.Parameters.Add("@Descricao", DbType.String);
                cmdSqlite.Parameters.Add("@APIKey", DbType.String);

                cmdSqlite.CommandText = "Insert Into Empresas(Codigo, AccountID, Descricao, APIKey) values (@Codigo, @AccountID, @Descricao, @APIKey)";
                    
                // Runs one Insert for each company in list order. New NumRegisto values are
                // assigned each time, so row numbers do not stay the same across saves.
                for (int i = 0; i < mEmpresas.Count; i++)
                {
                    cmdSqlite.Parameters["@Codigo"].Value = mEmpresas[i].Codigo;
                    cmdSqlite.Parameters["@AccountID"].Value = mEmpresas[i].AccountID;
                    cmdSqlite.Parameters["@Descricao"].Value = mEmpresas[i].Descricao;
                    cmdSqlite.Parameters["@APIKey"].Value = mEmpresas[i].APIKey;
                    cmdSqlite.ExecuteNonQuery();
                }
                cmdSqlite.Dispose();
            }
            catch (Exception ex)
            {
                sqLiteconn.Close();
                sqLiteconn.Dispose();
                throw ex;
            }
            sqLiteconn.Close();
            sqLiteconn.Dispose();
        }

        /// <summary>
        /// Replaces the in-memory state with what the database holds. It uses a new connection each
        /// time, which it always closes before returning or rethrowing.
        /// </summary>
        public void RefreshConfig()
        {
            mPassaConfig = false;
            // A new list object replaces the old one, so a list a caller got earlier through
            // Empresas keeps the old entries and is not updated.
            mEmpresas = new List<Empresa>();
            SQLiteConnection sqLiteconn = new SQLiteConnection(mConnectionString);
            SQLiteDataReader reader = null;
            try
            {
                sqLiteconn.Open();
                SQLiteCommand cmdSqlite = new SQLiteCommand();
                cmdSqlite.Connection = sqLiteconn;
                cmdSqlite.CommandText = "Select * from Configura";
                reader = cmdSqlite.ExecuteReader();
                // Only the first Configura row is read. Fields not set in this block keep their
                // earlier values.
                if (reader.Read()==true)
                {
                    mPassaConfig = true;
                    mServer = reader["Server"].ToString();
                    mLogin = reader["Login"].ToString();
                    mPassword = MainMod.BlowfishDecrypt(reader["Password"].ToString(), MainMod.benc);
                    mServerPort = MainMod.drint(reader["ServerPort"]);
                    mPrinter = reader["Printer"].ToString();
                    mServerAddres = reader["ServerAddress"].ToString();
                    mJalridorURL = reader["JalridorURL"].ToString();
                }
                else
                {
                    // With no saved row there is no stored URL, so the built-in download address
                    // without a trailing slash is used. The normalisation below adds the slash.
                    mJalridorURL = "https://www.software-vendor.example/downloads";                
                }
                reader.Close(); reader.Dispose();
                // A blank or whitespace-only URL is left as it is. Any other value gets a trailing
                // slash, so for example "host/downloads" becomes "host/downloads/", which lets
                // callers add file names straight after it.
                if (mJalridorURL.Trim().Length>0)
                {
                    if (!mJalridorURL.EndsWith("/"))
                    {
                        mJalridorURL = string.Format("{0}/", JalridorURL);
                    }
                }
                // The same command object is reused for the company query. The first reader has
                // already been closed, since SQLite allows only one active reader per command.
                cmdSqlite.CommandText = "Select * from Empresas";
                reader = cmdSqlite.ExecuteReader();
                while (reader.Read() == true)
                {
                    Empresa emp = new Empresa(reader["Codigo"].ToString(),
                                              reader["AccountID"].ToString(),
                                              reader["Descricao"].ToString(),
                                              reader["APIKey"].ToString());
                    mEmpresas.Add(emp);
                }
                reader.Close(); reader.Dispose();
                cmdSqlite.Dispose();
            }
            catch (Exception ex)
            {
                // The reader goes first: closing the connection alone leaves an open reader's lock on the file.
                if (reader != null) { reader.Dispose(); }
                sqLiteconn.Close();
                sqLiteconn.Dispose();
                throw ex;
            }
            sqLiteconn.Close();
            sqLiteconn.Dispose();
        }

        /// <summary>
        /// Brings an existing database up to the current layout without any version tracking. Each
        /// statement is simply tried, and the error it raises when the table or column already
        /// exists is ignored. This makes the method safe to run on every start.
        /// </summary>
        private void UpdateLocalDB(SQLiteConnection sqLiteConn)
        {
            SQLiteCommand updsqLiteCmd = new SQLiteCommand();
            updsqLiteCmd.Connection = sqLiteConn;
            StringBuilder sb;
            try
            {
                sb = new StringBuilder();
                // This Create Table leaves out ServerAddress and JalridorURL. The ALTER statements
                // that follow add them, so old and new databases end up with the same columns.
                sb.AppendLine("Create Table Configura (");
                sb.AppendLine("NumRegisto integer primary key autoincrement");
                sb.AppendLine(", Server text null");
                sb.AppendLine(", Login text null COLLATE NOCASE");
                sb.AppendLine(", Password text null COLLATE NOCASE");
                sb.AppendLine(", ServerPort  integer null");
                sb.AppendLine(", Printer text null COLLATE NOCASE");
                sb.AppendLine(")");
                updsqLiteCmd.CommandText = sb.ToString();
                updsqLiteCmd.ExecuteNonQuery();
            }
            catch { }
            try
            {
                sb = new StringBuilder();
                // Adds the column to databases created before it existed. When the column is
                // already there, SQLite raises an error, which the empty catch ignores.
                sb.Append("Alter Table Configura Add ServerAddress text null COLLATE NOCASE");
                updsqLiteCmd.CommandText = sb.ToString();
                updsqLiteCmd.ExecuteNonQuery();
            }
            catch (Exception exa) { }
            try
            {
                sb = new StringBuilder();
                // Empresas is created on its own after the Configura steps, so an error in one
                // table's statements never stops the other table from being created.
                sb.AppendLine("Create Table Empresas (");
                sb.AppendLine("NumRegisto integer primary key autoincrement");
                sb.AppendLine(", Codigo text null");
                sb.AppendLine(", AccountID text null");
                sb.AppendLine(", Descricao text null COLLATE NOCASE");
                sb.AppendLine(", APIKey text null COLLATE NOCASE");
                sb.AppendLine(")");
                updsqLiteCmd.CommandText = sb.ToString();
                updsqLiteCmd.ExecuteNonQuery();
            }
            catch (Exception exa) { }

            // ServerAddress and JalridorURL exist only through these ALTERs, so a new database gets
            // them the same way an old one does. The UPDATE must follow the ALTER so that rows
            // older than the column get the default download address.
            RunSqliteCommand(sqLiteConn, "Alter Table Configura Add JalridorURL text null COLLATE NOCASE");
            RunSqliteCommand(sqLiteConn, "Update Configura Set JalridorURL='https://www.software-vendor.example/downloads/' Where JalridorURL Is Null");
        }
        /// <summary>
        /// Runs a single statement and discards any error. UpdateLocalDB depends on this for
        /// statements that fail harmlessly once they have already been applied.
        /// </summary>
        private void RunSqliteCommand(SQLiteConnection conn, string command)
        {
            try
            {
                SQLiteCommand sqLiteCmd = new SQLiteCommand();
                sqLiteCmd.Connection = conn;
                sqLiteCmd.CommandText = command;
                sqLiteCmd.ExecuteNonQuery();
                sqLiteCmd.Dispose();
            }
            catch { }
        }

    }
}
