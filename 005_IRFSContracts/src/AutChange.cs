/*
 * Carries a credentials change: the current login and password, the replacement login and
 * password, and the strArmID they apply to.
 */
using System;
using System.Runtime.Serialization;

namespace IRFSContracts
{
    [DataContract]
    [Serializable]
    public struct AutChange
    {
        [DataMember]
        public string strArmID;
        [DataMember]
        public string strLogin;
        [DataMember]
        public string strPwd;
        [DataMember]
        public string strNewLogin;
        [DataMember]
        public string strNewPwd;
    }
}
