/*
 * Opens a private-key session on one of three token media and hands out PrivateKey objects bound
 * to it. For Avtor318, the constructor picks a card from NKICard's enumeration and opens an
 * NkidllSession on it. For the two Avtor337 types, it loads a PKCS#11 module and later addresses
 * slot nSlotID. Login happens in CheckPin or, if that has not succeeded, lazily in GetCertPrivKey
 * with the constructor's PIN. logout, which Dispose also calls, acts only once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BridaVia.KeyStores;
using BridaVia.PrivateKeys;
using ElveRel.Token318;

namespace ElveRel.TokenCommon
{
    /// <summary>
    /// Сесія роботи з закритим ключем на токені: картки 318 через бібліотеку НКІ,
    /// токени 337 (апаратні і файлові) через їх модулі PKCS#11
    /// </summary>
    public class TokenSession : IDisposable
    {
        private string strPIN;
        private int nSlotID;
        private NkidllSession session318 = null;
        private KeyStore keyStore337 = null;
        private bool bIsLoggedIn = false;
        private bool bIsClosed = false;

        public TokenSession(TokenMediaType mediaType, string pin, int slotId)
        {
            strPIN = pin;
            nSlotID = slotId;

            if (mediaType == TokenMediaType.Avtor318)
            {
                // Слоти карток 318 - номери зчитувачів у порядку переліку, починаючи з 1 (CDevice.GetDevicesList_318)
                string strError;
                List<StringBuilder> lstCards = NKICard.Instance.EnumCards(out strError);
                // For example, with two cards, slotId 2 opens lstCards[1], while slotId 0 or 3
                // throws with strError or the default message.
                if (lstCards == null || slotId < 1 || slotId > lstCards.Count)
                    throw new Exception(string.IsNullOrEmpty(strError) ? "Засіб КЗІ не підключено" : strError);
                session318 = new NkidllModule().newSession(lstCards[slotId - 1].ToString());
            }
            else if (mediaType == TokenMediaType.Avtor337chip)
                keyStore337 = new KeyStorePKCS11(@"DLL\Av337CryptokiD.dll");
            else if (mediaType == TokenMediaType.Avtor337prog)
                keyStore337 = new KeyStorePKCS11(@"DLL\AvSW1CryptokiD.dll");
            else
                throw new Exception("Тип пристрою не підтримується");
        }

        private void login(string pin)
        {
            if (session318 != null)
                session318.login(pin);
            else
                keyStore337.login(nSlotID, pin);
            // This is reached only when the login call returned without throwing.
            bIsLoggedIn = true;
        }

        public bool CheckPin(string pin, out string strError)
        {
            strError = string.Empty;
            try
            {
                login(pin);
            }
            catch (KeyStoreInvalidPasswordException)
            {
                strError = "PIN код невірний";
                return false;
            }
            return true;
        }

        public PrivateKey GetCertPrivKey(BridaVia.Certificate cert)
        {
            // The PIN from the constructor is used here, not one passed earlier to a failed
            // CheckPin, and a failed login throws from this method.
            if (!bIsLoggedIn)
                login(strPIN);

            if (session318 != null)
                return new PrivateKey318(session318, cert.getPublicKeyInfo());
            return keyStore337.getPrivateKey(nSlotID, cert);
        }

        public void logout()
        {
            if (bIsClosed)
                return;
            // The session is marked closed before the calls below, so a second logout or Dispose
            // does nothing even if this one throws.
            bIsClosed = true;
            if (session318 != null)
                session318.Logout();
            else if (bIsLoggedIn)
                keyStore337.logout(nSlotID);
            bIsLoggedIn = false;
        }

        public void Dispose()
        {
            logout();
        }
    }
}
