using BridaVia;

namespace ElveRel
{
    /// <summary>
    /// Информация, передаваемая в Модуль ЭП
    /// </summary>
    public class DataSigner
    {
        /// <summary>
        /// Сертификат, содержащий ЭЦП
        /// </summary>
        public BridaVia.Certificate certSigner = null;

        /// <summary>
        /// Тип токена
        /// </summary>
        public TokenCommon.TokenMediaType tkType = TokenCommon.TokenMediaType.TokenUnknown;

        /// <summary>
        /// Идентификатор слота
        /// </summary>
        public int nSlotID = -1;

        /// <summary>
        /// PIN доступа к токену
        /// </summary>
        public string strPIN = "12345678";

        /// <summary>
        /// Конструктор
        /// </summary>
        public DataSigner() { }

        /// <summary>
        /// Assigns the arguments as given, with no checks: a null certificate or PIN and a negative
        /// slot are stored unchanged, replacing the field defaults.
        /// </summary>
        public DataSigner(Certificate cert, TokenCommon.TokenMediaType tokenType, int nTokenSlot, string strPinCode)
        {
            // The certificate is stored by reference, so later changes to that object are seen
            // through this signer.
            certSigner = cert;
            tkType     = tokenType;
            nSlotID    = nTokenSlot;
            strPIN     = strPinCode;
        }

        /// <summary>
        /// Создание нового объекта со стандартными заначениями свойств
        /// </summary>
        /// <param name="cert">Сертификат для подписи</param>
        /// <param name="tokenType">Тип токена</param>
        /// <param name="nTokenSlot">Слот токена</param>
        /// <param name="strPinCode">PIN</param>
        /// <returns></returns>
        public static DataSigner GetSignerData(Certificate cert, TokenCommon.TokenMediaType tokenType, int nTokenSlot, string strPinCode)
        {
            // Only forwards to the four-argument constructor, so the result matches calling it
            // directly; the field defaults apply only to the parameterless constructor.
            return new ElveRel.DataSigner(cert, tokenType, nTokenSlot, strPinCode);
        }
    }
}
