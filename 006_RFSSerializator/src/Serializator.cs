/*
 * Static helpers that turn database rows into byte buffers and back. GetBytesFromDocument checks
 * that a document row holds its data, both arm IDs and both signatures, then passes them to
 * RFSSendDocRequest.Serialize for the binary format. The Document and Guarant pairs instead copy
 * one row into a typed DataSetRFS table and round-trip it as UTF-8 XML, using that table's schema
 * on both sides. Every method catches exceptions and reports failure as a null result plus a
 * message in strExMsg.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Text;

namespace RFSSerializator
{
    public static class Serializator 
    {
        /// <summary>
        /// The checks run in a fixed order and the first missing value decides the message. An
        /// unknown column name, or a byte column that does not hold an array, throws and is caught
        /// with a generic message. On success strExMsg is whatever RFSSendDocRequest.Serialize
        /// sets.
        /// </summary>
        public static byte[] GetBytesFromDocument(int nDocumentID, DataRow dtr, out string strExMsg)
        {
            try
            {
                if(dtr == null)
                {
                    strExMsg = "Serializator.GetBytesFromDocument : Дані відсутні.";
                    return null;
                }
                strExMsg = string.Empty;

                if (Convert.IsDBNull(dtr["RawData"]))
                {
                    strExMsg = "Serializator.GetBytesFromDocument : Підписані дані відсутні.";
                    return null;
                }
                if (Convert.IsDBNull(dtr["SignArmID1"]))
                {
                    strExMsg = "Serializator.GetBytesFromDocument : Відсутній ArmID1 для Підпис 1.";
                    return null;
                }
                if (Convert.IsDBNull(dtr["RawSign1"]))
                {
                    strExMsg = "Serializator.GetBytesFromDocument : Відсутній Підпис 1."; 
                    return null;
                }
                if (Convert.IsDBNull(dtr["SignArmID2"]))
                {
                    strExMsg = "Serializator.GetBytesFromDocument : Відсутній ArmID2 для Підпис 2.";
                    return null;
                }
                if (Convert.IsDBNull(dtr["RawSign2"]))
                {
                    strExMsg = "Serializator.GetBytesFromDocument : Відсутній Підпис 2.";
                    return null;
                }

                // The casts to byte[] need the byte columns to hold arrays; ToString turns any arm
                // ID value into text.
                return RFSSendDocRequest.Serialize(nDocumentID,
                                                    (byte[])dtr["RawData"], dtr["SignArmID1"].ToString(), (byte[])dtr["RawSign1"], 
                                                    dtr["SignArmID2"].ToString(), (byte[])dtr["RawSign2"], 
                                                    out strExMsg);
            }
            catch(Exception exc)
            {
                strExMsg = "Serializator.GetBytesFromDocument : " + exc.Message;
                return null;
            }
        }

        /// <summary>
        /// ImportRow copies the row, so the caller's table is not changed. WriteXml gets no schema,
        /// so the output holds only data, and reading it back needs a table that already defines
        /// the columns, as DeserializeDocument does. Unlike GetBytesFromDocument, strExMsg holds
        /// the bare exception message with no method prefix.
        /// </summary>
        public static byte[] SerializeDocument(DataRow dtr, out string strExMsg)
        {
            byte[]  retVal = null;
            strExMsg = string.Empty;
            try
            {
                using (DataSetRFS.tblDocumentsDataTable dt = new DataSetRFS.tblDocumentsDataTable())
                {
                    dt.ImportRow(dtr);
                    using (MemoryStream str = new MemoryStream())
                    {
                        XmlWriterSettings xwS = new XmlWriterSettings();
                        xwS.Encoding = Encoding.UTF8;
                        XmlWriter wr = XmlWriter.Create(str, xwS);
                        dt.WriteXml(wr);
                        // XmlWriter buffers output: flush it before the array is taken.
                        wr.Flush();
                        retVal = str.ToArray();
                        // Closing after ToArray does not affect retVal, which is already a
                        // separate copy of the bytes.
                        wr.Close();
                        str.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                strExMsg = exc.Message;
            }
            return retVal;
        }

        /// <summary>
        /// The typed table's built-in schema lets ReadXml load data-only XML. Only the first row is
        /// returned and any further rows are ignored. Zero rows give null with a message. A null
        /// rawData makes the MemoryStream constructor throw, which is caught.
        /// </summary>
        public static DataRow DeserializeDocument(byte[] rawData, out string strExMsg)
        {
            DataRow  retVal = null;
            strExMsg = string.Empty;
            try
            {
                using (DataSetRFS.tblDocumentsDataTable dt = new DataSetRFS.tblDocumentsDataTable())
                {
                    using (MemoryStream str = new MemoryStream(rawData))
                    {
                        dt.ReadXml(str);
                        str.Close();
                    }
                    if (dt.Rows.Count <= 0)
                    {
                        strExMsg = "Дані відсутні !";
                    }
                    else
                    {
                        // The returned row belongs to the table created here, not to any table of
                        // the caller.
                        retVal = dt.Rows[0];
                    }
                }
            }
            catch(Exception exc)
            {
                strExMsg = exc.Message;
            }
            return retVal;
        }

        /// <summary>
        /// Follows the same steps as SerializeDocument, but imports the row into the
        /// guarantee-request table and serializes it with that table's schema.
        /// </summary>
        public static byte[] SerializeGuarant(DataRow dtr, out string strExMsg)
        {
            byte[] retVal = null;
            strExMsg = string.Empty;
            try
            {
                using (DataSetRFS.tblGuaranteeRequestDataTable dt = new DataSetRFS.tblGuaranteeRequestDataTable())
                {
                    dt.ImportRow(dtr);
                    using (MemoryStream str = new MemoryStream())
                    {
                        XmlWriterSettings xwS = new XmlWriterSettings();
                        xwS.Encoding = Encoding.UTF8;
                        XmlWriter wr = XmlWriter.Create(str, xwS);
                        dt.WriteXml(wr);
                        // As in SerializeDocument, the XML is flushed before ToArray; otherwise
                        // buffered output would be missing from the array.
                        wr.Flush();
                        retVal = str.ToArray();
                        wr.Close();
                        str.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                strExMsg = exc.Message;
            }
            return retVal;
        }
        /// <summary>
        /// Follows DeserializeDocument: returns the first row read into the guarantee-request
        /// table, or null with a message when the XML yields no rows or cannot be parsed.
        /// </summary>
        public static DataRow DeserializeGuarant(byte[] rawData, out string strExMsg)
        {
            DataRow retVal = null;
            strExMsg = string.Empty;
            try
            {
                using (DataSetRFS.tblGuaranteeRequestDataTable dt = new DataSetRFS.tblGuaranteeRequestDataTable())
                {
                    using (MemoryStream str = new MemoryStream(rawData))
                    {
                        dt.ReadXml(str);
                        str.Close();
                    }
                    if (dt.Rows.Count <= 0)
                    {
                        strExMsg = "Дані відсутні !";
                    }
                    else
                    {
                        retVal = dt.Rows[0];
                    }
                }
            }
            catch (Exception exc)
            {
                strExMsg = exc.Message;
            }
            return retVal;
        }
    }
}
