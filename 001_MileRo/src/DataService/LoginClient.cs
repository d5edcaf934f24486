/*
 * Handles the login window's options, connection test, proxy setup, workplace id and the RFS login
 * itself. LoginUser_1 prepares the chosen key medium, then builds and signs an AutRequest. It
 * sends the request through CDataServiceLayer.Autentification, checks the reply, derives the
 * session key and passes the result to CDataServiceLayer.SetSession. strRM, set by SetRM, can
 * supply the workplace id. On success LoginUser_1 writes the DefaultDevice setting, which
 * getDefaultDevice later splits.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Windows.Forms;

using ElveRel;
using IRFSContracts;
using Secure;
using TokenCommon = ElveRel.TokenCommon;

namespace MileRo.DataService
{
    /// <summary>
    /// Обробники вікна входу (BITUserAuthentication.FrmLogin): налаштування, перевірка з'єднання,
    /// проксі, ідентифікатор робочого місця та вхід до сервера РФС
    /// </summary>
    public class LoginClient
    {
        /// <summary>
        /// Separates the four fields of the DefaultDevice setting, in this order: media type, USB
        /// slot, device name and certificate serial number.
        /// </summary>
        private const char SelectedCertDelim = '|';
        private const string GOST34311_OID = "1.2.804.2.1.1.1.1.2.1";

        /// <summary>
        /// Ідентифікатор робочого місця (OU сертифіката), вказаний кнопкою вікна входу
        /// </summary>
        private static string strRM = string.Empty;

        public LoginClient(Form owner)
        {
        }

        /// <summary>
        /// Носій та серійний номер сертифіката останнього вдалого входу (або null)
        /// </summary>
        public static CDevice getDefaultDevice(out string strDefCertSN)
        {
            // A stored value "PFX|0|key|01AB" gives slot 0 and media type PFX, and fewer than four
            // fields give null. strDefCertSN is set before parsing, so it can be non-null even
            // when a parse error makes the result null.
            strDefCertSN = null;
            try
            {
                string[] fields = (Properties.Settings.Default.DefaultDevice ?? string.Empty).Split(SelectedCertDelim);
                if (fields.Length < 4) return null;
                strDefCertSN = fields[3];
                return new CDevice(Convert.ToInt32(fields[1]),
                    (TokenCommon.TokenMediaType)Enum.Parse(typeof(TokenCommon.TokenMediaType), fields[0]), fields[2]);
            }
            catch (Exception ex)
            {
                CLogger.WriteToLog(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Налаштування вікна входу: вибір каталогу ключів та сертифікатів
        /// </summary>
        public static void ShowFormOptions(Form owner)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = "Каталог ключів та сертифікатів";
                dlg.SelectedPath = Properties.Settings.Default.PFXFolderPath;
                // Cancel leaves the setting unchanged. The chosen folder is saved first and is
                // passed on only when the owner is a FrmLogin.
                if (dlg.ShowDialog(owner) != DialogResult.OK) return;

                Properties.Settings.Default.PFXFolderPath = dlg.SelectedPath;
                Properties.Settings.Default.Save();
                BITUserAuthentication.FrmLogin frmLogin = owner as BITUserAuthentication.FrmLogin;
                if (frmLogin != null) frmLogin.SetPFXFolder(dlg.SelectedPath);
            }
        }

        /// <summary>
        /// Перевіряє, що канал до сервера РФС відкривається
        /// </summary>
        public static bool TestConnection(Form owner)
        {
            ChannelFactory<IRFSContract> factory = null;
            try
            {
                factory = CDataServiceLayer.CreateFactory();
                // A separate factory is used, so the session channel in CDataServiceLayer is not
                // touched; Open forces the connection that the test needs.
                ICommunicationObject channel = (ICommunicationObject)factory.CreateChannel();
                channel.Open();
                channel.Close();
                factory.Close();
                return true;
            }
            catch (Exception ex)
            {
                // After any failure the factory is aborted and the error is logged and shown under
                // the owner's caption, so owner must not be null.
                if (factory != null) factory.Abort();
                CLogger.WriteToLog(ex.Message);
                MessageBox.Show(owner, "Сервер РФС недоступний." + Environment.NewLine + ex.Message, owner.Text,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Системний проксі для HTTP транспортів (TSP, OCSP, CRL)
        /// </summary>
        public static void FindProxy()
        {
            try
            {
                // Sets the process-wide default proxy with the current user's credentials; a
                // failure is only logged and leaves the previous default in place.
                IWebProxy proxy = WebRequest.GetSystemWebProxy();
                proxy.Credentials = CredentialCache.DefaultCredentials;
                WebRequest.DefaultWebProxy = proxy;
            }
            catch (Exception ex)
            {
                CLogger.WriteToLog(ex.Message);
            }
        }

        public static void SetRM(string certIdent)
        {
            // Null is stored as an empty string, which LoginUser_1 treats as no workplace chosen.
            strRM = certIdent ?? string.Empty;
        }

        private static byte[] Gost34311(byte[] rawData)
        {
            BridaVia.Algorithms.MessageDigestAlg hash = new BridaVia.Algorithms.CryptolibAlgFactory().getDigestAlg(GOST34311_OID, null, null);
            hash.update(rawData);
            return hash.getDigest();
        }

        /// <summary>
        /// Вхід до сервера РФС: підписаний носієм запит, перевірка відповіді, ключ сесії.
        /// message - повідомлення сервера (або помилка), ніколи не null.
        /// </summary>
        public bool LoginUser_1(int usbSlot, TokenCommon.TokenMediaType deviceType, BridaVia.Certificate cert,
                                string deviceName, string pin, string login, string password, out string message)
        {
            message = string.Empty;
            CDataServiceLayer dsl = CDataServiceLayer.Instance;
            try
            {
                // Контекст носія: PFX та сховище X509 вже відкрило вікно входу
                if (deviceType == TokenCommon.TokenMediaType.PFX)
                {
                    CSecure.tMediaType = TokenCommon.TokenMediaType.ePFX;
                }
                else
                {
                    ElveRel.CryptoService.Init(deviceType, pin, usbSlot, cert);
                    // tMediaType steers both signing and session-key derivation below: PFX maps to
                    // ePFX, CRYPTOSERVICE_X509 to eNDU, and any other type stays as it is.
                    CSecure.tMediaType = deviceType == TokenCommon.TokenMediaType.CRYPTOSERVICE_X509 ? TokenCommon.TokenMediaType.eNDU : deviceType;
                }

                string strArmID = strRM;
                // strRM is used only for the other media and only when it is non-empty; otherwise
                // the OU field of the certificate subject is taken.
                if (deviceType == TokenCommon.TokenMediaType.PFX || deviceType == TokenCommon.TokenMediaType.CRYPTOSERVICE_X509 || strArmID.Length == 0)
                    cert.getSubjectName("OU", out strArmID);

                AutRequest req = new AutRequest();
                req.strArmID = strArmID;
                req.strBrokerID = Properties.Settings.Default.BrokerID;
                req.strLogin = login;
                req.strPwd = password;
                req.rawPK = cert.getPublicKey();
                req.rawPKHash = Gost34311(req.rawPK);
                req.strVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                // The public key and its digest travel with the login and password in one
                // AutRequest, which is serialised and then signed as a whole.
                byte[] rawRequest;
                using (MemoryStream ms = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(ms, req);
                    rawRequest = ms.ToArray();
                }

                byte[] rawSigned;
                // The signer follows tMediaType. A null result returns false with the signer's
                // message before any channel is opened.
                if (CSecure.tMediaType == TokenCommon.TokenMediaType.eNDU)
                    rawSigned = CryptoServiceNDU.SignData(rawRequest, out message);
                else if (CSecure.tMediaType == TokenCommon.TokenMediaType.ePFX)
                    rawSigned = CryptoServicePFX.SignData(rawRequest, out message);
                else
                    rawSigned = ElveRel.CryptoService.SignData(rawRequest, out message);
                if (rawSigned == null) return false;

                // Autentification opens a fresh channel, and each rejection below closes it again.
                AutResponse resp = dsl.Autentification(strArmID, rawSigned);
                message = resp.strMessage ?? string.Empty;
                if (!resp.bIsSuccess)
                {
                    dsl.CloseChannel();
                    return false;
                }
                // A pending version update turns the login into a failure whose message is the
                // update notice.
                if (resp.VersionUpdate != null)
                {
                    message = resp.VersionUpdate.Message;
                    dsl.CloseChannel();
                    return false;
                }
                // The digest of rawMsgForCli must equal rawHashMsgForCli before that data is used
                // to derive the session key.
                if (!CSecure.CompareHash(Gost34311(resp.rawMsgForCli), resp.rawHashMsgForCli))
                {
                    message = "Відповідь сервера пошкоджена.";
                    dsl.CloseChannel();
                    return false;
                }

                // PFX media derive the key without the certificate; the other media also pass
                // cert.
                byte[] rawKey = CSecure.tMediaType == TokenCommon.TokenMediaType.ePFX
                    ? CryptoServicePFX.GenerateSessionKeyB(resp.rawMsgForCli)
                    : ElveRel.CryptoService.GenerateSessionKeyB(resp.rawMsgForCli, cert);

                // TSP is enabled only when the server named a TSP server; an empty or null name
                // turns it off.
                ElveRel.Support.TspServer = resp.TSPServer;
                ElveRel.Support.IsUseTSP = !String.IsNullOrEmpty(resp.TSPServer);
                // This is the step that makes CDataServiceLayer.IsLoggedIn true; what follows only
                // records the device.
                dsl.SetSession(strArmID, resp, rawKey, login, password);

                // носій входу для наступного разу (налаштування зберігає FrmRfsSession)
                Properties.Settings.Default.DefaultDevice = String.Join(SelectedCertDelim.ToString(), new string[] {
                    deviceType.ToString(), usbSlot.ToString(), deviceName, new X509Certificate(cert.getEncoded()).GetSerialNumberString() });
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including from signing or key derivation, closes the channel,
                // logs the full exception text and returns only its message.
                dsl.CloseChannel();
                CLogger.WriteToLog(ex.ToString());
                message = ex.Message;
                return false;
            }
        }
    }
}
