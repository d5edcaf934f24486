/*
 * Holds a serializable sign-in request: identifiers, login and password, a raw public key with its
 * hash, and a version string, all carried as plain data-contract members.
 */
using System;
using System.Runtime.Serialization;

namespace IRFSContracts
{
    [DataContract]
    [Serializable]
    public struct AutRequest
    {
        [DataMember]
        public string strArmID;
        [DataMember]
        public string strBrokerID;
        [DataMember]
        public string strLogin;
        [DataMember]
        public string strPwd;
        /// <summary>
        /// The key and its hash travel as separate byte arrays, and nothing in this type checks
        /// that one matches the other.
        /// </summary>
        [DataMember]
        public byte[] rawPK;
        [DataMember]
        public byte[] rawPKHash;
        [DataMember]
        public string strVersion;
    }
}
