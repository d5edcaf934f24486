// Stand-in for the bank's RFS server: the operations of IRFSContract that MileRo calls, working on the server's
// data; the others throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;

using ElveRel;
using IRFSContracts;
using RFSSerializator;
using Secure;

namespace RfsServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    public class RfsService : IRFSContract
    {
        private const string GOST34311_OID = "1.2.804.2.1.1.1.1.2.1";
        private const int DocStateReceived = 2;

        private readonly RfsHost server = OperationContext.Current.Host.Extensions.Find<RfsHostExtension>().Server;
        private DataSet Data { get { return server.Data; } }
        private DataRow user;
        private string strSessionArmID;
        private byte[] rawKey;

        private static byte[] Gost34311(byte[] rawData)
        {
            BridaVia.Algorithms.MessageDigestAlg hash = new BridaVia.Algorithms.CryptolibAlgFactory().getDigestAlg(GOST34311_OID, null, null);
            hash.update(rawData);
            return hash.getDigest();
        }

        private int ClientID { get { return (int)user["ClientID"]; } }

        /// <summary>The session's client's rows of a table, as a new table with the same schema.</summary>
        private static DataTable Rows(DataTable tbl, Func<DataRow, bool> match)
        {
            DataTable result = tbl.Clone();
            foreach (DataRow dr in tbl.Rows)
                if (match(dr)) result.ImportRow(dr);
            return result;
        }

        private void CheckSession(string strArmID)
        {
            if (rawKey == null || strArmID != strSessionArmID)
                throw new FaultException("Сесію не встановлено.");
        }

        private object Extract(byte[] rawData)
        {
            object obj = CSecure.ExtractMsg(rawData, rawKey);
            if (obj == null) throw new FaultException("Дані пошкоджені.");
            return obj;
        }

        public AutResponse Autentification(string strArmID, byte[] rawRequest)
        {
            AutResponse resp = new AutResponse();
            byte[] rawData = null;
            BridaVia.Certificate certSigner;
            string strError;
            if (!CryptoService.SignVerifyWithSignerCert(rawRequest, null, ref rawData, out certSigner, out strError))
            {
                resp.strMessage = "Підпис запиту невірний. " + strError;
                return resp;
            }
            AutRequest req;
            using (MemoryStream ms = new MemoryStream(rawData))
                req = (AutRequest)new BinaryFormatter().Deserialize(ms);
            if (req.strArmID != strArmID || !CSecure.CompareHash(req.rawPK, certSigner.getPublicKey()) ||
                !CSecure.CompareHash(Gost34311(req.rawPK), req.rawPKHash))
            {
                resp.strMessage = "Запит не відповідає сертифікату підписувача.";
                return resp;
            }
            lock (Data)
            {
                user = Data.Tables["tblUsers"].Rows.Cast<DataRow>().FirstOrDefault(u =>
                    (string)u["Login"] == req.strLogin && (string)u["Pwd"] == req.strPwd && (string)u["ArmID"] == strArmID);
                if (user == null)
                {
                    resp.strMessage = "Невірний логін або пароль.";
                    return resp;
                }
                resp.strBrokerID = Data.Tables["tblClients"].Rows.Find(ClientID)["BrokerID"].ToString();
            }
            byte[] rawMsgForCli;
            rawKey = CryptoService.GenerateSessionKeyA(certSigner, out rawMsgForCli);
            strSessionArmID = strArmID;
            resp.bIsSuccess = true;
            resp.strMessage = String.Empty;
            resp.nClientID = ClientID;
            resp.rawSrvCertificate = server.Certificate.getEncoded();
            resp.rawHashCertificate = Gost34311(resp.rawSrvCertificate);
            resp.rawMsgForCli = rawMsgForCli;
            resp.rawHashMsgForCli = Gost34311(rawMsgForCli);
            resp.TSPServer = String.Empty;
            return resp;
        }

        public void Logout(string strArmID)
        {
            if (strArmID != strSessionArmID) return;
            rawKey = null;
            user = null;
        }

        public byte[] GetClientData(string strArmID)
        {
            CheckSession(strArmID);
            ClientData cd = new ClientData();
            lock (Data)
            {
                cd.tblClients = Rows(Data.Tables["tblClients"], r => (int)r["ClientID"] == ClientID);
                cd.tblClientPersons = Rows(Data.Tables["tblClientPersons"], r => (int)r["ClientID"] == ClientID);
            }
            cd.bIsSuccess = true;
            return CSecure.PackMsg(cd, rawKey);
        }

        public byte[] GetClientAccounts(string strArmID)
        {
            CheckSession(strArmID);
            ClientAccounts ca = new ClientAccounts();
            lock (Data)
            {
                ca.tblAcc = Rows(Data.Tables["tblAcc"], r => (int)r["ClientID"] == ClientID);
                ca.tblAccType = Data.Tables["tblAccType"].Copy();
            }
            ca.bIsSuccess = true;
            return CSecure.PackMsg(ca, rawKey);
        }

        public byte[] GetModyfiedBanks(string strArmID, DateTime dtLastModify, out string strExMsg)
        {
            CheckSession(strArmID);
            strExMsg = String.Empty;
            lock (Data)
                return CSecure.PackMsg(Rows(Data.Tables["tblBanks"], r => (DateTime)r["ModifyDate"] > dtLastModify), rawKey);
        }

        public byte[] GetClientExstracts(string strArmID, DateTime dtOnDate, bool bIsVirtual)
        {
            CheckSession(strArmID);
            ClientEctracts ce = new ClientEctracts();
            lock (Data)
            {
                HashSet<string> accounts = new HashSet<string>(Data.Tables["tblAcc"].Rows.Cast<DataRow>()
                    .Where(r => (int)r["ClientID"] == ClientID).Select(r => (string)r["Account"]));
                ce.tblSaldo = Rows(Data.Tables["tblSaldo"], r => accounts.Contains((string)r["Account"]) && ((DateTime)r["SaldoDate"]).Date == dtOnDate.Date);
                ce.tblExtracts = Rows(Data.Tables["tblExtracts"], r => accounts.Contains((string)r["Account"]) && ((DateTime)r["ExtractDate"]).Date == dtOnDate.Date);
            }
            ce.bIsSuccess = true;
            return CSecure.PackMsg(ce, rawKey);
        }

        /// <summary>Verifies the document's two signatures and stores it under the client's document id; returns the DocumentID.</summary>
        public int PutDocument(string strArmID, byte[] rawData, out string strExMsg)
        {
            CheckSession(strArmID);
            RFSSendDocRequest req = RFSSendDocRequest.Deserialize((byte[])Extract(rawData), out strExMsg);
            if (req == null) return -1;
            foreach (byte[] rawSign in new[] { req.rawSign1, req.rawSign2 })
            {
                byte[] rawSigned = req.rawData;
                if (!CryptoService.SignVerify(rawSign, ref rawSigned, out strExMsg) || !CSecure.CompareHash(rawSigned, req.rawData))
                {
                    strExMsg = "Підпис документа невірний. " + strExMsg;
                    return -1;
                }
            }
            strExMsg = String.Empty;
            lock (Data)
            {
                DataTable tbl = Data.Tables["tblDocuments"];
                DataRow dr = tbl.Rows.Cast<DataRow>().FirstOrDefault(r => (int)r["ClientID"] == ClientID && (int)r["ClientDocID"] == req.nDocumentID);
                if (dr == null)
                {
                    dr = tbl.NewRow();
                    dr["DocumentID"] = dr["DocResponseID"] = tbl.Rows.Cast<DataRow>().Select(r => (int)r["DocumentID"]).DefaultIfEmpty(0).Max() + 1;
                    dr["ClientID"] = ClientID;
                    dr["ClientDocID"] = req.nDocumentID;
                    DataRow client = Data.Tables["tblClients"].Rows.Find(ClientID);
                    dr["BrokerID"] = client["BrokerID"];
                    dr["Edrpou"] = client["Edrpou"];
                    tbl.Rows.Add(dr);
                }
                dr["RawData"] = req.rawData;
                dr["SignArmID1"] = req.strSignArmID1;
                dr["RawSign1"] = req.rawSign1;
                dr["SignArmID2"] = req.strSignArmID2;
                dr["RawSign2"] = req.rawSign2;
                dr["DocumentStateID"] = DocStateReceived;
                dr["IsReceived"] = true;
                dr["ReceiveMsg"] = "Документ отримано банком";
                dr["ModifyDate"] = DateTime.Now;
                server.Save();
                return (int)dr["DocumentID"];
            }
        }

        public byte[] GetModyfiedDocuments(string strArmID, DateTime dtLastModify, out string strExMsg)
        {
            CheckSession(strArmID);
            List<byte[]> lst = new List<byte[]>();
            strExMsg = String.Empty;
            lock (Data)
                foreach (DataRow dr in Data.Tables["tblDocuments"].Rows)
                    if ((int)dr["ClientID"] == ClientID && (DateTime)dr["ModifyDate"] > dtLastModify)
                        lst.Add(RFSSendDocResponse.Serialize(dr, out strExMsg));
            return CSecure.PackMsg(lst, rawKey);
        }

        /// <summary>Stores a new guarantee request of the session's client; returns its GuaranteeID.</summary>
        public int PutGuaranteeRequests(string strArmID, byte[] rawData, out string strExMsg)
        {
            CheckSession(strArmID);
            DataRow drReq = Serializator.DeserializeGuarant((byte[])Extract(rawData), out strExMsg);
            if (drReq == null) return -1;
            if (Convert.ToInt32(drReq["ClientID"]) != ClientID)
            {
                strExMsg = "Заява іншого клієнта.";
                return -1;
            }
            lock (Data)
            {
                DataTable tbl = Data.Tables["tblGuaranteeRequest"];
                DataRow dr = tbl.NewRow();
                foreach (DataColumn col in drReq.Table.Columns)
                    if (tbl.Columns.Contains(col.ColumnName)) dr[col.ColumnName] = drReq[col];
                dr["GuaranteeID"] = tbl.Rows.Cast<DataRow>().Select(r => (int)r["GuaranteeID"]).DefaultIfEmpty(0).Max() + 1;
                dr["ModifyDate"] = DateTime.Now;
                tbl.Rows.Add(dr);
                server.Save();
                return (int)dr["GuaranteeID"];
            }
        }

        public byte[] GetModyfiedGuaranteeRequests(string strArmID, DateTime dtLastModify, out string strExMsg)
        {
            CheckSession(strArmID);
            List<byte[]> lst = new List<byte[]>();
            strExMsg = String.Empty;
            lock (Data)
                foreach (DataRow dr in Data.Tables["tblGuaranteeRequest"].Rows)
                    if ((int)dr["ClientID"] == ClientID && (DateTime)dr["ModifyDate"] > dtLastModify)
                        lst.Add(Serializator.SerializeGuarant(dr, out strExMsg));
            return CSecure.PackMsg(lst, rawKey);
        }

        /// <summary>Changes the session user's login and password; the current ones must match, the new login be free.</summary>
        public bool ChangeAutData(string strArmID, byte[] rawData, out string strExMsg)
        {
            CheckSession(strArmID);
            AutChange aut = (AutChange)Extract(rawData);
            strExMsg = String.Empty;
            lock (Data)
            {
                if (aut.strArmID != strArmID || aut.strLogin != (string)user["Login"] || aut.strPwd != (string)user["Pwd"])
                    strExMsg = "Невірний логін або пароль.";
                else if (String.IsNullOrEmpty(aut.strNewLogin) || String.IsNullOrEmpty(aut.strNewPwd))
                    strExMsg = "Новий логін або пароль порожній.";
                else if (Data.Tables["tblUsers"].Rows.Cast<DataRow>().Any(u => u != user && (string)u["Login"] == aut.strNewLogin))
                    strExMsg = "Логін " + aut.strNewLogin + " вже використовується.";
                if (strExMsg.Length > 0) return false;
                user["Login"] = aut.strNewLogin;
                user["Pwd"] = aut.strNewPwd;
                server.Save();
            }
            return true;
        }

        #region Не підтримується заглушкою

        public TradeLimits GetLimitsOnCurrentTime(string strArmID) { throw new NotSupportedException(); }
        public byte[] GetLimitsOnAccounts(string strArmID, out string strMsg) { throw new NotSupportedException(); }
        public void PutDocuments(string strArmID, byte[] rawData) { throw new NotSupportedException(); }
        public void PutConfirmation(string strArmID, byte[] rawData) { throw new NotSupportedException(); }
        public byte[] GetModyfiedDocumentsCount(string strArmID, DateTime dtLastModify, out string strExMsg) { throw new NotSupportedException(); }
        public byte[] GetModyfiedDocumentNext(string strArmID, DateTime dtLastModify, int nNextDoc, out string strExMsg) { throw new NotSupportedException(); }
        public byte[] GetNewCreatedDocumentsCount(string strArmID, out string strExMsg) { throw new NotSupportedException(); }
        public byte[] GetNewCreatedDocumentNext(string strArmID, int nNextDoc, out string strExMsg) { throw new NotSupportedException(); }
        public byte[] GetNewCreatedDocuments(string strArmID, out string strExMsg) { throw new NotSupportedException(); }
        public byte[] GetDeletedDocuments(string strArmID, DateTime dtLastModify, out string strExMsg) { throw new NotSupportedException(); }
        public int GetDocumentID(string strArmID, int nClientDocID, out string strExMsg) { throw new NotSupportedException(); }
        public byte[] GetClientSaldoOnAccounts(string strArmID, DateTime dtOnDate) { throw new NotSupportedException(); }
        public byte[] GetClientExstractNextRow(string strArmID, DateTime dtOnDate, string strAcc, int mMovementID) { throw new NotSupportedException(); }
        public byte[] GetModyfiedBanksCount(string strArmID, DateTime dtLastModify, out string strExMsg) { throw new NotSupportedException(); }
        public byte[] GetModyfiedBankNext(string strArmID, DateTime dtLastModify, int nNextBank, out string strExMsg) { throw new NotSupportedException(); }
        public byte[] GetClientExtractOnAccountByPeriod(string strArmID, string strAccount, DateTime? dtDateStart, DateTime? dtDateEnd) { throw new NotSupportedException(); }

        #endregion
    }
}
