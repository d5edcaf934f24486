/*
 * Wraps the BridaVia CMS library and hardware token sessions to sign, verify, encrypt and decrypt
 * data, and to produce session keys. Init or the setters store the token type, PIN, slot and user
 * certificate in static fields declared at the end of the class. The short signing, decryption and
 * session-key-B overloads read those fields, while the longer overloads take the values as
 * arguments. Each operation that needs a private key opens a TokenSession, fetches the key for a
 * certificate, runs the CMS call and logs out inside a using block. Depending on the overload,
 * failures either throw or return null or false with a message in an out string.
 */
namespace ElveRel
{
    using BridaVia;
    using BridaVia.Algorithms;
    using BridaVia.Certificates;
    using BridaVia.PrivateKeys;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    /// <summary>
    /// Static facade over the token and BridaVia calls. Token type, PIN, slot and user certificate are
    /// process-wide static state, so concurrent callers share them and Init affects every later
    /// call that uses the stored values.
    /// </summary>
    public static class CryptoService
    {
        /// <summary>
        /// Flag values that are OR-ed together as the recipient schema in
        /// GenerateSessionKeyA_CF_KeyInPacket. They are separate single bits (0x100 and 0x200), so
        /// the combined value passed there is 768.
        /// </summary>
        private const int kwmP112_COMP = 256;
        private const int kwmP112_NOCF = 512;

        #region EU7

        /// <summary>
        /// These setters are write-only and have no getters, so of the four static values only
        /// UserCert can be read back.
        /// </summary>
        public static ElveRel.TokenCommon.TokenMediaType TokenType { set { tkMediaType = value; } }
        public static string PinCode { set { strPinCode = value; } }
        public static int TokenSlotID { set { nTokenSlotID = value; } }

        /// <summary>
        /// Certificate used by the short SignData, DecryptData and GenerateSessionKeyB overloads.
        /// It is null until set, and while it is null SignData(byte[]) throws and SignData(byte[],
        /// out) returns null with a message.
        /// </summary>
        public static BridaVia.Certificate UserCert
        {
            get { return certUser; }
            set { certUser = value; }
        }

        /// <summary>
        /// Stores all four values in the shared static fields. It opens no session and validates
        /// nothing, so a bad PIN or slot only matters once a later call opens a token session.
        /// </summary>
        public static void Init(ElveRel.TokenCommon.TokenMediaType tkMediaType, string strPIN, int nSlotID, BridaVia.Certificate cert)
        {
            CryptoService.TokenType = tkMediaType;
            CryptoService.PinCode = strPIN;
            CryptoService.TokenSlotID = nSlotID;
            CryptoService.UserCert = cert;
        }

        /// <summary>
        /// Any exception thrown while parsing the bytes or reading the key is swallowed, and the
        /// method then returns null.
        /// </summary>
        public static byte[] GetPublicKeyFromCertificate(byte[] rawCertificate)
        {
            try
            {
                BridaVia.Certificate cert = new BridaVia.Certificate(rawCertificate);
                return cert.getPublicKey();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only the three Avtor token types are accepted; any other type fails immediately without
        /// touching the token. The PIN goes both to the session constructor and to
        /// Session.CheckPin. Library errors come back as false plus message text rather than as
        /// exceptions.
        /// </summary>
        public static bool CheckPin(ElveRel.TokenCommon.TokenMediaType tkMediaType, string strPIN, int nSlotID, out string strError)
        {
            strError = string.Empty;

            if ((tkMediaType != ElveRel.TokenCommon.TokenMediaType.Avtor318) &&
                    (tkMediaType != ElveRel.TokenCommon.TokenMediaType.Avtor337chip) &&
                        (tkMediaType != ElveRel.TokenCommon.TokenMediaType.Avtor337prog))
            {
                strError = "Тип пристрою не підтримується";
                return false;
            }

            try
            {
                using (ElveRel.TokenCommon.TokenSession Session = new ElveRel.TokenCommon.TokenSession(tkMediaType, strPIN, nSlotID))
                {
                    return Session.CheckPin(strPIN, out strError);
                }
            }
            catch (BridaVia.DsException exDs)
            {
                // DsException carries a numeric code that BridaViaErrorCodes turns into readable
                // text; all other exceptions fall back to their own Message.
                strError = ElveRel.Token337.BridaViaErrorCodes.GetError(exDs.getErrorCode());
                return false;
            }
            catch (Exception e)
            {
                strError = e.Message;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Returns the RecipientInfoType value as an int for CmsEnveloped.addRecipient. Avtor318
        /// always gets kari. Otherwise a matching issuer CN forces ktri, and failing that the
        /// public key algorithm parameters are tested at fixed byte offsets. Anything not
        /// recognised defaults to ktri.
        /// </summary>
        public static int ChoiceSchemaByTargetCert(BridaVia.Certificate cert, ElveRel.TokenCommon.TokenMediaType tMedia = ElveRel.TokenCommon.TokenMediaType.TokenUnknown)
        {
            if (tMedia == ElveRel.TokenCommon.TokenMediaType.Avtor318)
            {
                return (int)QRStruct.RecipientInfoType.RecipientInfo_kari;
            }

            try
            {
                string strIssuerCN = string.Empty;
                // The comparison trims and upper-cases both sides, so case and surrounding spaces
                // do not matter. Any failure reading the issuer is dropped by the empty catch, so
                // such certificates still go on to the parameter checks.
                cert.getIssuerName("CN", out strIssuerCN);
                if (strIssuerCN.Trim().ToUpper().Contains("ЦСК ПАТ \"Розрахунковий центр\"".ToUpper()))
                {
                    return (int)QRStruct.RecipientInfoType.RecipientInfo_ktri;
                }
            }
            catch { }

            // The tests below read indexes up to 16, so parameters shorter than 17 bytes return
            // ktri before any index could go out of range. A first byte other than 0x30 also gives
            // ktri.
            byte[] rawparams = cert.getPublicKeyAlgParams();
            if (rawparams.Length < 17) return (int)QRStruct.RecipientInfoType.RecipientInfo_ktri;

            if (rawparams[0] != 0x30) return (int)QRStruct.RecipientInfoType.RecipientInfo_ktri;

            // Each of the three tests compares bytes at fixed positions, and any one match selects
            // kari. For example, a buffer with [0]=0x30, [2]=0x06, [3]=0x0D and [16]=0x04 matches
            // this first test.
            if (rawparams[2] == 0x06 && rawparams[3] == 0x0D && rawparams[16] == 0x04)
                return (int)QRStruct.RecipientInfoType.RecipientInfo_kari;

            if (rawparams[3] == 0x30 && rawparams[9] == 0x00 && rawparams[10] == 0xBF)
                return (int)QRStruct.RecipientInfoType.RecipientInfo_kari;

            if (rawparams[2] == 0x30 && rawparams[8] == 0x00 && rawparams[9] == 0xBF)
                return (int)QRStruct.RecipientInfoType.RecipientInfo_kari;

            return (int)QRStruct.RecipientInfoType.RecipientInfo_ktri;
        }

        /// <summary>
        /// Needs only the recipient's public certificate, so no token session or PIN is involved.
        /// The schema is chosen with the default media type, so the Avtor318 shortcut in
        /// ChoiceSchemaByTargetCert never applies here. Library exceptions reach the caller
        /// unchanged.
        /// </summary>
        public static byte[] EncryptData(BridaVia.Certificate certTarget, byte[] rawData)
        {
            BridaVia.Algorithms.CryptolibAlgFactory alg = new CryptolibAlgFactory();
            BridaVia.CmsEnveloped cms = new CmsEnveloped(true);

            int nKeyExchangeSchema = ChoiceSchemaByTargetCert(certTarget);

            cms.addRecipient(certTarget.getEncoded(), nKeyExchangeSchema);
            // The recipient is added before the data is supplied, and getEncoded produces the
            // finished message using the algorithm factory.
            cms.update(rawData);
            return cms.getEncoded(alg);
        }

        /// <summary>
        /// Reads every token parameter from the static state, so Init or the setters must first
        /// have set the recipient's certificate, PIN and slot.
        /// </summary>
        public static byte[] DecryptData(byte[] rawCmsEnv)
        {
            return DecryptData(tkMediaType, certUser, strPinCode, nTokenSlotID, rawCmsEnv);
        }

        /// <summary>
        /// Every failure throws: an unsupported token, a certificate that is not a recipient, or a
        /// library error. certTarget both selects the private key on the token and locates the
        /// matching recipient entry in the message.
        /// </summary>
        public static byte[] DecryptData(ElveRel.TokenCommon.TokenMediaType tokenMediaType, BridaVia.Certificate certTarget, string strPIN, int nSlotID, byte[] rawCmsEnv)
        {
            if ((tokenMediaType != ElveRel.TokenCommon.TokenMediaType.Avtor318) &&
                    (tokenMediaType != ElveRel.TokenCommon.TokenMediaType.Avtor337chip) &&
                        (tokenMediaType != ElveRel.TokenCommon.TokenMediaType.Avtor337prog))
            {
                throw new Exception("Токен (засіб КЗІ) не підтримується.");
            }

            BridaVia.Algorithms.CryptolibAlgFactory alg = new CryptolibAlgFactory();
            BridaVia.CmsEnveloped cms = new CmsEnveloped(rawCmsEnv);
            int nRecipientsCount = cms.getRecipientCount();

            using (ElveRel.TokenCommon.TokenSession Session = new ElveRel.TokenCommon.TokenSession(tokenMediaType, strPIN, nSlotID))
            {
                // The private key is fetched before the recipient index is checked, so a key
                // missing from the token fails before the not-a-recipient check is reached.
                BridaVia.PrivateKeys.PrivateKey prkTarget = Session.GetCertPrivKey(certTarget);

                // Recipients are matched by encoded certificate bytes, and a negative index means
                // certTarget is not among them.
                int nRecipientIndex = cms.getRecipientIndex(certTarget.getEncoded());
                if (nRecipientIndex < 0)
                    throw new Exception("Ви не належете до переліку отрумувачів повідомлення.");

                byte[] rawPlain = cms.decrypt(nRecipientIndex, prkTarget, alg);

                // logout runs only on the normal path. If an exception is thrown, it is skipped
                // and only the session's disposal runs.
                Session.logout();

                return rawPlain;
            }
        }

        #region Signing

        /// <summary>
        /// Produces an attached signature with the static certificate, PIN and slot. It turns the
        /// null-plus-message result of the general overload into an exception, using a generic
        /// message when none was set.
        /// </summary>
        public static byte[] SignData(byte[] rawData)
        {
            if (certUser == null)
            {
                throw new Exception("Сертифікат підписувача відсутній.");
            }
            List<BridaVia.Certificate> lstSigners = new List<BridaVia.Certificate>();
            lstSigners.Add(certUser);

            bool bIsDataAttached = true;
            string strSignResult = string.Empty;

            // isAddTs is left at its default of true, so a timestamp is requested whenever
            // Support.IsUseTSP is on.
            byte[] rawSign = SignData(lstSigners, nTokenSlotID, strPinCode, bIsDataAttached, rawData, out strSignResult);

            if (rawSign == null || rawSign.Length == 0)
            {
                if (strSignResult.Length <= 0) strSignResult = "Помилка операції підпису даних.";
                throw new Exception(strSignResult);
            }

            return rawSign;
        }

        /// <summary>
        /// Same as the overload above, but it reports failure through strSignResult and a null
        /// return instead of throwing.
        /// </summary>
        public static byte[] SignData(byte[] rawData, out string strSignResult)
        {
            if (certUser == null)
            {
                strSignResult = "Сертифікат підписувача відсутній.";
                return null;
            }
            List<BridaVia.Certificate> lstSigners = new List<BridaVia.Certificate>();
            lstSigners.Add(certUser);

            bool bIsDataAttached = true;

            return SignData(lstSigners, nTokenSlotID, strPinCode, bIsDataAttached, rawData, out strSignResult);
        }

        /// <summary>
        /// Lets the caller choose detached or attached output while using the static certificate,
        /// slot and PIN.
        /// </summary>
        public static byte[] SignData(bool bIsDataAttached, byte[] rawData, out string strSignResult)
        {
            List<BridaVia.Certificate> lstSigners = new List<BridaVia.Certificate>();
            lstSigners.Add(certUser);

            return SignData(lstSigners, nTokenSlotID, strPinCode, bIsDataAttached, rawData, out strSignResult);
        }

        /// <summary>
        /// Uses a certificate supplied by the caller together with the static slot and PIN.
        /// </summary>
        public static byte[] SignData(BridaVia.Certificate Cert, bool bIsDataAttached, byte[] rawData, out string strSignResult)
        {
            List<BridaVia.Certificate> lstSigners = new List<BridaVia.Certificate>();
            lstSigners.Add(Cert);

            return SignData(lstSigners, nTokenSlotID, strPinCode, bIsDataAttached, rawData, out strSignResult);
        }

        //публічний універсальний інтерфейс
        public static byte[] SignData(BridaVia.Certificate Cert, int nSlotID, string strPIN, bool bIsDataAttached, byte[] rawData, out string strSignResult)
        {
            // The single certificate is wrapped in a list so that every overload goes through the
            // list-based implementation below.
            List<BridaVia.Certificate> lstSigners = new List<BridaVia.Certificate>();
            lstSigners.Add(Cert);

            return SignData(lstSigners, nSlotID, strPIN, bIsDataAttached, rawData, out strSignResult);
        }

        /// <summary>
        /// This is the shared signing path, and it never throws: every failure returns null with
        /// text in strSignResult. The token type always comes from the static field, while the PIN
        /// and slot come from the arguments. Only one session is opened, so every certificate in
        /// the list must have its key on that same token.
        /// </summary>
        public static byte[] SignData(List<BridaVia.Certificate> lstSignerCerts, int nSlotID, string strPIN, bool bIsDataAttached, byte[] rawData, out string strSignResult, bool isAddTs = true)
        {
            strSignResult = string.Empty;

            if (rawData == null || rawData.Length == 0 || lstSignerCerts == null || lstSignerCerts.Count <= 0)
            {
                // The missing-certificate message takes priority. For example, a null list with
                // empty data reports the certificate, while a list of one with empty data reports
                // the data.
                strSignResult = (lstSignerCerts == null || lstSignerCerts.Count <= 0) ? "Сертифікат пидписувача відсутній" : "Дані на підпис відсутні";
                return null;
            }

            try
            {
                using (ElveRel.TokenCommon.TokenSession Session = new ElveRel.TokenCommon.TokenSession(tkMediaType, strPIN, nSlotID))
                {
                    BridaVia.Algorithms.CryptolibAlgFactory alg = new CryptolibAlgFactory();
                    BridaVia.CmsAdvanced cms = new BridaVia.CmsAdvanced(bIsDataAttached, alg);

                    // A timestamp is used only when both the caller's isAddTs and the global
                    // Support.IsUseTSP are true. The server and the signing-time attribute are set
                    // up before any signer or data is added.
                    if (isAddTs && Support.IsUseTSP)
                    {
                        cms.setSignatureTimeStampServer(Support.GetBridaViaTransport(), Support.TspServer);
                        cms.mustAttachSigningTime(true);
                    }

                    // Each certificate is added both as a signer with its token key and as an
                    // included certificate, so verifiers can read the signer names from the
                    // message.
                    foreach (BridaVia.Certificate Cert in lstSignerCerts)
                    {
                        BridaVia.PrivateKeys.PrivateKey prkTarget = Session.GetCertPrivKey(Cert);

                        cms.addSigner(Cert.getEncoded(), prkTarget);
                        cms.addCertificate(Cert.getEncoded());
                    }

                    // The data is fed once, after every signer has been added, so all signers
                    // cover the same content.
                    cms.update(rawData);

                    if (isAddTs && Support.IsUseTSP)
                    {
                        try
                        {
                            // A timestamp failure discards the whole signature. The method returns
                            // null, and the message names the configured server, or "unknown" when
                            // the server is null; session logout is skipped and only disposal
                            // runs.
                            cms.ensureTimeStamped();
                        }
                        catch (Exception e)
                        {
                            strSignResult = "Сервер позначки часу недоступний" + Environment.NewLine + (Support.TspServer ?? "unknown") + Environment.NewLine + e.Message;
                            return null;
                        }
                    }

                    byte[] rawSignResult = cms.getEncoded();

                    Session.logout();

                    //возвращение объекта CmsAdvanced, содержащего подпись
                    return rawSignResult;
                }

            }
            catch (BridaVia.DsException exDs)
            {
                // Library error codes are mapped to text; any other exception gets a generic
                // message with the exception text appended.
                strSignResult = String.Format("Помилка підпису даних: {0}", ElveRel.Token337.BridaViaErrorCodes.GetError(exDs.getErrorCode()));
                return null;
            }
            catch (Exception e)
            {
                strSignResult = String.Format("Signing failed with unknown error{0} {1}", Environment.NewLine, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the embedded content of a valid signature and throws otherwise. A detached
        /// signature always throws here, because no data is passed in and verification returns
        /// false.
        /// </summary>
        public static byte[] SignVerify(byte[] rawCmsAdvanced)
        {
            byte[] rawSignContent = null;
            string strVerifyResult = string.Empty;

            bool bVerifyResult = SignVerify(rawCmsAdvanced, ref rawSignContent, out strVerifyResult);

            if (!bVerifyResult || rawSignContent == null || rawSignContent.Length == 0)
            {
                if (strVerifyResult.Length <= 0) strVerifyResult = "Помилка операції перевірки підпису.";
                throw new Exception(strVerifyResult);
            }
            return rawSignContent;
        }

        /// <summary>
        /// Returns the content on success and null otherwise. For a detached signature it returns
        /// null, since no data is supplied.
        /// </summary>
        public static byte[] SignVerify(byte[] rawCmsAdvanced, out string strVerifyResult)
        {
            byte[] rawSignContent = null;
            bool bVerifyResult = SignVerify(rawCmsAdvanced, ref rawSignContent, out strVerifyResult);
            if (bVerifyResult) return rawSignContent;
            else return null;
        }

        /// <summary>
        /// Verifies without requiring any particular signer to be present.
        /// </summary>
        public static bool SignVerify(byte[] rawCmsAdvanced, ref byte[] rawData, out string strVerifyResult)
        {
            return SignVerify(rawCmsAdvanced, null, ref rawData, out strVerifyResult);
        }

        /// <summary>
        /// rawData is both input and output. For a detached signature it must hold the signed data,
        /// which is fed to verifyUpdate. For an attached one it is overwritten with the embedded
        /// content. On success strVerifyResult lists one "OU CN" line per signer; on an invalid
        /// signature it lists each signer's status text instead.
        /// </summary>
        public static bool SignVerify(byte[] rawCmsAdvanced, BridaVia.Certificate certIncluded, ref byte[] rawData, out string strVerifyResult)
        {
            strVerifyResult = string.Empty;
            // The flag starts true when no certificate is required, so the final check passes.
            // Otherwise it stays false until the signer loop finds a match. For example, with
            // certIncluded set and two signers that both differ from it, the call fails and the
            // result gets the missing-recipient prefix.
            bool bIsEncryptorIncluded = (certIncluded == null);

            // Empty input returns false with an empty message, and so does a detached signature
            // with no data below.
            if (rawCmsAdvanced == null || rawCmsAdvanced.Length == 0) return false;

            try
            {
                BridaVia.Algorithms.CryptolibAlgFactory alg = new BridaVia.Algorithms.CryptolibAlgFactory();
                BridaVia.CmsSigned cms = new BridaVia.CmsSigned(rawCmsAdvanced);
                cms.verifyBegin(alg, null);
                if (!cms.isContentAttached())
                {
                    if (rawData != null && rawData.Length != 0) cms.verifyUpdate(rawData);
                    else return false;
                }
                else rawData = cms.getContent();

                int nSignersCount = cms.getSignerCount();

                StringBuilder strBuilder = new StringBuilder();
                // verifyAll checks every signer at once. Only when it fails is each signer checked
                // one by one to build status lines. If verifySigner returns null, the unverified
                // info from getSigner supplies the status.
                if (!cms.verifyAll())
                {
                    strBuilder.AppendLine("Error: invalid signature:");
                    for (int k = 0; k < nSignersCount; ++k)
                    {
                        SignerInfo signerInfo = cms.verifySigner(k) ?? cms.getSigner(k);
                        if (signerInfo != null)
                        {
                            int nVerificationStatus = signerInfo.verificationStatus;
                            BridaVia.Certificate cert = signerInfo.getCertificate();
                            string strCertCN = string.Empty;
                            string strCertOU = string.Empty;
                            cert.getSubjectName("CN", out strCertCN);
                            cert.getSubjectName("OU", out strCertOU);
                            strBuilder.AppendLine(string.Format("{0} {1} {2}", ElveRel.Token337.SignerValidateStatusErrorCodes.GetError(nVerificationStatus), strCertOU ?? "", strCertCN ?? ""));
                        }
                    }
                    strVerifyResult = strBuilder.ToString();
                    return false;
                }

                // This loop is reached only when all signatures are valid. It collects the signer
                // names and looks for certIncluded among the signer certificates.
                for (int k = 0; k < nSignersCount; ++k)
                {
                    BridaVia.Certificate cert = cms.getSigner(k).getCertificate();

                    if (certIncluded != null)
                    {
                        if (cert.isEqualTo(certIncluded)) bIsEncryptorIncluded = true;
                    }

                    string strCertCN = string.Empty;
                    string strCertOU = string.Empty;
                    cert.getSubjectName("CN", out strCertCN);
                    cert.getSubjectName("OU", out strCertOU);
                    strBuilder.AppendLine(string.Format("{0} {1}", strCertOU ?? "", strCertCN ?? ""));
                }
                strVerifyResult = strBuilder.ToString();
                if (certIncluded != null && !bIsEncryptorIncluded)
                {
                    strVerifyResult = string.Format("Повідомлення не містить сертифікат отримувача.{0}{1}", Environment.NewLine, strVerifyResult);
                    return false;
                }
                return true;
            }
            catch (BridaVia.DsException exDs)
            {
                // Unlike the signing methods, library errors here report the raw numeric code
                // rather than mapped text.
                strVerifyResult = string.Format("Verification failed with error {0}", exDs.getErrorCode());
                return false;
            }
            catch (Exception e)
            {
                strVerifyResult = string.Format("Verification failed with unknown error{0}{1}", Environment.NewLine, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Performs the same verification as SignVerify with certIncluded and also returns a signer
        /// certificate. With several signers, certSigner ends up as the last one in signer order.
        /// It stays null when verification fails before the signer loop.
        /// </summary>
        public static bool SignVerifyWithSignerCert(byte[] rawCmsAdvanced, BridaVia.Certificate certIncluded, ref byte[] rawData, out BridaVia.Certificate certSigner, out string strVerifyResult)
        {
            certSigner = null;
            strVerifyResult = string.Empty;
            bool bIsEncryptorIncluded = (certIncluded == null);

            if (rawCmsAdvanced == null || rawCmsAdvanced.Length == 0) return false;

            try
            {
                BridaVia.Algorithms.CryptolibAlgFactory alg = new BridaVia.Algorithms.CryptolibAlgFactory();
                BridaVia.CmsSigned cms = new BridaVia.CmsSigned(rawCmsAdvanced);
                cms.verifyBegin(alg, null);
                if (!cms.isContentAttached())
                {
                    if (rawData != null && rawData.Length != 0) cms.verifyUpdate(rawData);
                    else return false;
                }
                else rawData = cms.getContent();

                int nSignersCount = cms.getSignerCount();

                StringBuilder strBuilder = new StringBuilder();
                if (!cms.verifyAll())
                {
                    strBuilder.AppendLine("Error: invalid signature:");
                    for (int k = 0; k < nSignersCount; ++k)
                    {
                        SignerInfo signerInfo = cms.verifySigner(k) ?? cms.getSigner(k);
                        if (signerInfo != null)
                        {
                            int nVerificationStatus = signerInfo.verificationStatus;
                            BridaVia.Certificate cert = signerInfo.getCertificate();
                            string strCertCN = string.Empty;
                            string strCertOU = string.Empty;
                            cert.getSubjectName("CN", out strCertCN);
                            cert.getSubjectName("OU", out strCertOU);
                            strBuilder.AppendLine(string.Format("{0} {1} {2}", ElveRel.Token337.SignerValidateStatusErrorCodes.GetError(nVerificationStatus), strCertOU ?? "", strCertCN ?? ""));
                        }
                    }
                    strVerifyResult = strBuilder.ToString();
                    return false;
                }

                for (int k = 0; k < nSignersCount; ++k)
                {
                    BridaVia.Certificate cert = cms.getSigner(k).getCertificate();

                    if (certIncluded != null)
                    {
                        if (cert.isEqualTo(certIncluded)) bIsEncryptorIncluded = true;
                    }

                    string strCertCN = string.Empty;
                    string strCertOU = string.Empty;
                    cert.getSubjectName("CN", out strCertCN);
                    cert.getSubjectName("OU", out strCertOU);
                    strBuilder.AppendLine(string.Format("{0} {1}", strCertOU ?? "", strCertCN ?? ""));

                    certSigner = cert;
                }
                strVerifyResult = strBuilder.ToString();
                if (certIncluded != null && !bIsEncryptorIncluded)
                {
                    strVerifyResult = string.Format("Повідомлення не містить сертифікат отримувача.{0}{1}", Environment.NewLine, strVerifyResult);
                    return false;
                }
                return true;
            }
            catch (BridaVia.DsException exDs)
            {
                strVerifyResult = string.Format("Verification failed with error {0}", exDs.getErrorCode());
                return false;
            }
            catch (Exception e)
            {
                strVerifyResult = string.Format("Verification failed with unknown error{0}{1}", Environment.NewLine, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Signs with several signers, each of which may use its own token type, PIN and slot. For
        /// each signer a separate session is opened, its key is added to one shared CMS, and the
        /// session is logged out before the next. The data is fed once, right after the first
        /// signer, and the message is re-encoded after every signer, so the final encoding is
        /// returned. No timestamp is requested.
        /// </summary>
        public static byte[] SignDataBySignersList(List<DataSigner> lstSigners, bool bIsDataAttached, byte[] rawData, out string strSignResult)
        {
            byte[] rawSignResult = null;
            strSignResult = string.Empty;
            ElveRel.TokenCommon.TokenSession Session = null;

            if (rawData == null || rawData.Length == 0 || lstSigners == null || lstSigners.Count <= 0)
            {
                strSignResult = (lstSigners == null || lstSigners.Count <= 0) ? "Сертифікат пидписувача відсутній" : "Дані на підпис відсутні";
                return null;
            }

            try
            {
                BridaVia.Algorithms.CryptoAlgorithmFactory alg = new CryptolibAlgFactory();
                BridaVia.CmsAdvanced cms = new BridaVia.CmsAdvanced(bIsDataAttached, alg);

                bool bIsDataToSignAdded = false;
                foreach (DataSigner Signer in lstSigners)
                {
                    using (Session = new ElveRel.TokenCommon.TokenSession(Signer.tkType, Signer.strPIN, Signer.nSlotID))
                    {
                        PrivateKey prkTarget = Session.GetCertPrivKey(Signer.certSigner);
                        cms.addSigner(Signer.certSigner.getEncoded(), prkTarget);
                        cms.addCertificate(Signer.certSigner.getEncoded());

                        if (!bIsDataToSignAdded)
                        {
                            cms.update(rawData);
                            bIsDataToSignAdded = true;
                        }

                        // Encoding inside the loop means rawSignResult always holds the state
                        // after the latest signer.
                        rawSignResult = cms.getEncoded();

                        Session.logout();
                    }
                }

                //возвращение объекта CmsAdvanced, содержащего подпись
                return rawSignResult;
            }
            catch (BridaVia.PrivateKeys.Pkcs11Exception exPkcs11)
            {
                strSignResult = String.Format("Помилка підпису даних: {0}", ElveRel.Token337.BridaViaPkcs11ErrorCodes.GetError(exPkcs11.getErrorCode()));
                return null;
            }
            catch (BridaVia.DsException exDs)
            {
                strSignResult = String.Format("Помилка підпису даних: {0}", ElveRel.Token337.BridaViaErrorCodes.GetError(exDs.getErrorCode()));
                return null;
            }
            catch (Exception e)
            {
                strSignResult = String.Format("Signing failed with unknown error{0} {1}", Environment.NewLine, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Adds one more signer to an existing signed message and returns the re-encoded message.
        /// For a detached message rawData is required and is fed after the new signer is added; for
        /// an attached one rawData is ignored. ensureSigned runs before encoding.
        /// </summary>
        public static byte[] AddSigner(DataSigner signer, byte[] rawCmsForAddSign, byte[] rawData, out string strSignResult)
        {
            byte[] rawSignResult = null;
            strSignResult = string.Empty;
            ElveRel.TokenCommon.TokenSession Session = null;

            if (rawCmsForAddSign == null || rawCmsForAddSign.Length == 0 || signer == null)
            {
                strSignResult = signer == null ? "Сертифікат пидписувача відсутній" : "Повідомлення на додавання підпису відсутнє";
                return null;
            }

            try
            {
                BridaVia.Algorithms.CryptolibAlgFactory alg = new CryptolibAlgFactory();
                BridaVia.CmsAdvanced cmsAdv = new BridaVia.CmsAdvanced(rawCmsForAddSign, alg);

                if (!cmsAdv.isContentAttached())
                {
                    if (rawData == null || rawData.Length == 0)
                    {
                        // signer is already known to be non-null at this point, so this always
                        // yields the missing-data message.
                        strSignResult = signer == null ? "Сертифікат пидписувача відсутній" : "Дані на підпис відсутні";
                        return null;
                    }
                }

                using (Session = new ElveRel.TokenCommon.TokenSession(signer.tkType, signer.strPIN, signer.nSlotID))
                {
                    PrivateKey prkTarget = Session.GetCertPrivKey(signer.certSigner);
                    cmsAdv.addSigner(signer.certSigner.getEncoded(), prkTarget);
                    cmsAdv.addCertificate(signer.certSigner.getEncoded());

                    if (!cmsAdv.isContentAttached()) cmsAdv.update(rawData);

                    cmsAdv.ensureSigned();
                    rawSignResult = cmsAdv.getEncoded();

                    Session.logout();
                }

                //возвращение объекта CmsAdvanced, содержащего подпись
                return rawSignResult;
            }
            catch (BridaVia.PrivateKeys.Pkcs11Exception exPkcs11)
            {
                strSignResult = String.Format("Помилка підпису даних: {0}", ElveRel.Token337.BridaViaPkcs11ErrorCodes.GetError(exPkcs11.getErrorCode()));
                return null;
            }
            catch (BridaVia.DsException exDs)
            {
                strSignResult = String.Format("Помилка підпису даних: {0}", ElveRel.Token337.BridaViaErrorCodes.GetError(exDs.getErrorCode()));
                return null;
            }
            catch (Exception e)
            {
                strSignResult = String.Format("Signing failed with unknown error{0} {1}", Environment.NewLine, e.Message);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Builds a content-less enveloped message for the recipient and returns it through
        /// rawMessageForRecipient. It then obtains a content encryptor from the same CMS object and
        /// returns that encryptor's raw key bytes. No token session is opened.
        /// </summary>
        public static byte[] GenerateSessionKeyA(BridaVia.Certificate certRecipient, out byte[] rawMessageForRecipient, ElveRel.TokenCommon.TokenMediaType tMedia = ElveRel.TokenCommon.TokenMediaType.TokenUnknown)
        {
            BridaVia.Algorithms.CryptolibAlgFactory alg = new CryptolibAlgFactory();
            BridaVia.CmsEnveloped cms = new CmsEnveloped(false);

            // Passing tMedia lets Avtor318 select kari here, which EncryptData cannot do.
            int nKeyExchangeSchema = ChoiceSchemaByTargetCert(certRecipient, tMedia);

            cms.addRecipient(certRecipient.getEncoded(), nKeyExchangeSchema);
            rawMessageForRecipient = cms.getEncoded(alg);

            BridaVia.Algorithms.ContentEncryptionAlg sessionKey = cms.newContentEncryptor();
            return sessionKey.getKeyOctets();
        }

        /// <summary>
        /// Generates a 32-byte random key with the library's generator and encrypts it as the
        /// content of an enveloped message for the recipient. The plain key is returned and the
        /// message goes out through rawMessageForRecipient. The recipient is added with the
        /// constant flag pair 256|512 = 768 instead of a chosen schema.
        /// </summary>
        public static byte[] GenerateSessionKeyA_CF_KeyInPacket(BridaVia.Certificate certRecipient, bool bwithCF, out byte[] rawMessageForRecipient)
        {
            BridaVia.Algorithms.CryptolibAlgFactory alg = new BridaVia.Algorithms.CryptolibAlgFactory();
            BridaVia.CmsEnveloped cms = new BridaVia.CmsEnveloped(true);

            int nKeyExchangeSchema = ChoiceSchemaByTargetCert(certRecipient);

            cms.addRecipient(certRecipient.getEncoded(), kwmP112_COMP | kwmP112_NOCF);

            byte[] aRawContentEncryptionAlg = new byte[] {
                                                      0x30, 0x4c, 0x04, 0x08, 0x41,  0x42,  0x43,  0x44,  0x45,  0x46,  0x47,  0x48,  0x04,  0x40,  0xa9,  0xd6,  0xeb,  0x45,
                                                      0xf1,  0x3c,  0x70,  0x82,  0x80,  0xc4,  0x96,  0x7b,  0x23,  0x1f,  0x5e,  0xad,  0xf6,  0x58,  0xeb,  0xa4,
                                                      0xc0,  0x37,  0x29,  0x1d,  0x38,  0xd9,  0x6b,  0xf0,  0x25,  0xca,  0x4e,  0x17,  0xf8,  0xe9,  0x72,  0x0d,
                                                      0xc6,  0x15,  0xb4,  0x3a,  0x28,  0x97,  0x5f,  0x0b,  0xc1,  0xde,  0xa3,  0x64,  0x38,  0xb5,  0x64,  0xea,
                                                      0x2c,  0x17,  0x9f,  0xd0,  0x12,  0x3e,  0x6d,  0xb8,  0xfa,  0xc5,  0x79,  0x04
                                                  };

            // The content encryption algorithm is set explicitly by OID, with the fixed parameter
            // bytes above, before any content is supplied.
            cms.setContentEncryptionAlg("1.2.804.2.1.1.1.1.1.1.2", aRawContentEncryptionAlg);

            byte[] sessionKeyA = new byte[32];
            alg.generateRandom(sessionKeyA);
            cms.update(sessionKeyA);
            rawMessageForRecipient = cms.getEncoded(alg);
            return sessionKeyA;
        }

        /// <summary>
        /// Opens the enveloped message with the token's private key and returns the
        /// content-encryption key bytes instead of decrypting any content. The token type, PIN and
        /// slot come from the static state. Unsupported tokens, a missing recipient and library
        /// errors all throw.
        /// </summary>
        public static byte[] GenerateSessionKeyB(byte[] rawCmsEnv, BridaVia.Certificate certRecipient)
        {
            if (tkMediaType != ElveRel.TokenCommon.TokenMediaType.Avtor318 &&
                tkMediaType != ElveRel.TokenCommon.TokenMediaType.Avtor337chip &&
                    tkMediaType != ElveRel.TokenCommon.TokenMediaType.Avtor337prog)
            {
                throw new Exception("Токен (засіб КЗІ) не підтримується.");
            }

            BridaVia.Algorithms.CryptolibAlgFactory alg = new CryptolibAlgFactory();
            BridaVia.CmsEnveloped cms = new CmsEnveloped(rawCmsEnv);

            using (ElveRel.TokenCommon.TokenSession Session = new ElveRel.TokenCommon.TokenSession(tkMediaType, strPinCode, nTokenSlotID))
            {
                // A null certRecipient falls back to certUser, and the same certificate is used
                // both for the key lookup and for the recipient index.
                PrivateKey prkTarget = Session.GetCertPrivKey(certRecipient ?? certUser);

                int nRecipientIndex = cms.getRecipientIndex((certRecipient ?? certUser).getEncoded());
                if (nRecipientIndex < 0)
                    throw new Exception("Ви не належете до переліку отрумувачів повідомлення.");

                BridaVia.Algorithms.ContentEncryptionAlg sessionKey = cms.newContentDecryptor(nRecipientIndex, prkTarget, alg);
                byte[] key = sessionKey.getKeyOctets();
                Session.logout();

                return key;
            }
        }

        /// <summary>
        /// Static state shared by every caller in the process. These defaults apply until Init or
        /// the setters run, and certUser starts null, so the overloads that rely on it fail until a
        /// certificate is set.
        /// </summary>
        private static ElveRel.TokenCommon.TokenMediaType tkMediaType = ElveRel.TokenCommon.TokenMediaType.Avtor337chip;
        private static string strPinCode = "12345678";
        private static int nTokenSlotID = 1;
        private static BridaVia.Certificate certUser = null;
    }
}
