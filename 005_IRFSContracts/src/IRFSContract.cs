/*
 * Declares the session-based WCF service a client workstation calls: sign in with Autentification,
 * then query limits, documents, accounts, extracts, guarantees and banks, and finally Logout.
 * Every operation takes strArmID as its first argument, so the caller's identity travels with each
 * call. Most payloads move as byte arrays rather than typed contracts, and many calls return an
 * error text through an out strExMsg. Several lists come in three forms: a count, a single item by
 * index, and the whole set at once.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace IRFSContracts
{
    /// <summary>
    /// SessionMode.Required makes the channel fail to open on a binding without sessions, so calls
    /// from one proxy share one service session between sign-in and logout.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IRFSContract
    {
        [OperationContract]
        AutResponse Autentification(string strArmID, byte[] rawRequest);

        /// <summary>
        /// One-way: the client gets no reply and no fault, so a failed logout is invisible to the
        /// caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Logout(string strArmID);

        #region Процедуры выполнения торговых заявок

        [OperationContract]
        TradeLimits GetLimitsOnCurrentTime(string strArmID);

        #endregion

        #region Процедуры Работы с Торговыми заявками

        [OperationContract]
        byte[] GetLimitsOnAccounts(string strArmID, out string strMsg);

        /// <summary>
        /// One-way, so no status comes back; PutDocument is the variant that returns an int and an
        /// error text.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void PutDocuments(string strArmID, byte[] rawData);


        [OperationContract]
        int PutDocument(string strArmID, byte[] rawData, out string strExMsg);

        [OperationContract(IsOneWay = true)]
        void PutConfirmation(string strArmID, byte[] rawData);

        /// <summary>
        /// With GetModyfiedDocumentNext this lets a client fetch the count first and then page item
        /// by item using nNextDoc, instead of one large GetModyfiedDocuments payload.
        /// </summary>
        [OperationContract]
        byte[] GetModyfiedDocumentsCount(string strArmID, DateTime dtLastModify, out string strExMsg);

        [OperationContract]
        byte[] GetModyfiedDocumentNext(string strArmID, DateTime dtLastModify, int nNextDoc, out string strExMsg);

        [OperationContract]
        byte[] GetModyfiedDocuments(string strArmID, DateTime dtLastModify, out string strExMsg);

        /// <summary>
        /// Same count, next and whole-set trio as the modified documents, but without a date
        /// filter.
        /// </summary>
        [OperationContract]
        byte[] GetNewCreatedDocumentsCount(string strArmID, out string strExMsg);

        [OperationContract]
        byte[] GetNewCreatedDocumentNext(string strArmID, int nNextDoc, out string strExMsg);

        [OperationContract]
        byte[] GetNewCreatedDocuments(string strArmID, out string strExMsg);


        [OperationContract]
        byte[] GetDeletedDocuments(string strArmID, DateTime dtLastModify, out string strExMsg);

        [OperationContract]
        int GetDocumentID(string strArmID, int nClientDocID, out string strExMsg);

        [OperationContract]
        byte[] GetClientData(string strArmID);

        [OperationContract]
        byte[] GetClientAccounts(string strArmID);

        [OperationContract]
        byte[] GetClientExstracts(string strArmID, DateTime dtOnDate, bool bIsVirtual);

        [OperationContract]
        byte[] GetClientSaldoOnAccounts(string strArmID, DateTime dtOnDate);
        
        [OperationContract]
        byte[] GetClientExstractNextRow(string strArmID, DateTime dtOnDate, string strAcc, int mMovementID);

        /// <summary>
        /// Returns an int with an out error text, like PutDocument, so the caller learns the result
        /// synchronously.
        /// </summary>
        [OperationContract]
        int PutGuaranteeRequests(string strArmID, byte[] rawData, out string strExMsg);
        
        [OperationContract]
        byte[] GetModyfiedGuaranteeRequests(string strArmID, DateTime dtLastModify, out string strExMsg);


        /// <summary>
        /// Bank lists follow the same count, next by nNextBank, and whole-set pattern filtered by
        /// dtLastModify.
        /// </summary>
        [OperationContract]
        byte[] GetModyfiedBanks(string strArmID, DateTime dtLastModify, out string strExMsg);

        [OperationContract]
        byte[] GetModyfiedBanksCount(string strArmID, DateTime dtLastModify, out string strExMsg);

        [OperationContract]
        byte[] GetModyfiedBankNext(string strArmID, DateTime dtLastModify, int nNextBank, out string strExMsg);


        /// <summary>
        /// Both dates are nullable so either end of the period may be left open.
        /// </summary>
        [OperationContract]
        byte[] GetClientExtractOnAccountByPeriod(string strArmID, string strAccount, DateTime? dtDateStart, DateTime? dtDateEnd);

        [OperationContract]
        bool ChangeAutData(string strArmID, byte[] rawData, out string strExMsg);

        #endregion

    } // IRFSContract
}
