/*
 * Confirms one document by pairing the strArmID with client, document and client-side document
 * identifiers, all plain integers.
 */
using System;
using System.Runtime.Serialization;

namespace IRFSContracts
{
    [DataContract]
    [Serializable]
    public struct DocConfirm
    {
        [DataMember]
        public string strArmID;
        [DataMember]
        public int nClientID;
        [DataMember]
        public int nDocumentID;
        [DataMember]
        public int nСlientDocID;
    }
}
