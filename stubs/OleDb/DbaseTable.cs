// Stand-in for the dBASE IV driver of the Jet OLE DB provider (Extended Properties="dBASE IV"): the
// folder is the database, CREATE TABLE name (...) writes name.dbf with CHAR, DATE and NUMERIC(p,s)
// columns, INSERT INTO [name] (...) VALUES (?,...) appends a record from the positional parameters;
// a table name that begins with a digit is taken only in brackets, as Jet takes it.
namespace System.Data.OleDb
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;

    internal static class DbaseTable
    {
        private static readonly Regex rxCreate = new Regex(@"^\s*CREATE\s+TABLE\s+(?:\[|(?!\d))(\w+)\]?\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex rxInsert = new Regex(@"^\s*INSERT\s+INTO\s+(?:\[|(?!\d))(\w+)\]?\s*\(([^)]*)\)\s*VALUES\s*\(([^)]*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex rxColumn = new Regex(@"^\s*\[?(\w+)\]?\s+(CHAR|DATE|NUMERIC)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Only CREATE TABLE and an INSERT INTO with a column list and ? values are taken in this
        /// stub, and any other statement, such as SELECT, UPDATE, DELETE or DROP TABLE, is refused
        /// as a syntax error, whereas the Jet dBASE driver runs those as well.
        /// </summary>
        internal static int Execute(string strFolder, string strSql, List<OleDbParameter> lstParams, Encoding enc)
        {
            Match m = rxCreate.Match(strSql);
            if (m.Success)
            {
                Create(Path.Combine(strFolder, m.Groups[1].Value + ".dbf"), m.Groups[1].Value, m.Groups[2].Value, enc);
                return 0;
            }
            m = rxInsert.Match(strSql);
            if (!m.Success)
                throw new OleDbException("Syntax error in SQL statement.", OleDbException.DbEErrorsInCommand);
            string strFile = Path.Combine(strFolder, m.Groups[1].Value + ".dbf");
            if (!File.Exists(strFile))
                throw new OleDbException(string.Format("Could not find file '{0}'.", strFile), OleDbException.DbEErrorsInCommand);
            string[] strsColumns = m.Groups[2].Value.Split(',');
            if (m.Groups[3].Value.Split(',').Length != strsColumns.Length || lstParams.Count < strsColumns.Length)
                throw new OleDbException("No value given for one or more required parameters.", OleDbException.DbEErrorsInCommand);
            Insert(strFile, strsColumns, lstParams, enc);
            return 1;
        }

        private static void Create(string strFile, string strTable, string strColumns, Encoding enc)
        {
            if (File.Exists(strFile))
                throw new OleDbException(string.Format("Table '{0}' already exists.", strTable), OleDbException.DbEErrorsInCommand);

            // Commas inside (p,s) do not separate columns.
            string[] strsColumns = Regex.Split(strColumns, @",(?![^(]*\))");
            byte[] header = new byte[32 + 32 * strsColumns.Length + 1];
            int nRecordLength = 1;
            for (int i = 0; i < strsColumns.Length; i++)
            {
                Match m = rxColumn.Match(strsColumns[i]);
                if (!m.Success)
                    throw new OleDbException("Syntax error in field definition.", OleDbException.DbEErrorsInCommand);
                char cType = char.ToUpperInvariant(m.Groups[2].Value[0]) == 'D' ? 'D' : char.ToUpperInvariant(m.Groups[2].Value[0]) == 'C' ? 'C' : 'N';
                int nLength = cType == 'D' ? 8 : m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : cType == 'C' ? 254 : 20;
                int nDecimals = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0;

                int nOffset = 32 + 32 * i;
                byte[] name = Encoding.ASCII.GetBytes(m.Groups[1].Value.ToUpperInvariant());
                Array.Copy(name, 0, header, nOffset, Math.Min(name.Length, 10));
                header[nOffset + 11] = (byte)cType;
                header[nOffset + 16] = (byte)nLength;
                header[nOffset + 17] = (byte)nDecimals;
                nRecordLength += nLength;
            }
            header[0] = 0x03;
            BitConverter.GetBytes((short)header.Length).CopyTo(header, 8);
            BitConverter.GetBytes((short)nRecordLength).CopyTo(header, 10);
            // Language driver: 0x65 for the DOS Cyrillic code page, 0x01 for the US one.
            header[29] = (byte)(enc.CodePage == 866 ? 0x65 : enc.CodePage == 437 ? 0x01 : 0);
            header[header.Length - 1] = 0x0D;

            using (FileStream fs = new FileStream(strFile, FileMode.CreateNew))
            {
                fs.Write(header, 0, header.Length);
                fs.WriteByte(0x1A);
                Stamp(fs, 0);
            }
        }

        private static void Insert(string strFile, string[] strsColumns, List<OleDbParameter> lstParams, Encoding enc)
        {
            using (FileStream fs = new FileStream(strFile, FileMode.Open, FileAccess.ReadWrite))
            {
                BinaryReader br = new BinaryReader(fs);
                fs.Position = 4;
                int nRecords = br.ReadInt32();
                int nHeaderLength = br.ReadInt16();
                int nRecordLength = br.ReadInt16();

                // Field descriptors: name -> (type, offset in the record, length, decimals).
                Dictionary<string, int[]> fields = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
                int nFieldOffset = 1;
                for (int nPos = 32; nPos + 32 < nHeaderLength; nPos += 32)
                {
                    fs.Position = nPos;
                    byte[] desc = br.ReadBytes(32);
                    int nLength = desc[16];
                    fields[Encoding.ASCII.GetString(desc, 0, 11).TrimEnd('\0')] = new int[] { desc[11], nFieldOffset, nLength, desc[17] };
                    nFieldOffset += nLength;
                }

                byte[] record = new byte[nRecordLength];
                for (int i = 0; i < record.Length; i++)
                    record[i] = (byte)' ';
                for (int i = 0; i < strsColumns.Length; i++)
                {
                    string strColumn = strsColumns[i].Trim().Trim('[', ']');
                    int[] f;
                    if (!fields.TryGetValue(strColumn, out f))
                        throw new OleDbException(string.Format("The INSERT INTO statement contains the following unknown field name: '{0}'.", strColumn), OleDbException.DbEErrorsInCommand);
                    byte[] value = Format((char)f[0], f[2], f[3], lstParams[i].Value, enc);
                    Array.Copy(value, 0, record, f[1], Math.Min(value.Length, f[2]));
                }

                fs.Position = nHeaderLength + (long)nRecords * nRecordLength;
                fs.Write(record, 0, record.Length);
                fs.WriteByte(0x1A);
                Stamp(fs, nRecords + 1);
            }
        }

        // Values as dBASE keeps them: text left-aligned, dates as yyyyMMdd, numbers right-aligned;
        // an empty value stays blank. The DOS Cyrillic code page has no Ukrainian і/І: they are
        // written as the Latin i/I.
        private static byte[] Format(char cType, int nLength, int nDecimals, object value, Encoding enc)
        {
            if (value == null || value == DBNull.Value)
                return new byte[0];
            if (cType == 'C')
                return enc.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture).Replace('і', 'i').Replace('І', 'I'));
            if (cType == 'D')
                return Encoding.ASCII.GetBytes(Convert.ToDateTime(value).ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            string strNumber = Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString("F" + nDecimals, CultureInfo.InvariantCulture);
            if (strNumber.Length > nLength)
                throw new OleDbException("Numeric field overflow.", OleDbException.DbEErrorsInCommand);
            return Encoding.ASCII.GetBytes(strNumber.PadLeft(nLength));
        }

        // Date of the last update and the record count.
        private static void Stamp(FileStream fs, int nRecords)
        {
            DateTime dt = DateTime.Today;
            fs.Position = 1;
            fs.Write(new byte[] { (byte)(dt.Year - 1900), (byte)dt.Month, (byte)dt.Day }, 0, 3);
            fs.Write(BitConverter.GetBytes(nRecords), 0, 4);
        }
    }
}
