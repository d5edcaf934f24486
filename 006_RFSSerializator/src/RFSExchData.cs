/*
 * Serializable struct holding two byte arrays and an int length.
 */
using System;

namespace RFSSerializator
{
    [Serializable]
    public struct RFSExchData
    {
        public byte[] rawData;
        public int    nDataLen;
        public byte[] rawHash;
    }
}
