/*
 * Packs a document ID, its data and two arm ID/signature pairs into one little-endian binary
 * buffer, and unpacks it again. Deserialize must read the fields in exactly the order Serialize
 * writes them, so a change to one side has to be made on the other too. Both methods catch every
 * exception and signal failure by returning null with a prefixed message in strExMsg, which is
 * empty on success.
 */
using System;
using System.IO;

namespace RFSSerializator
{
    /// <summary>
    /// Holds the decoded fields; Deserialize fills all of them from a buffer.
    /// </summary>
    public class RFSSendDocRequest
    {
        public int      nDocumentID;

        public byte[]   rawData;

        public string   strSignArmID1;
        public byte[]   rawSign1;

        public string   strSignArmID2;
        public byte[]   rawSign2;

        public RFSSendDocRequest() { }

        /// <summary>
        /// Arrays are written as an Int32 length followed by the bytes. Strings are written as an
        /// Int32 character count, then BinaryWriter's own 7-bit length prefix and UTF-8 bytes.
        /// Example: ID 7, three data bytes and arm ID "A1" give 4 + 4 + 3 bytes, then 4 bytes
        /// holding 2, one prefix byte 0x02 and 2 text bytes. A null argument fails at .Length, is
        /// caught, and returns null.
        /// </summary>
        public static byte[] Serialize(int nDocumentID, 
                                       byte[] rawData,
                                       string strSignArmID1, byte[] rawSign1,
                                       string strSignArmID2, byte[] rawSign2,
                                       out string strExMsg)
        {
            byte[] retVal = null;
            try
            {
                strExMsg = string.Empty;
                int nLen  = 0;
                using (MemoryStream str = new MemoryStream())
                {
                    using (BinaryWriter wr = new BinaryWriter(str))
                    {
                        wr.Write(nDocumentID);
                        nLen = rawData.Length;
                        wr.Write(nLen);
                        wr.Write(rawData);
                        // String.Length counts chars, not encoded bytes, so for non-ASCII text it
                        // differs from the byte count; Deserialize reads this value and discards
                        // it.
                        nLen = strSignArmID1.Length;
                        wr.Write(nLen);
                        wr.Write(strSignArmID1);
                        nLen = rawSign1.Length;
                        wr.Write(nLen);
                        wr.Write(rawSign1);
                        nLen = strSignArmID2.Length;
                        wr.Write(nLen);
                        wr.Write(strSignArmID2);
                        nLen = rawSign2.Length;
                        wr.Write(nLen);
                        wr.Write(rawSign2);
                        retVal = str.ToArray();
                        wr.Close();
                        str.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                strExMsg = "RFSSendDocRequest.Serialize : " + exc.Message;
            }
            return retVal;
        }

        /// <summary>
        /// Returns null and fills strExMsg when input is null or truncated; ReadBytes returns fewer
        /// bytes on a short stream without throwing, so the last signature's length is checked.
        /// </summary>
        public static RFSSendDocRequest Deserialize(byte[] rawData, out string strExMsg)
        {
            RFSSendDocRequest retVal = null;
            try
            {
                strExMsg = string.Empty;
                int nLen = 0;
                using (MemoryStream str = new MemoryStream(rawData))
                {
                    retVal = new RFSSendDocRequest();
                    using (BinaryReader rd = new BinaryReader(str))
                    {
                        str.Position = 0;
                        retVal.nDocumentID = rd.ReadInt32();
                        nLen = rd.ReadInt32();
                        // If nLen exceeds the bytes left, ReadBytes returns a shorter array and
                        // the next ReadInt32 throws EndOfStreamException. A negative nLen makes
                        // ReadBytes throw.
                        retVal.rawData = rd.ReadBytes(nLen);
                        nLen = rd.ReadInt32();
                        // The char count just read is unused here: ReadString relies on its own
                        // length prefix.
                        retVal.strSignArmID1 = rd.ReadString();     // len
                        nLen = rd.ReadInt32();
                        retVal.rawSign1 = rd.ReadBytes(nLen);
                        nLen = rd.ReadInt32();
                        retVal.strSignArmID2 = rd.ReadString();     // len
                        nLen = rd.ReadInt32();
                        retVal.rawSign2 = rd.ReadBytes(nLen);
                        if (retVal.rawSign2.Length != nLen)
                            throw new EndOfStreamException();
                        rd.Close();
                        str.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                // The object was created before reading began, so it is reset here and a partly
                // filled result is not returned.
                retVal = null;
                strExMsg = "RFSSendDocRequest.Deserialize : " + exc.Message;
            }
            return retVal;
        }
    }
}
