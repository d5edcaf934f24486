/*
 * Defines what Autentification returns: a success flag with a message, broker and client
 * identifiers, certificate and message byte blocks each paired with a hash, and an optional
 * VersionUpdate.
 */
using System;
using System.Runtime.Serialization;

namespace IRFSContracts
{
    [DataContract]
    [Serializable]
    public struct AutResponse
    {
        [DataMember]
        public bool bIsSuccess;
        [DataMember]
        public string strMessage;
        [DataMember]
        public string strBrokerID;
        [DataMember]
        public int nClientID;
        [DataMember]
        public byte[] rawSrvCertificate;
        [DataMember]
        public byte[] rawHashCertificate;
        [DataMember]
        public byte[] rawMsgForCli;
        [DataMember]
        public byte[] rawHashMsgForCli;
        [DataMember]
        public byte[] rawUserCertEncrypt;
        [DataMember]
        public string TSPServer;
        /// <summary>
        /// A class member inside a struct, so it stays null unless the service assigns one; callers
        /// must null-check it before reading the download details.
        /// </summary>
        [DataMember]
        public VersionUpdate VersionUpdate;
    }

    [Serializable]
    [DataContract]
    public class VersionUpdate
    {
        /// <summary>
        /// Always replaces the empty Message default with a fixed notice asking the user to
        /// download the new version, then stores the page, archive and compare flag.
        /// </summary>
        public VersionUpdate(string httpPage, string zipFile, bool IsNeedCompare)
        {
            Message = "\r\nДля продовження роботи з Платіжним Терминалом завантажте\r\nНОВУ версію на сайті Платіжної організвції";
            this.httpPage = httpPage;
            this.zipFile = zipFile;
            this.IsNeedCompare = IsNeedCompare;
        }

        [DataMember]
        public bool IsNeedCompare;

        /// <summary>
        /// The initializer runs before the constructor body, so objects built here end with the
        /// fixed notice; on DataContractSerializer deserialization neither runs, and absent members
        /// arrive as null.
        /// </summary>
        [DataMember]
        public string Message = String.Empty;

        [DataMember]
        public string httpPage = String.Empty;

        [DataMember]
        public string zipFile = String.Empty;
    }
}
