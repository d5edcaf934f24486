/*
 * Updates a Jet (Access) database in a target folder by running the SQL scripts that update.xml
 * lists for versions newer than the one stored in tblDbVersion. The public ExecUpdate reads the
 * version with GetDbVersion, gets script paths from CFileListMaker and passes each file to
 * ProcessSqlFile. ProcessSqlFile splits the file into commands and hands each to the private
 * ExecUpdate, which skips a CREATE TABLE whose table IfTableExists already finds. Every database
 * step opens its own connection from strConn, which the constructor or TargetDir rebuild. Results
 * go back as out strings and, when a handler is attached, through evtMsg.
 */
using System;
using System.Data;
using System.IO;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DBUpdater.MDBUpadate
{
    /// <summary>
    /// Callback type for evtMsg; it receives one message text per call.
    /// </summary>
    public delegate void MessageDelefate(string strMsg);

    /// <summary>
    /// OleDbException.ErrorCode values that GetDbVersion and SetDbPassword compare against.
    /// </summary>
    public enum OleDbPwdErrorCode
    {
        DbOpenErrorPwd = -2147217843,
        DbConnErrorPwd = -2147467259
    }

    /// <summary>
    /// Class implement database updater.
    /// </summary>
    public class CMDBUpdater
    {
        /// <summary>
        /// Optional listener for progress and error text. Every raise first checks for null, so the
        /// updater also works with no subscriber. The form attaches its log method here.
        /// </summary>
        public MessageDelefate evtMsg;

        /// <summary>
        /// Splitting is case-sensitive and takes "GO" only on a line of its own, so a word that
        /// holds it (CATEGORY) stays whole.
        /// </summary>
        private string[] strSeparators = { "GO" };

        /// <summary>
        /// Only the parameterless constructor keeps this |DataDirectory| form; the other
        /// constructor and TargetDir replace it with a path under the target folder.
        /// </summary>
        private string strConn = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|\MileRo.mdb;Mode=12;Jet OLEDB:Database Password=<db-password>";
        
        /// <summary>
        /// Folder that update.xml and the relative script paths are resolved against.
        /// </summary>
        private string strTargetDir = string.Empty;
        /// <summary>
        /// Write-only, and the only way to repoint an existing instance. It changes the script
        /// folder and the database location together, so versions read afterwards come from the new
        /// file.
        /// </summary>
        public string TargetDir
        {
            set
            {
                strTargetDir = value;
                // Path.Combine joins the file name and the remaining connection options onto the
                // folder, e.g. D:\Pay gives Data Source=D:\Pay\MileRo.mdb;Mode=12;...
                strConn = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", Path.Combine(strTargetDir, @"MileRo.mdb;Mode=12;Jet OLEDB:Database Password=<db-password>"));
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CMDBUpdater()
        {
            // strConn keeps its |DataDirectory| default here. Only TargetDir or the other
            // constructor make the database path follow this folder.
            strTargetDir = Application.StartupPath;
        }

        /// <summary>
        /// Constructor with target directory.
        /// </summary>
        /// <param name="strTargetDir"></param>
        public CMDBUpdater(string strTargetDir)
        {
            this.strTargetDir = strTargetDir;
            // Same format as the TargetDir setter, so both ways of choosing a folder give
            // identical connection strings.
            strConn = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", Path.Combine(strTargetDir, @"MileRo.mdb;Mode=12;Jet OLEDB:Database Password=<db-password>"));
        }

        /// <summary>
        /// Execute updating procedure.
        /// </summary>
        public bool ExecUpdate(out string strMsg)
        {
            // Returns false only when the version cannot be read before or after the scripts, when
            // update.xml is missing, or on an exception. A script file that fails is logged and
            // collected, but later files still run and the result stays true.
            strMsg = string.Empty;
            string strCurrentDBVersion = string.Empty;
            try
            {
                StringBuilder sbMessages = new StringBuilder();

                // On a database that has no version table yet, this call creates one holding
                // 1.0.0, so the first run starts from that version.
                if (!GetDbVersion(out strCurrentDBVersion, out strMsg))
                {
                    if (evtMsg != null)
                        evtMsg(strMsg);
                    return false;
                }

                string strXmlFile = Path.Combine(strTargetDir, @"update.xml");
                if (!File.Exists(strXmlFile))
                {
                    strMsg = string.Format(@"Файл 'update.xml' відсутній.{0}Оновлення не можливе.", Environment.NewLine);
                    if (evtMsg != null)
                        evtMsg(strMsg);
                    return false;
                }

                // Gives the script paths of every package whose version attribute is newer than
                // the current one, in the order the packages appear in the XML.
                string[] strsFilesSqlNewerVersion = CFileListMaker.CreateFileNameArray(strXmlFile, strCurrentDBVersion);
                // Nothing newer exists, so the result is success, and strMsg keeps whatever
                // GetDbVersion left in it.
                if (strsFilesSqlNewerVersion.Length == 0)
                    return true; // nothing to do - no newer update

                foreach (string strFile in strsFilesSqlNewerVersion)
                {
                    // XML paths may use forward slashes; they are turned into backslashes before
                    // being joined to the folder. Only file-level failures (missing file, no
                    // commands, read error) reach here. Failures of single commands are raised
                    // through evtMsg by the private ExecUpdate.
                    if (!ProcessSqlFile(strFile.Replace('/', '\\'), out strMsg))
                    {
                        if (evtMsg != null)
                            evtMsg(strMsg);

                        sbMessages.AppendLine(strMsg);
                    }
                }

                string strAfterUpdateDbVersion = string.Empty;
                // The version is read again so the result can report whether the scripts changed
                // it.
                if (!GetDbVersion(out strAfterUpdateDbVersion, out strMsg))
                {
                    if (evtMsg != null)
                        evtMsg(strMsg);
                    sbMessages.AppendLine(strMsg);
                    strMsg = sbMessages.ToString();
                    return false;
                }

                // Plain string equality. For example, 1.0.0 before and 1.0.0 after gives the
                // warning that asks the user to contact support; any other value is reported as
                // the new version.
                if (strAfterUpdateDbVersion.Equals(strCurrentDBVersion))
                    strMsg = string.Format(@"УВАГА ! Оновлення БД не Виконано !{0}Необхідно звернутися в службу підтримки ПО.{1}Поточна версія БД {2}.",
                        Environment.NewLine, Environment.NewLine, strAfterUpdateDbVersion);
                else
                    strMsg = string.Format(@"Виконано оновлення БД.{1}Поточна версія БД {0}.",
                                           strAfterUpdateDbVersion, Environment.NewLine);

                if (evtMsg != null)
                    evtMsg(strMsg);

                sbMessages.AppendLine(strMsg);
                // The returned text holds the collected file errors, followed by the summary line.
                strMsg = sbMessages.ToString();
            }
            catch (System.Exception ex)
            {
                // An exception discards the messages collected so far; only its own text is
                // returned.
                strMsg = ex.Message;
                if (evtMsg != null)
                    evtMsg(strMsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Part of update procedure onn specific file
        /// </summary>
        /// <param name="strSqlFile">File with SQlCommand</param>
        /// <param name="strMsg">Over msg</param>
        /// <returns></returns>
        public bool ProcessSqlFile(string strSqlFile, out string strMsg)
        {
            // strSqlFile is relative to the target folder. Returns true once every chunk has been
            // tried, even if some commands failed; their messages are then in strMsg.
            try
            {
                strMsg = string.Empty;

                string strPath = Path.Combine(strTargetDir, strSqlFile);
                if (!File.Exists(strPath))
                {
                    strMsg = string.Format("Файл {0} відсутній.", Path.GetFileName(strPath));
                    return false;
                }

                using (StreamReader sr = new StreamReader(strPath))
                {
                    
                    // Multiline makes ^ and $ match at each line, so a line holding only GO, with
                    // optional spaces, splits the text. For "A\nGO\nB" the chunks are "A\n" and
                    // "\nB". FindAll drops empty chunks.
                    string[] strsCmdSql = Array.FindAll(Regex.Split(sr.ReadToEnd(), @"^\s*" + strSeparators[0] + @"\s*$", RegexOptions.Multiline), s => s.Length > 0);

                    if (strsCmdSql == null || strsCmdSql.Length == 0)
                    {
                        // A file that is empty, or holds nothing but separators, is reported as
                        // having no update command.
                        strMsg = string.Format("Файл {0} не містить жодної команда оновлення.", Path.GetFileName(strSqlFile));
                        return false;
                    }

                    // Collects the messages of commands that failed.
                    StringBuilder sbMessages = new StringBuilder();
                    foreach (string strCmd in strsCmdSql)
                    {
                        string strInnerMsg = string.Empty;
                        // Chunks of only whitespace, e.g. the line break after a trailing GO,
                        // survive the empty-chunk filter and are skipped here.
                        if (strCmd.Trim().Length > 0 &&             // is there real sql-command
                                 !ExecUpdate(strCmd, out strInnerMsg)) // exec sql-command
                        {
                            sbMessages.AppendLine(strInnerMsg);
                        }
                    }
                    strMsg = sbMessages.ToString();
                }
                return true;
            }
            catch (System.Exception ex)
            {
                strMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Executes one string sql command in db
        /// </summary>
        /// <param name="strCmd">Sql command</param>
        /// <param name="strMsg">Message based on command result</param>
        /// <returns>False means exception during execution</returns>
        private bool ExecUpdate(string strCmd, out string strMsg)
        {
            // Each command runs on its own connection, and no transaction spans them. Commands
            // that ran before a failing one in the same file stay applied.
            try
            {
                // A true result means the table already exists. The command is then skipped and
                // counts as success, with the "table exists" text in strMsg.
                if (CheckOnCreateTable(strCmd, out strMsg))
                    return true;
                
                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    using (OleDbCommand cmd = new OleDbCommand(strCmd,conn))
                    {
                        if (conn.State != ConnectionState.Open)
                            conn.Open();
                        cmd.CommandText = strCmd;
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }
            }

            catch (Exception ex)
            {
                // Also raised through evtMsg, so each failing command appears in the form's log as
                // it happens.
                strMsg = ex.Message;
                if (evtMsg != null)
                    evtMsg(strMsg);
                return false;
            }
            strMsg = "Оновлення виконано.";
            return true;
        }

        /// <summary>
        /// If the command contains Create table, separate name of the table for checks if it exists yet
        /// </summary>
        /// <param name="strCmd">sql-command</param>
        /// <param name="strMsg">message</param>
        /// <returns></returns>
        public bool CheckOnCreateTable(string strCmd, out string strMsg)
        {
            // The keyword may appear anywhere, matched case-insensitively; the name follows it and
            // ends before the first '('. A command with no '(' throws here, and the caller reports
            // it as a failed command.
            strMsg = string.Empty;
            if (strCmd.ToUpper().Contains("CREATE TABLE "))
            {
                // Example: "create table T1 (ID INT)" gives nIndex 13, strFromIndex "T1 (ID INT)",
                // '(' at 3 and the name "T1". The index found in the upper-cased copy is applied
                // to the original text.
                int nIndex = strCmd.ToUpper().IndexOf("CREATE TABLE ") + "CREATE TABLE ".Length;
                string strFromIndex = strCmd.Substring(nIndex).Trim();
                int nParenIndex = strFromIndex.IndexOf('(');
                string strTableName = strFromIndex.Substring(0, nParenIndex).Trim();
                return IfTableExists(strTableName, out strMsg);
            }
            return false;
        }

        /// <summary>
        /// Checks if table exists in database
        /// </summary>
        /// <param name="strTableName">Table name</param>
        /// <param name="strMsg">Message, -- for for debug only</param>
        /// <returns>Exestence of the table</returns>
        public bool IfTableExists(string strTableName, out string strMsg)
        {
            // Existence is probed by querying the table. A query that succeeds means the table
            // exists; an OleDbException means it does not. The name is inserted as given, so a
            // bracketed name stays bracketed.
            bool boolIsExists = false;
            try
            {
                strMsg = string.Empty;
                string strCheckCmd = string.Format("SELECT COUNT(*) FROM {0}", strTableName);

                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    using (OleDbCommand cmd = new OleDbCommand(strCheckCmd, conn))
                    {
                        if (conn.State != ConnectionState.Open)
                            conn.Open();
                        cmd.CommandText = strCheckCmd;
                        var resScalar = cmd.ExecuteScalar();
                        if (resScalar != null)
                        {
                            // COUNT(*) is never negative, so any non-null result counts as
                            // existing.
                            if (Convert.ToInt32(resScalar) >= 0)
                                boolIsExists = true;
                        }
                        else
                            boolIsExists = false;
                        conn.Close();
                    }
                }
            }

            catch (OleDbException ex)
            {
                // ex.Message is replaced below by the "does not exist" text, so the caller cannot
                // see the original error.
                strMsg = ex.Message;
                boolIsExists = false;
            }
            catch (Exception ex)
            {
                // Any other exception returns false at once and keeps the exception text.
                strMsg = ex.Message;
                return false;
            }
            strMsg = boolIsExists
                ? string.Format("Таблиця {0} існує", strTableName)
                : string.Format("Таблиця {0} не існує", strTableName);

            return boolIsExists;
        }

        /// <summary>
        /// Get current database version from table
        /// If db version does not sexists, clear version 1.0.0 is setted
        /// </summary>
        /// <param name="strDbVersion">DbVersion in the format</param>
        /// <param name="strMsg">Message for debug only</param>
        /// <returns></returns>
        public bool GetDbVersion(out string strDbVersion, out string strMsg)
        {
            // Reads the row with ID 1 from tblDbVersion. If the table is missing, it sets the
            // password, creates the table and stores 1.0.0, returning true with both outputs set
            // to "1.0.0". A value that is found returns true with strMsg left empty.
            bool boolExists = false;

            strMsg = string.Empty;
            strDbVersion = string.Empty;
            string strCmdSql = "SELECT DBVersion FROM tblDbVersion WHERE (ID = 1)";
            
            try
            {
                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    using (OleDbCommand cmd = new OleDbCommand(strCmdSql, conn))
                    {
                        if (conn.State != ConnectionState.Open)
                            conn.Open();
                        var resScalar = cmd.ExecuteScalar();
                        // The result is null when no row with ID 1 exists, and empty when the
                        // stored value is empty. Both go on to the creation path.
                        if (resScalar == null || Convert.ToString(resScalar).Length <= 0)
                            boolExists = false;
                        else
                        {
                            strDbVersion = Convert.ToString(resScalar);
                            boolExists = true;
                        }
                        conn.Close();
                        // Returning inside the using blocks still disposes the connection.
                        if (boolExists)
                            return boolExists;
                    }
                }
            }
           
            catch (OleDbException ex)
            {
                if (ex.ErrorCode == (int)OleDbPwdErrorCode.DbOpenErrorPwd)
                {
                    // Shown here directly and strMsg stays empty, so a caller that shows strMsg on
                    // failure gets no text.
                    MessageBox.Show(ex.Message);
                    return false;
                    
                }
                else
                {
                    strMsg = ex.Message;
                    // A missing version table is recognised only by its name appearing in the
                    // error text. Any other OleDb error ends the call with false.
                    if (ex.Message.Contains("tblDbVersion"))
                        boolExists = false;
                    else
                        return false;
                }
                
            }
            catch (Exception ex)
            {
                strMsg = ex.Message;
                boolExists = false;
                return boolExists;
            }

            if (!boolExists)
            {
                try
                {
                    // The whole call fails if setting the password fails.
                    if (!SetDbPassword(out strMsg)) // set password before execute sql-command with OleDb
                        return false;
                    
                   // ID is the primary key, so the insert of row 1 can succeed only once. If the
                   // table exists but lacks a usable value, CREATE TABLE fails and the call
                   // returns false.
                   string strCreateTabCmd = "CREATE TABLE tblDbVersion([ID] INTEGER, [DBVersion] TEXT(50), CONSTRAINT [PK_tblDbVersion] PRIMARY KEY ([ID]))";
                   string strInsertCmd = "INSERT INTO tblDbVersion (ID, DBVersion) VALUES (1, '1.0.0')";
                   

                    using (OleDbConnection conn = new OleDbConnection(strConn))
                    {
                        using (OleDbCommand cmd = new OleDbCommand(strCreateTabCmd,conn))
                        {
                            if (conn.State != ConnectionState.Open)
                                conn.Open();
                            // One command object and connection run both statements in turn: the
                            // table first, then its row.
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = strInsertCmd;
                            cmd.ExecuteNonQuery();
                            conn.Close();
                        }
                    }
                }
                catch (OleDbException ex)
                {
                    strMsg = ex.Message;
                    if (evtMsg != null)
                        evtMsg(strMsg);
                    return false;
                }
                catch (Exception ex)
                {
                    strMsg = ex.Message;
                    if (evtMsg != null)
                        evtMsg(strMsg);
                    return false;

                }
                // strMsg receives the version text too.
                strMsg = strDbVersion = "1.0.0";
                return true;

            }
            return false ;
        }

        /// <summary>
        /// Only after this command you are able to work with database.
        /// </summary>
        /// <param name="strMsg"></param>
        /// <returns></returns>
        private bool SetDbPassword(out string strMsg)
        {            
            // Needed before the version table is created on a fresh database. Its result only
            // gates that step in GetDbVersion.
            strMsg = string.Empty;
            try
            {
                // In Jet syntax the first bracket holds the new password and the second the old
                // one, here empty.
                string strCmdSql = @"ALTER DATABASE PASSWORD [<db-password>] []";

                using (OleDbConnection conn = new OleDbConnection(strConn))
                {
                    using (OleDbCommand cmd = new OleDbCommand(strCmdSql, conn))
                    {
                        if (conn.State != ConnectionState.Open)
                            conn.Open();
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }
            }

            catch (OleDbException ex)
            {
                // The database opened with the configured password, so an old password that does
                // not match means that password is set already.
                if (ex.ErrorCode == (int)OleDbPwdErrorCode.DbOpenErrorPwd)
                    return true;
                strMsg = ex.Message;
                if (evtMsg != null)
                    evtMsg(strMsg);
                return false;
            }
            catch (Exception ex)
            {
                strMsg = ex.Message;
                if (evtMsg != null)
                    evtMsg(strMsg);
                return false;
            }
            return true;
        }
    }
}
