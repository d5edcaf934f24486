/*
 * Holds extended sign-in data: login and password, a raw client public key with its hash, a
 * version string, a raw client certificate and an integer tMediaType.
 */
using System;
using System.Runtime.Serialization;

namespace IRFSContracts
{
    [DataContract]
    [Serializable]
    public struct UserAuthData_ext
    {

        [DataMember]
        public string strLogin;
        [DataMember]
        public string strPwd;
        
        [DataMember]
        public byte[] rawCliPublicKey;

        [DataMember]
        public byte[] rawHashPublicKey;

        [DataMember]
        public string strVersion;

        [DataMember]
        public byte[] rawClientCertificate;

        /// <summary>
        /// A plain int with no enum attached, so any value passes through the contract unchecked.
        /// </summary>
        [DataMember]
        public int tMediaType;
    }
}
