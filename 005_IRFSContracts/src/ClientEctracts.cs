/*
 * Carries a client extract for transfer: a success flag, a balances table, a movements table, and
 * a message that defaults to empty.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace IRFSContracts
{
    [DataContract]
    [Serializable]
    public class ClientEctracts
    {
        [DataMember]
        public bool bIsSuccess;
        [DataMember]
        public DataTable tblSaldo;
        [DataMember]
        public DataTable tblExtracts;
        [DataMember]
        public String strMsg = String.Empty;
    }
}
