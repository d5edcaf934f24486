/*
 * Carries one batch of extract rows as a DataTable, with a success flag and a message defaulting
 * to empty.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace IRFSContracts
{
    [DataContract]
    [Serializable]
    public class ClientEctractRow
    {
        [DataMember]
        public bool bIsSuccess;
        [DataMember]
        public DataTable tblExtracts;
        [DataMember]
        public String strMsg = String.Empty;
    }
}
