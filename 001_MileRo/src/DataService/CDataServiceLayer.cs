/*
 * Keeps one shared connection to the RFS server and runs exchange sessions over it, merging the
 * replies into the in-memory DataSetRFS Data. LoginClient calls Autentification, which opens a new
 * channel, and then SetSession, which stores the session key; only after that is IsLoggedIn true.
 * Session runs the chosen groups in a fixed order through Group, which reports each result via
 * Protocol and collects errors without stopping. The groups share the channel, ArmID, the session
 * key used to pack and unpack messages, and the LastUpdate marks. Session ends by logging out and
 * closing the channel, so each exchange needs a new login.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.Text;

using IRFSContracts;
using RFSSerializator;
using Secure;
using MileRo.Documents;

namespace MileRo.DataService
{
    /// <summary>
    /// Шар обміну даними з сервером РФС: канал і ключ сесії після входу (LoginClient), сеанс обміну
    /// та дані, які програма тримає в пам'яті
    /// </summary>
    public sealed class CDataServiceLayer
    {
        /// <summary>
        /// Created once with the type; the private constructor keeps it the only instance, so
        /// channel, session key and Data are shared by every caller.
        /// </summary>
        private static readonly CDataServiceLayer instance = new CDataServiceLayer();

        public static CDataServiceLayer Instance
        {
            get { return instance; }
        }

        private CDataServiceLayer() { }

        /// <summary>
        /// Multicast delegate: SetUpdateProtocolDelegate and RemoveUpdateProtocolDelegate add or
        /// remove handlers, and Protocol invokes all of them with each message.
        /// </summary>
        private UpdateProtocolDelegate evtUpdateProtocol = null;
        private ChannelFactory<IRFSContract> factory = null;
        private IRFSContract channel = null;
        /// <summary>
        /// Key from the login; null means there is no session. Extract and the Put calls use it,
        /// and CloseChannel clears it.
        /// </summary>
        private byte[] rawSessionKey = null;

        /// <summary>
        /// Документи, заявки на гарантію та отримані з РФС таблиці (tblClients, tblAcc, tblAccType,
        /// tblBanks, tblSaldo, tblExtracts, ...)
        /// </summary>
        public readonly DataSetRFS Data = new DataSetRFS();

        /// <summary>
        /// Час останнього оновлення кожної групи даних
        /// </summary>
        public UpdateDateTimeStruct LastUpdate;

        public string ArmID { get; private set; }
        public string BrokerID { get; private set; }
        public int ClientID { get; private set; }

        /// <summary>
        /// Логін і пароль поточного входу (для зміни параметрів доступу)
        /// </summary>
        private string strLogin, strPwd;

        /// <summary>
        /// True only between SetSession and the next CloseChannel. Autentification opens a channel
        /// but leaves the key null, so a channel alone does not count as logged in.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return channel != null && rawSessionKey != null; }
        }

        public void SetUpdateProtocolDelegate(UpdateProtocolDelegate d)
        {
            evtUpdateProtocol += d;
        }

        public void RemoveUpdateProtocolDelegate(UpdateProtocolDelegate d)
        {
            evtUpdateProtocol -= d;
        }

        #region Канал та вхід

        /// <summary>
        /// Новий канал до сервера РФС за адресою з налаштувань
        /// </summary>
        internal static ChannelFactory<IRFSContract> CreateFactory()
        {
            // The quotas are raised to int.MaxValue so large tables and document lists are not
            // rejected by the default message size limits.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            return new ChannelFactory<IRFSContract>(binding, new EndpointAddress(Properties.Settings.Default.RfsServerAddress));
        }

        /// <summary>
        /// Відкриває канал і передає серверу підписаний запит входу
        /// </summary>
        internal AutResponse Autentification(string strArmID, byte[] rawSignedRequest)
        {
            // Any earlier channel is closed first, which also clears the session key, so an old
            // session cannot be used after a new login attempt starts.
            CloseChannel();
            factory = CreateFactory();
            channel = factory.CreateChannel();
            try
            {
                return channel.Autentification(strArmID, rawSignedRequest);
            }
            catch
            {
                // If the call throws, the new channel is released before the exception goes back
                // to LoginUser_1.
                CloseChannel();
                throw;
            }
        }

        /// <summary>
        /// Запам'ятовує дані вдалого входу
        /// </summary>
        internal void SetSession(string strArmID, AutResponse resp, byte[] rawKey, string login, string pwd)
        {
            // Called only after LoginUser_1 has checked the response. Setting rawSessionKey here
            // is what makes IsLoggedIn true; login and pwd are kept for ChangeAutData.
            ArmID = strArmID;
            BrokerID = resp.strBrokerID;
            ClientID = resp.nClientID;
            rawSessionKey = rawKey;
            strLogin = login;
            strPwd = pwd;
        }

        internal void CloseChannel()
        {
            // The key is cleared even when no channel exists, so IsLoggedIn turns false in every
            // case.
            rawSessionKey = null;
            if (factory == null) return;
            try
            {
                ((ICommunicationObject)channel).Close();
                factory.Close();
            }
            catch
            {
                // Close throws on a faulted channel; Abort then releases the factory without the
                // graceful shutdown.
                factory.Abort();
            }
            factory = null;
            channel = null;
        }

        #endregion

        #region Сеанс обміну

        private void Protocol(string strMsg, short nColor)
        {
            // Each message goes to MileRo.log and to every subscribed handler; the first argument
            // is always 0, and nColor is 1 for a group result, -1 for an error and 3 for the start
            // or a clean end.
            CLogger.WriteToLog(strMsg);
            if (evtUpdateProtocol != null) evtUpdateProtocol(0, strMsg, nColor);
        }

        private object Extract(byte[] rawData)
        {
            // Unpacks a server reply with the session key; a null result becomes an exception,
            // which Group reports as that group's failure.
            object obj = CSecure.ExtractMsg(rawData, rawSessionKey);
            if (obj == null) throw new Exception("Відповідь сервера відсутня або пошкоджена.");
            return obj;
        }

        /// <summary>
        /// Додає отриману таблицю до даних програми; рядки з тим самим ключем замінюються
        /// </summary>
        private void MergeTable(DataTable tbl)
        {
            // With preserveChanges false, server values overwrite local ones on matching rows.
            // MissingSchemaAction.Add creates missing tables and columns, and a null table is
            // skipped.
            if (tbl != null) Data.Merge(tbl, false, MissingSchemaAction.Add);
        }

        /// <summary>
        /// Обмін з РФС групами даних, обраними в objs; наприкінці вихід з сесії.
        /// False, якщо вхід не виконано або хоч одна група не вдалася (strErrorMsg - помилки).
        /// </summary>
        public bool Session(UpdateObjectsStruct objs, out string strErrorMsg)
        {
            strErrorMsg = String.Empty;
            if (!IsLoggedIn)
            {
                strErrorMsg = "Вхід до РФС не виконано.";
                Protocol(strErrorMsg, -1);
                return false;
            }

            StringBuilder sbErrors = new StringBuilder();
            Protocol("Початок обміну з РФС", 3);
            try
            {
                // Groups run in this fixed order and each is wrapped by Group, so a failing group
                // is logged and collected while the following groups still run.
                if (objs.bIsAutChange)
                    Group(sbErrors, "Зміна параметрів доступу", delegate { return ChangeAutData(objs.strNewLogin, objs.strNewPwd); });
                if (objs.bIsClientUpdate)
                    Group(sbErrors, "Власні дані", UpdateClient);
                if (objs.bIsRfsAccsUpdate)
                    Group(sbErrors, "Власні рахунки", UpdateAccounts);
                if (objs.bIsBanksUpdate)
                    Group(sbErrors, "Довідник банків", UpdateBanks);
                if (objs.bIsDocsUpdate)
                    Group(sbErrors, "Документи", UpdateDocuments);
                if (objs.bIsGuarantUpdate)
                    Group(sbErrors, "Заяви на гарантію", UpdateGuarantees);
                // Both dtExtract and dtExtractEnd are included; the intermediate statement asks
                // for today only, with bIsVirtual set.
                if (objs.bIsExtract)
                    Group(sbErrors, String.Format("Виписка з {0:dd.MM.yyyy} по {1:dd.MM.yyyy}", objs.dtExtract, objs.dtExtractEnd),
                        delegate { return UpdateExtracts(objs.dtExtract, objs.dtExtractEnd, false); });
                if (objs.bIsExtractVirtual)
                    Group(sbErrors, "Проміжна виписка", delegate { return UpdateExtracts(DateTime.Today, DateTime.Today, true); });
            }
            finally
            {
                // Runs after the groups in every case. Logout failures are only logged, and
                // CloseChannel then drops the key.
                try
                {
                    channel.Logout(ArmID);
                }
                catch (Exception ex)
                {
                    CLogger.WriteToLog(ex.Message);
                }
                CloseChannel();
            }

            // AppendLine leaves a line break after each error and Trim removes the last one. An
            // empty string therefore means every selected group succeeded; two failures give two
            // lines of the form "group: message".
            strErrorMsg = sbErrors.ToString().Trim();
            Protocol("Обмін завершено", strErrorMsg.Length == 0 ? (short)3 : (short)-1);
            return strErrorMsg.Length == 0;
        }

        private delegate string GroupDelegate();

        /// <summary>
        /// Виконує групу обміну: зелений рядок протоколу з її підсумком, червоний з помилкою
        /// </summary>
        private void Group(StringBuilder sbErrors, string strGroup, GroupDelegate job)
        {
            try
            {
                // job() runs while the line is built, so the success line carries the group's own
                // summary, for example "Власні рахунки: рахунків 3" for three accounts.
                Protocol(String.Format("{0}: {1}", strGroup, job()), 1);
            }
            catch (Exception ex)
            {
                string strMsg = String.Format("{0}: {1}", strGroup, ex.Message);
                sbErrors.AppendLine(strMsg);
                Protocol(strMsg, -1);
            }
        }

        private string ChangeAutData(string strNewLogin, string strNewPwd)
        {
            AutChange aut = new AutChange();
            aut.strArmID = ArmID;
            aut.strLogin = strLogin;
            aut.strPwd = strPwd;
            aut.strNewLogin = strNewLogin;
            aut.strNewPwd = strNewPwd;
            string strExMsg;
            // Old and new credentials travel together, packed with the session key. On false,
            // strExMsg becomes the group error and strLogin and strPwd keep their old values; they
            // are replaced only after success.
            if (!channel.ChangeAutData(ArmID, CSecure.PackMsg(aut, rawSessionKey), out strExMsg))
                throw new Exception(strExMsg);
            strLogin = strNewLogin;
            strPwd = strNewPwd;
            return "змінено";
        }

        private string UpdateClient()
        {
            // Taken before the request; it becomes LastUpdate.dtClientUpdate only when the whole
            // group succeeds.
            DateTime dtStart = DateTime.Now;
            ClientData cd = (ClientData)Extract(channel.GetClientData(ArmID));
            if (!cd.bIsSuccess) throw new Exception(cd.strMsg);
            MergeTable(cd.tblClients);
            MergeTable(cd.tblClientPersons);
            // Only the first client row is copied to CClientData, and with no rows the previous
            // values stay. A DBNull in ClientID or IsMemberBank makes Convert throw, which fails
            // the group after the tables were already merged.
            if (cd.tblClients != null && cd.tblClients.Rows.Count > 0)
            {
                DataRow dr = cd.tblClients.Rows[0];
                CClientData.ClientID = Convert.ToInt32(dr["ClientID"]);
                CClientData.BrokerID = dr["BrokerID"].ToString();
                CClientData.Edrpou = dr["Edrpou"].ToString();
                CClientData.IsMemberBank = Convert.ToBoolean(dr["IsMemberBank"]);
                CClientData.ClientName = dr["ClientName"].ToString();
            }
            LastUpdate.dtClientUpdate = dtStart;
            return CClientData.ClientName;
        }

        private string UpdateAccounts()
        {
            DateTime dtStart = DateTime.Now;
            ClientAccounts ca = (ClientAccounts)Extract(channel.GetClientAccounts(ArmID));
            if (!ca.bIsSuccess) throw new Exception(ca.strMsg);
            MergeTable(ca.tblAccType);
            MergeTable(ca.tblAcc);
            LastUpdate.dtRfsAccsUpdate = dtStart;
            // tblAcc may be null; the summary then reports 0 accounts.
            return String.Format("рахунків {0}", ca.tblAcc == null ? 0 : ca.tblAcc.Rows.Count);
        }

        private string UpdateBanks()
        {
            DateTime dtStart = DateTime.Now;
            string strExMsg;
            // Only banks changed since the previous mark are requested. The new mark is the time
            // before this request, so the next call starts no later than this one did. A null
            // reply is a failure described by strExMsg.
            byte[] raw = channel.GetModyfiedBanks(ArmID, LastUpdate.dtBanksUpdate, out strExMsg);
            if (raw == null) throw new Exception(strExMsg);
            DataTable tbl = (DataTable)Extract(raw);
            MergeTable(tbl);
            LastUpdate.dtBanksUpdate = dtStart;
            return String.Format("оновлено банків {0}", tbl.Rows.Count);
        }

        /// <summary>
        /// Відправляє готові документи (DocForSend) та застосовує відповіді сервера за ClientDocID
        /// </summary>
        private string UpdateDocuments()
        {
            DateTime dtStart = DateTime.Now;
            string strExMsg;
            int nSent = 0;
            // Select returns an array, so writing DocumentID inside the loop does not disturb the
            // iteration. The first failed send throws: earlier rows keep their new DocumentID,
            // later rows are not sent, and dtDocsUpdate is not advanced.
            foreach (DataRow dtr in Data.tblDocuments.Select(CDocQueryString.DocForSend))
            {
                byte[] raw = Serializator.GetBytesFromDocument(Convert.ToInt32(dtr["ClientDocID"]), dtr, out strExMsg);
                if (raw == null) throw new Exception(strExMsg);
                int nDocumentID = channel.PutDocument(ArmID, CSecure.PackMsg(raw, rawSessionKey), out strExMsg);
                if (nDocumentID <= 0) throw new Exception(strExMsg);
                dtr["DocumentID"] = nDocumentID;
                nSent++;
            }

            // After sending, the server's changes since dtDocsUpdate arrive as one list of
            // separately serialised responses.
            byte[] rawModified = channel.GetModyfiedDocuments(ArmID, LastUpdate.dtDocsUpdate, out strExMsg);
            if (rawModified == null) throw new Exception(strExMsg);
            List<byte[]> lstResponses = (List<byte[]>)Extract(rawModified);
            foreach (byte[] rawResponse in lstResponses)
            {
                RFSSendDocResponse resp = RFSSendDocResponse.Deserialize(rawResponse, out strExMsg);
                if (resp == null) throw new Exception(strExMsg);
                // Matching is by ClientDocID, for example with the filter "ClientDocID=17". A
                // response with no local row changes nothing, and every matching row is updated.
                foreach (DataRow dtr in Data.tblDocuments.Select("ClientDocID=" + resp.nClientDocID))
                {
                    dtr["DocumentID"] = resp.nDocumentID;
                    dtr["DocumentStateID"] = resp.nDocumentStateID;
                    dtr["ModifyDate"] = resp.dtModifyDate;
                }
            }
            LastUpdate.dtDocsUpdate = dtStart;
            return String.Format("відправлено {0}, отримано відповідей {1}", nSent, lstResponses.Count);
        }

        /// <summary>
        /// Відправляє нові заявки (GuaranteeID &lt; 0) та приймає змінені сервером
        /// </summary>
        private string UpdateGuarantees()
        {
            DateTime dtStart = DateTime.Now;
            string strExMsg;
            int nSent = 0;
            // New local requests carry a negative GuaranteeID. Writing the server id, which is
            // above 0, takes a row out of this filter, so a sent request is not sent again. The
            // first failure stops the loop and leaves dtGuarantUpdate unchanged.
            foreach (DataRow dtr in Data.tblGuaranteeRequest.Select("GuaranteeID<0"))
            {
                byte[] raw = Serializator.SerializeGuarant(dtr, out strExMsg);
                if (raw == null) throw new Exception(strExMsg);
                int nGuaranteeID = channel.PutGuaranteeRequests(ArmID, CSecure.PackMsg(raw, rawSessionKey), out strExMsg);
                if (nGuaranteeID <= 0) throw new Exception(strExMsg);
                dtr["GuaranteeID"] = nGuaranteeID;
                nSent++;
            }

            byte[] rawModified = channel.GetModyfiedGuaranteeRequests(ArmID, LastUpdate.dtGuarantUpdate, out strExMsg);
            if (rawModified == null) throw new Exception(strExMsg);
            List<byte[]> lstRequests = (List<byte[]>)Extract(rawModified);
            foreach (byte[] rawRequest in lstRequests)
            {
                DataRow drNew = Serializator.DeserializeGuarant(rawRequest, out strExMsg);
                if (drNew == null) throw new Exception(strExMsg);
                // Received requests are matched by GuaranteeID. For example, 42 with no local row
                // is imported; otherwise the first match is overwritten, including a row sent and
                // renumbered above in this run.
                DataRow[] rows = Data.tblGuaranteeRequest.Select("GuaranteeID=" + Convert.ToInt32(drNew["GuaranteeID"]));
                if (rows.Length == 0) Data.tblGuaranteeRequest.ImportRow(drNew);
                else rows[0].ItemArray = drNew.ItemArray;
            }
            LastUpdate.dtGuarantUpdate = dtStart;
            return String.Format("відправлено {0}, отримано {1}", nSent, lstRequests.Count);
        }

        /// <summary>
        /// Виписка та сальдо за кожен день періоду
        /// </summary>
        private string UpdateExtracts(DateTime dtFrom, DateTime dtTo, bool bIsVirtual)
        {
            int nRows = 0;
            // Makes one request per calendar day with both ends included, so the 1st to the 3rd of
            // a month makes three calls. A dtFrom after dtTo makes no calls and returns "рядків
            // 0". Only extract rows are counted, not saldo rows, and LastUpdate is not changed.
            for (DateTime dt = dtFrom.Date; dt <= dtTo.Date; dt = dt.AddDays(1))
            {
                ClientEctracts ce = (ClientEctracts)Extract(channel.GetClientExstracts(ArmID, dt, bIsVirtual));
                if (!ce.bIsSuccess) throw new Exception(ce.strMsg);
                MergeTable(ce.tblSaldo);
                MergeTable(ce.tblExtracts);
                if (ce.tblExtracts != null) nRows += ce.tblExtracts.Rows.Count;
            }
            return String.Format("рядків {0}", nRows);
        }

        #endregion
    }
}
