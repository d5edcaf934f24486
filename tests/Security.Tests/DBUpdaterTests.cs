/*
 * Tests CMDBUpdater and CFileListMaker against Jet databases in fresh temporary folders. Each test
 * builds a folder with NewFolder, which may add an update.xml that lists one numbered .sql script
 * per package version. It then points a CMDBUpdater at that folder and checks the version it
 * reads, the messages it raises through evtMsg and the tables it leaves behind. The tests expect a
 * folder with no prior state to report version 1.0.0. After the first version read, they expect a
 * password-protected MileRo.mdb to exist in the folder.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Text;
using DBUpdater.MDBUpadate;
using Xunit;

namespace Security.Tests
{
    public class DBUpdaterTests
    {
        /// <summary>
        /// SQL that stores a version in row 1 of tblDbVersion; the test scripts end with it so that
        /// the stored version matches the package that ran.
        /// </summary>
        private const string strUpdateVersion = "UPDATE tblDbVersion SET DBVersion = '{0}' WHERE ID = 1";

        // A folder with update.xml listing one script per package: version -> script text.
        private static string NewFolder(params string[] strsPackages)
        {
            // A GUID-named folder under the temp path, so tests never share a database or an
            // update.xml.
            string strDir = Path.Combine(Path.GetTempPath(), "dbu" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            // With no packages, no update.xml is written; UpdateWithoutUpdateXmlSaysSo relies on
            // this.
            if (strsPackages.Length == 0)
                return strDir;
            StringBuilder sb = new StringBuilder("<update>");
            // Arguments come in pairs (version, script), so an odd count throws
            // IndexOutOfRangeException at strsPackages[i + 1].
            for (int i = 0; i < strsPackages.Length; i += 2)
            {
                // Scripts are named after the pair's index, so they are 0.sql, 2.sql, 4.sql and so
                // on, not 0, 1, 2.
                File.WriteAllText(Path.Combine(strDir, i + ".sql"), strsPackages[i + 1]);
                sb.AppendFormat("<package version=\"{0}\"><script path=\"{1}.sql\" /></package>", strsPackages[i], i);
            }
            File.WriteAllText(Path.Combine(strDir, "update.xml"), sb.Append("</update>").ToString());
            return strDir;
        }

        private static string Version(CMDBUpdater upd)
        {
            string strVersion, strMsg;
            // The updater's message is used as the assertion text, so a failed read shows why.
            Assert.True(upd.GetDbVersion(out strVersion, out strMsg), strMsg);
            return strVersion;
        }

        [Fact]
        public void StartShowsVersionOfFreshDatabase()
        {
            CMDBUpdater upd = new CMDBUpdater(NewFolder());
            Assert.Equal("1.0.0", Version(upd));
            // A second read must give the same result, so reading the version changes nothing.
            Assert.Equal("1.0.0", Version(upd));
        }

        [Fact]
        public void SelectShowsVersionOfOtherFolder()
        {
            // A second folder is updated to 1.2.0 by its own updater, giving another database with
            // a different version.
            string strOther = NewFolder("1.2.0", string.Format(strUpdateVersion, "1.2.0"));
            string strMsg;
            Assert.True(new CMDBUpdater(strOther).ExecUpdate(out strMsg), strMsg);

            CMDBUpdater upd = new CMDBUpdater(NewFolder());
            Assert.Equal("1.0.0", Version(upd));
            // Setting TargetDir makes the same updater read the other folder's database, so the
            // reported version switches from 1.0.0 to 1.2.0.
            upd.TargetDir = strOther;
            Assert.Equal("1.2.0", Version(upd));
        }

        [Fact]
        public void UpdateRunsNewerPackageOnce()
        {
            // Commands in a script are separated by GO lines; here the separators are CRLF and in
            // the next test LF, and both are expected to work.
            CMDBUpdater upd = new CMDBUpdater(NewFolder("1.1.0",
                "CREATE TABLE tblClients ([ID] INTEGER, [Name] TEXT(100), [CATEGORY] TEXT(10))\r\nGO\r\n" + string.Format(strUpdateVersion, "1.1.0")));
            List<string> lstLog = new List<string>();
            upd.evtMsg += lstLog.Add;
            string strMsg;

            Assert.True(upd.ExecUpdate(out strMsg));
            // The last message raised during the update names the version that was reached.
            Assert.Contains("1.1.0", lstLog[lstLog.Count - 1]);
            Assert.Equal("1.1.0", Version(upd));
            string strExists;
            Assert.True(upd.IfTableExists("tblClients", out strExists));

            lstLog.Clear();
            // A second run finds no package newer than 1.1.0, so it succeeds without raising any
            // message.
            Assert.True(upd.ExecUpdate(out strMsg));
            Assert.Empty(lstLog);
        }

        [Fact]
        public void UpdateRunsNewerPackagesInOrderPastFailingCommands()
        {
            // Starting at 1.0.0, the 1.0.0 package is not newer and is skipped, so tblOld is never
            // made; 1.9.5 runs before 1.10.0.
            CMDBUpdater upd = new CMDBUpdater(NewFolder(
                "1.0.0", "CREATE TABLE tblOld ([ID] INTEGER)",
                "1.9.5", "CREATE TABLE tblDbVersion ([ID] INTEGER)\nGO\nCREATE TABLE tblA ([ID] INTEGER)\nGO\nINSERT INTO tblNone (ID) VALUES (1)\nGO\n" + string.Format(strUpdateVersion, "1.9.5"),
                "1.10.0", "INSERT INTO tblA (ID) VALUES (10)\nGO\n" + string.Format(strUpdateVersion, "1.10.0")));
            List<string> lstLog = new List<string>();
            upd.evtMsg += lstLog.Add;
            string strMsg;

            Assert.True(upd.ExecUpdate(out strMsg));
            Assert.Equal("1.10.0", Version(upd));
            // Two messages are expected, the first naming tblNone. So the CREATE TABLE of the
            // already existing tblDbVersion raises no message of its own, while the failing INSERT
            // does. The run still goes on to 1.10.0.
            Assert.Equal(2, lstLog.Count);
            Assert.Contains("tblNone", lstLog[0]);
            string strExists;
            Assert.False(upd.IfTableExists("tblOld", out strExists));
        }

        [Fact]
        public void UpdateWithoutUpdateXmlSaysSo()
        {
            string strMsg;
            Assert.False(new CMDBUpdater(NewFolder()).ExecUpdate(out strMsg));
            Assert.Contains("'update.xml' відсутній", strMsg);
        }

        [Fact]
        public void NewerVersionsComparePartByPart()
        {
            // Packages map to files as 1.9.5 to 0.sql, 1.10.0 to 2.sql and 1.2.0 to 4.sql.
            string strXml = Path.Combine(NewFolder("1.9.5", "", "1.10.0", "", "1.2.0", ""), "update.xml");
            // From 1.2.0, both 1.9.5 and 1.10.0 are newer, while 1.2.0 itself is not. Compared as
            // text, 1.10.0 would sort below 1.2.0; compared part by part, 10 > 2 and 9 > 2.
            Assert.Equal(new[] { "0.sql", "2.sql" }, CFileListMaker.CreateFileNameArray(strXml, "1.2.0"));
            Assert.Equal(new[] { "2.sql" }, CFileListMaker.CreateFileNameArray(strXml, "1.9.5"));
            // Nothing is newer than 1.10.0, because 10 > 9 in the second part.
            Assert.Empty(CFileListMaker.CreateFileNameArray(strXml, "1.10.0"));
        }

        [Fact]
        public void DatabasePasswordIsSetAndChecked()
        {
            string strDir = NewFolder();
            // The first version read is what creates the database file that this test opens
            // directly.
            Version(new CMDBUpdater(strDir));
            string strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(strDir, "MileRo.mdb") + ";Jet OLEDB:Database Password=";

            // A wrong password must fail with the specific error code that
            // OleDbPwdErrorCode.DbOpenErrorPwd names, not some other open error.
            OleDbException ex = Assert.Throws<OleDbException>(() => new OleDbConnection(strConn + "wrong").Open());
            Assert.Equal((int)OleDbPwdErrorCode.DbOpenErrorPwd, ex.ErrorCode);
            using (OleDbConnection conn = new OleDbConnection(strConn + "<db-password>"))
            {
                conn.Open();
                // With the right password the connection opens, and an error in a query names the
                // missing table, which tells it apart from a password failure.
                ex = Assert.Throws<OleDbException>(() => new OleDbCommand("SELECT COUNT(*) FROM tblMissing", conn).ExecuteScalar());
                Assert.Contains("tblMissing", ex.Message);
            }
        }
    }
}
