/*
 * Writes the rows of a DataTable into a new dBASE IV file through the Jet OLE DB provider. The
 * organization columns come from application settings and the client columns from CClientData.
 * CreateDbf is the only public entry point: it clears old files, creates a table named after a
 * filtered Edrpou, inserts each row with one reused parameterized command, then renames the
 * resulting file to the requested name. The static settings fields are read once, when the type is
 * first used, so later changes to the settings are not seen here.
 */
namespace MileRo.Import
{
    using System;
    using System.IO;
    using System.Data;
    using System.Data.OleDb;
    using System.Text;

    using MileRo.Properties;

    public static class cImportAllTo1C
    {
        /// <summary>
        /// Jet's dBASE driver treats the Data Source as a folder and each table as one .dbf file in
        /// it. That is why strDataBase is both the connection's data source and the directory where
        /// files are deleted and renamed.
        /// </summary>
        private static string strProvider = "Provider=Microsoft.Jet.OLEDB.4.0;";
        private static string strDataSource = "Data Source=";
        private static string strDataBase = Settings.Default.DbfPath;
        private static string strExtendedProp = ";Extended Properties=\"dBASE IV\";Locale Identifier=1058;Jet OLEDB:Engine Type=11";
        private static string strOrgName = Settings.Default.OrgName;
        private static string strOrgOKPO = Settings.Default.OrgOKPO;
        private static string strMfoTo1C = Settings.Default.MfoTo1C;

        /// <summary>
        /// Keeps only letters, digits and underscores so the value can sit inside the bracketed
        /// table name; for example "12-345 67" becomes "1234567". A null input gives an empty
        /// string, and so does input with none of those characters.
        /// </summary>
        private static string SafeTableName(string name)
        {
            if (name == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
            {
                if (char.IsLetterOrDigit(c) || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the full path of the renamed file on success. On any exception it returns the
        /// temporary path, a newline and the exception message instead of throwing, so callers must
        /// inspect the text to tell the outcomes apart. tbl needs at least 16 columns, because each
        /// row is read at indexes up to 15.
        /// </summary>
        public static string CreateDbf(DataTable tbl, string Edrpou, string FileName)
        {
            string connectionString = strProvider + strDataSource + strDataBase + strExtendedProp;
            string tableName = SafeTableName(Edrpou);
            // The provider writes the table to tableName plus ".dbf" in the folder, so this is
            // where CREATE TABLE puts the file. FileName, unlike Edrpou, is not filtered and is
            // used as given.
            string fileName = Path.Combine(strDataBase, tableName + ".dbf");
            string newFileName = Path.Combine(strDataBase, FileName + ".dbf");

            try
            {
                // Both files are removed first because CREATE TABLE fails if the table file
                // already exists and File.Move throws when the destination exists. This also
                // clears a partial file left by an earlier call that failed midway.
                if(!Directory.Exists(strDataBase))
                {
                    Directory.CreateDirectory(strDataBase);
                }

                if(File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                  
                if(File.Exists(newFileName))
                {
                    File.Delete(newFileName);
                }

                string createCommand = @"CREATE TABLE [" + tableName + @"] (MFO CHAR(8), 
                                                        ORGNAME CHAR(250), 
                                                        ORGOKPO CHAR(8), 
                                                        MEMBNAME CHAR(250), 
                                                        MEMBOKPO CHAR(8), 
                                                        MEMBACC CHAR(50), 
                                                        DOCNUM CHAR(30), 
                                                        REESTNUM CHAR(30), 
                                                        DOCDATE DATE, 
                                                        DEBIT NUMERIC(18,2), 
                                                        CREDIT NUMERIC(18,2), 
                                                        CORRACC CHAR(50), 
                                                        CORROKPO CHAR(8),  
                                                        CORRNAME CHAR(250), 
                                                        PURPOSE CHAR(250))";

                // The OLE DB provider binds ? placeholders by position, not by name. The order of
                // this column list, the Parameters.Add calls below and the indexes assigned in the
                // loop must therefore stay in step.
                string insertCommand = @"INSERT INTO [" + tableName + @"] (MFO, 
                                                        ORGNAME, 
                                                        ORGOKPO, 
                                                        MEMBNAME, 
                                                        MEMBOKPO, 
                                                        MEMBACC, 
                                                        DOCNUM, 
                                                        REESTNUM, 
                                                        DOCDATE, 
                                                        DEBIT, 
                                                        CREDIT, 
                                                        CORRACC, 
                                                        CORROKPO,  
                                                        CORRNAME, 
                                                        PURPOSE) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
       
                using(OleDbConnection Cnn = new OleDbConnection(connectionString))
                {
                    using(OleDbCommand Cmd = new OleDbCommand(createCommand, Cnn))
                    {
                        using (OleDbCommand insertCmd = new OleDbCommand(insertCommand, Cnn))
                        {
                            insertCmd.CommandType = CommandType.Text;

                            // The parameters are created once and only their values change per
                            // row, so a single command serves every insert on the open connection.
                            // DEBIT and CREDIT are sent as Double into the NUMERIC(18,2) columns.
                            insertCmd.Parameters.Add(new OleDbParameter("MFO", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "MFO", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("ORGNAME", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "ORGNAME", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("ORGOKPO", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "ORGOKPO", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("MEMBNAME", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "MEMBNAME", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("MEMBOKPO", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "MEMBOKPO", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("MEMBACC", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "MEMBACC", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("DOCNUM", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "DOCNUM", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("REESTNUM", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "REESTNUM", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("DOCDATE", OleDbType.Date, 0, ParameterDirection.Input, 0, 0, "DOCDATE", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("DEBIT", OleDbType.Double, 0, ParameterDirection.Input, 0, 0, "DEBIT", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("CREDIT", OleDbType.Double, 0, ParameterDirection.Input, 0, 0, "CREDIT", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("CORRACC", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "CORRACC", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("CORROKPO", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "CORROKPO", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("CORRNAME", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "CORRNAME", DataRowVersion.Current, false, null));
                            insertCmd.Parameters.Add(new OleDbParameter("PURPOSE", OleDbType.VarWChar, 0, ParameterDirection.Input, 0, 0, "PURPOSE", DataRowVersion.Current, false, null));

                            // The table must exist before any insert runs, so the CREATE command
                            // executes first on the newly opened connection.
                            Cnn.Open();

                            Cmd.ExecuteNonQuery();
                            
                            // The first five values of each output row come from settings and
                            // CClientData and are identical for every row; the rest come from
                            // fixed source columns in non-sequential order, e.g. DOCNUM from
                            // column 4 and REESTNUM from column 3. An empty tbl still yields an
                            // empty file that is then renamed.
                            foreach (DataRow r in tbl.Rows)
                            {
                                insertCmd.Parameters[0].Value = strMfoTo1C;
                                insertCmd.Parameters[1].Value = strOrgName;
                                insertCmd.Parameters[2].Value = strOrgOKPO;
                                insertCmd.Parameters[3].Value = CClientData.ClientName;
                                insertCmd.Parameters[4].Value = CClientData.Edrpou;
                                insertCmd.Parameters[5].Value = r[2];
                                insertCmd.Parameters[6].Value = r[4];
                                insertCmd.Parameters[7].Value = r[3];
                                insertCmd.Parameters[8].Value = r[6];
                                insertCmd.Parameters[9].Value = r[8];
                                insertCmd.Parameters[10].Value = r[9];
                                insertCmd.Parameters[11].Value = r[10];
                                insertCmd.Parameters[12].Value = r[13];
                                insertCmd.Parameters[13].Value = r[14];
                                insertCmd.Parameters[14].Value = r[15];

                                insertCmd.ExecuteNonQuery();
                            }

                            // The connection is closed before the rename, so the provider no
                            // longer has the .dbf file open when File.Move runs.
                            Cnn.Close();
                        }
                    }
                }
                
                // The rename is how the caller's FileName is applied, because the table itself had
                // to take the filtered Edrpou name.
                File.Move(fileName, newFileName);

                return newFileName;
            }
            catch(Exception ex)
            {
                return fileName + Environment.NewLine + ex.Message;
            }
        }
    }
}
