/*
 * Carries an extract over a date range: a success flag, optional start and end dates, balance and
 * movement tables, and a message defaulting to empty.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace IRFSContracts
{
    [DataContract]
    [Serializable]
    public class ClientExtractByPeriod
    {
        [DataMember]
        public bool bIsSuccess;
        /// <summary>
        /// Nullable so an open range can be expressed; null means that bound was not given,
        /// matching the nullable dates GetClientExtractOnAccountByPeriod accepts.
        /// </summary>
        [DataMember]
        public DateTime? DateStart;
        [DataMember]
        public DateTime? DateEnd;
        [DataMember]
        public DataTable tblSaldo;
        [DataMember]
        public DataTable tblExtracts;
        [DataMember]
        public String strMsg = String.Empty;
    }
}
