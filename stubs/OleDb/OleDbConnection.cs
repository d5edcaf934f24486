// Stand-in for the Jet OLE DB provider (System.Data.OleDb, Provider=Microsoft.Jet.OLEDB.4.0), which
// Mono does not implement. Only the members the project calls. A .mdb database is a SQLite file
// (Mono.Data.Sqlite) at the Data Source path, created on first open, with the Jet database password
// kept in its table MSysPassword; with Extended Properties="dBASE IV" the Data Source folder is the
// database and each table a .dbf file (DbaseTable.cs).
namespace System.Data.OleDb
{
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Transactions;
    using Mono.Data.Sqlite;

    internal enum OleDbType
    {
        Double = 5,
        Date = 7,
        VarWChar = 202
    }

    internal sealed class OleDbException : DbException
    {
        internal const int DbSecEAuthFailed = -2147217843;    // DB_SEC_E_AUTH_FAILED
        internal const int DbEErrorsInCommand = -2147217900;  // DB_E_ERRORSINCOMMAND
        internal const int EFail = -2147467259;               // E_FAIL

        internal OleDbException(string strMessage, int nErrorCode) : base(strMessage, nErrorCode)
        {
        }
    }

    internal sealed class OleDbParameter
    {
        public OleDbParameter(string parameterName, OleDbType dbType, int size, ParameterDirection direction, byte precision, byte scale,
                              string sourceColumn, DataRowVersion sourceVersion, bool sourceColumnNullMapping, object value)
        {
            // This stub keeps only the value, unlike the OleDbParameter of the library, which also
            // keeps the name, type, size, direction, precision, scale and source column given
            // here.
            Value = value;
        }

        public object Value { get; set; }
    }

    internal sealed class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> lstItems = new List<OleDbParameter>();

        public OleDbParameter Add(OleDbParameter value)
        {
            lstItems.Add(value);
            return value;
        }

        public OleDbParameter this[int index]
        {
            get { return lstItems[index]; }
        }
    }

    internal sealed class OleDbCommand : IDisposable
    {
        private readonly OleDbConnection conn;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            conn = connection;
            CommandType = CommandType.Text;
            Parameters = new OleDbParameterCollection();
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return Convert.ToInt32(conn.Execute(CommandText, Parameters.lstItems, false));
        }

        public object ExecuteScalar()
        {
            return conn.Execute(CommandText, Parameters.lstItems, true);
        }

        public void Dispose()
        {
        }
    }

    internal sealed class OleDbConnection : IDisposable
    {
        // ALTER DATABASE PASSWORD newpassword oldpassword; [] or NULL is no password.
        private static readonly Regex rxPassword = new Regex(@"^\s*ALTER\s+DATABASE\s+PASSWORD\s+(\[[^\]]*\]|\S+)\s+(\[[^\]]*\]|\S+)\s*;?\s*$", RegexOptions.IgnoreCase);

        private readonly string strDataSource;
        private readonly string strPassword;
        private readonly bool bIsDbase;
        private readonly Encoding encDbf;
        private SqliteConnection sqlConn;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder csb = new DbConnectionStringBuilder();
            csb.ConnectionString = connectionString;
            strDataSource = GetValue(csb, "Data Source");
            strPassword = GetValue(csb, "Jet OLEDB:Database Password");
            bIsDbase = GetValue(csb, "Extended Properties").StartsWith("dBASE", StringComparison.OrdinalIgnoreCase);
            // Jet keeps dBASE text in the OEM code page of the connection's locale.
            string strLcid = GetValue(csb, "Locale Identifier");
            CultureInfo ci = strLcid.Length > 0 ? new CultureInfo(int.Parse(strLcid)) : CultureInfo.CurrentCulture;
            encDbf = Encoding.GetEncoding(ci.TextInfo.OEMCodePage);
            State = ConnectionState.Closed;
        }

        public ConnectionState State { get; private set; }

        public void Open()
        {
            if (bIsDbase)
            {
                if (!Directory.Exists(strDataSource))
                    throw new OleDbException(string.Format("'{0}' is not a valid path.", strDataSource), OleDbException.EFail);
                State = ConnectionState.Open;
                return;
            }
            SqliteConnection c = new SqliteConnection("Data Source=" + strDataSource + ";Version=3");
            try
            {
                // The database takes no part in an ambient transaction. Mono's NetTcpBinding channels
                // leave one (completed, never disposed) on the thread that opened them, and SQLite's
                // Open would enlist in it or throw.
                using (new TransactionScope(TransactionScopeOption.Suppress))
                    c.Open();
                Run(c, "CREATE TABLE IF NOT EXISTS MSysPassword (Pwd TEXT)", false);
                string strStored = Convert.ToString(Run(c, "SELECT Pwd FROM MSysPassword", true));
                // A database without a password opens with any password, as in Jet.
                if (strStored.Length > 0 && strStored != strPassword)
                    throw new OleDbException("Not a valid password.", OleDbException.DbSecEAuthFailed);
            }
            catch (SqliteException ex)
            {
                c.Dispose();
                throw new OleDbException(ex.Message, OleDbException.EFail);
            }
            catch
            {
                c.Dispose();
                throw;
            }
            sqlConn = c;
            State = ConnectionState.Open;
        }

        public void Close()
        {
            if (sqlConn != null)
                sqlConn.Dispose();
            sqlConn = null;
            State = ConnectionState.Closed;
        }

        public void Dispose()
        {
            Close();
        }

        internal object Execute(string strSql, List<OleDbParameter> lstParams, bool bScalar)
        {
            if (State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
            if (bIsDbase)
                return DbaseTable.Execute(strDataSource, strSql, lstParams, encDbf);

            try
            {
                // Here the password is changed over an ordinary connection, whereas Jet refuses
                // ALTER DATABASE PASSWORD unless the database was opened for exclusive use.
                Match m = rxPassword.Match(strSql);
                if (!m.Success)
                    return Run(sqlConn, strSql, bScalar, lstParams.ConvertAll(p => p.Value).ToArray());

                if (Unquote(m.Groups[2].Value) != Convert.ToString(Run(sqlConn, "SELECT Pwd FROM MSysPassword", true)))
                    throw new OleDbException("Not a valid password.", OleDbException.DbSecEAuthFailed);
                Run(sqlConn, "DELETE FROM MSysPassword", false);
                Run(sqlConn, "INSERT INTO MSysPassword (Pwd) VALUES (?)", false, Unquote(m.Groups[1].Value));
                return 0;
            }
            catch (SqliteException ex)
            {
                throw new OleDbException(ex.Message, OleDbException.DbEErrorsInCommand);
            }
        }

        // The values bind to the ? markers by position.
        private static object Run(SqliteConnection c, string strSql, bool bScalar, params object[] values)
        {
            using (SqliteCommand cmd = new SqliteCommand(strSql, c))
            {
                foreach (object value in values)
                    cmd.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
                if (bScalar)
                    return cmd.ExecuteScalar();
                return cmd.ExecuteNonQuery();
            }
        }

        private static string Unquote(string strPwd)
        {
            if (strPwd.StartsWith("["))
                return strPwd.Substring(1, strPwd.Length - 2);
            return strPwd.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? string.Empty : strPwd;
        }

        private static string GetValue(DbConnectionStringBuilder csb, string strKey)
        {
            object o;
            return csb.TryGetValue(strKey, out o) ? Convert.ToString(o) : string.Empty;
        }
    }
}
