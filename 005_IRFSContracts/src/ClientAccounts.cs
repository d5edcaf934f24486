/*
 * Packages a client's accounts for transfer: a success flag, a table of account types, the account
 * table, and a message defaulting to empty.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace IRFSContracts
{
    [DataContract]
    [Serializable]
    public class ClientAccounts
    {
        [DataMember]
        public bool bIsSuccess;
        [DataMember]
        public DataTable tblAccType;
        [DataMember]
        public DataTable tblAcc;
        [DataMember]
        public String strMsg = String.Empty;
    }
}
