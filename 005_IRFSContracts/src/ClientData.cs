/*
 * Packages client records for transfer: a success flag, a clients table, a related persons table,
 * and a message that defaults to empty.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace IRFSContracts
{
    [DataContract]
    [Serializable]
    public class ClientData
    {
        [DataMember]
        public bool bIsSuccess;
        [DataMember]
        public DataTable tblClients;
        [DataMember]
        public DataTable tblClientPersons;
        [DataMember]
        public String strMsg = String.Empty;
    }
}
