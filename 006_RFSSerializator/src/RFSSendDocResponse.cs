/*
 * Turns one DataRow into a compact binary message and reads it back into an object. Serialize
 * reads named columns, replaces DBNull with defaults, and writes five Int32 values, a Boolean, the
 * modify date as an Int64 file time and four length-prefixed strings. Deserialize reads the same
 * sequence into a new instance. Neither side checks the other, so a field that is added or moved
 * must change in both. Errors are caught and reported as a null result with a prefixed message in
 * strExMsg.
 */
using System;
using System.Data;
using System.IO;

namespace RFSSerializator
{
    public class RFSSendDocResponse
    {
        public bool bIsReceived;

        /// <summary>
        /// -1 marks an absent ID, the same value Serialize writes for DBNull columns.
        /// </summary>
        public int  nDocResponseID  = -1;
        public int  nDocumentID     = -1;
        public int  nClientDocID    = -1;
        public int  nDocumentStateID= -1;
        public int  nPayerClientID  = -1;

        /// <summary>
        /// Set to local time when the object is built; Deserialize overwrites it.
        /// </summary>
        public DateTime dtModifyDate = DateTime.Now;
        public string   strDocumentNum  = string.Empty;
        public string   strPayerBrokerID= string.Empty;
        public string   strPayerEdrpou  = string.Empty;
        public string   strReceiveMsg   = string.Empty;

        public RFSSendDocResponse()
        {
        }

        /// <summary>
        /// Three column names differ from the field names: ClientID feeds nPayerClientID, BrokerID
        /// feeds strPayerBrokerID and Edrpou feeds strPayerEdrpou. A missing column throws
        /// ArgumentException, which is caught. With four empty strings the output is 20 + 1 + 8 + 4
        /// = 33 bytes, because each empty string costs one prefix byte.
        /// </summary>
        public static byte[] Serialize(DataRow dtr, out string strExMsg)
        {
            byte[] retVal = null;
            try
            {
                strExMsg = string.Empty;

                int  nDocResponseID  = Convert.IsDBNull(dtr["DocResponseID"])   ? -1 : Convert.ToInt32(dtr["DocResponseID"]);
                int  nDocumentID     = Convert.IsDBNull(dtr["DocumentID"])      ? -1 : Convert.ToInt32(dtr["DocumentID"]);
                int  nClientDocID    = Convert.IsDBNull(dtr["ClientDocID"])     ? -1 : Convert.ToInt32(dtr["ClientDocID"]);
                int  nDocumentStateID= Convert.IsDBNull(dtr["DocumentStateID"]) ? -1 : Convert.ToInt32(dtr["DocumentStateID"]);
                int  nPayerClientID  = Convert.IsDBNull(dtr["ClientID"])        ? -1 : Convert.ToInt32(dtr["ClientID"]);

                // DBNull becomes false, so the receiver cannot tell a null column from an explicit
                // false.
                bool bIsReceived = !Convert.IsDBNull(dtr["IsReceived"]) && Convert.ToBoolean(dtr["IsReceived"]);
                // A null date is replaced by the time of serialization, so the receiver cannot see
                // that the column was empty.
                DateTime dtModifyDate = Convert.IsDBNull(dtr["ModifyDate"]) ? DateTime.Now : Convert.ToDateTime(dtr["ModifyDate"]);

                // DBNull.ToString returns an empty string, so null text columns arrive empty
                // instead of failing.
                string strDocumentNum   = dtr["DocumentNum"].ToString();
                string strPayerBrokerID = dtr["BrokerID"].ToString();
                string strPayerEdrpou   = dtr["Edrpou"].ToString();
                string strReceiveMsg    = dtr["ReceiveMsg"].ToString();

                using (MemoryStream str = new MemoryStream())
                {
                    using (BinaryWriter wr = new BinaryWriter(str))
                    {
                        wr.Write(nDocResponseID);
                        wr.Write(nDocumentID);
                        wr.Write(nClientDocID);
                        wr.Write(nDocumentStateID);
                        wr.Write(nPayerClientID);

                        wr.Write(bIsReceived);
                        // ToFileTime converts to UTC ticks counted from 1601. Earlier dates throw
                        // ArgumentOutOfRangeException, and the row then yields null.
                        wr.Write(dtModifyDate.ToFileTime());

                        wr.Write(strDocumentNum);
                        wr.Write(strPayerBrokerID);
                        wr.Write(strPayerEdrpou);
                        wr.Write(strReceiveMsg);

                        retVal = str.ToArray();
                        wr.Close();
                        str.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                retVal = null;
                strExMsg = "RFSSendDocResponse.Serialize : " + exc.Message;
            }
            return retVal;
        }

        /// <summary>
        /// A buffer shorter than the layout throws EndOfStreamException and yields null. Bytes
        /// after the last string are ignored.
        /// </summary>
        public static RFSSendDocResponse Deserialize(byte[] rawData, out string strExMsg)
        {
            RFSSendDocResponse retVal = null;
            try
            {
                strExMsg = string.Empty;
                using (MemoryStream str = new MemoryStream(rawData))
                {
                    retVal = new RFSSendDocResponse();
                    using (BinaryReader rd = new BinaryReader(str))
                    {
                        retVal.nDocResponseID   = rd.ReadInt32();
                        retVal.nDocumentID      = rd.ReadInt32();
                        retVal.nClientDocID     = rd.ReadInt32();
                        retVal.nDocumentStateID = rd.ReadInt32();
                        retVal.nPayerClientID   = rd.ReadInt32();

                        retVal.bIsReceived      = rd.ReadBoolean();
                        // FromFileTime returns local time, so the value is expressed in the
                        // reading machine's time zone.
                        retVal.dtModifyDate     = DateTime.FromFileTime(rd.ReadInt64());
                        retVal.strDocumentNum   = rd.ReadString();
                        retVal.strPayerBrokerID = rd.ReadString();
                        retVal.strPayerEdrpou   = rd.ReadString();
                        retVal.strReceiveMsg    = rd.ReadString();

                        rd.Close();
                        str.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                retVal = null;
                strExMsg = "RFSSendDocResponse.Deserialize : " + exc.Message;
            }
            return retVal;
        }
    }
}
