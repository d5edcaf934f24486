/*
 * Single shared entry point for card operations. It picks a backend once and forwards each call to
 * it. The private constructor chooses the demo or the cryptographic backend from bIsStub, so that
 * flag must be set before the instance is created; later changes have no effect. Static properties
 * expose the chosen backend's card name, PIN, info and public key. Certificate reads raise
 * evtProcessError whenever the backend reports an error.
 */
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace ElveRel.Token318
{
    public sealed class NKICard
    {
        public static bool bIsStub = false;

        public static event ProcessErrorDelegate evtProcessError;

        private static NKICardBase cNKICard;
        /// <summary>
        /// These getters read cNKICard, which stays null until the NKICard instance has been
        /// constructed.
        /// </summary>
        public static string CardName { get { return cNKICard.CardName; } }
        public static string CardPin { get { return cNKICard.CardPin; } }
        public static NKIinfo nkiInfo { get { return cNKICard.nkiInfo; } }
        public static byte[] PublicKey { get { return cNKICard.PublicKey; } }

        NKICard() {

            if (bIsStub)
                cNKICard = new NKICadrDemo(string.Empty, "12345678");
            else
                cNKICard = new NKICardCrypto(string.Empty, "12345678");

        }

        class GetInsatnce
        {
            internal static readonly NKICard instance = new NKICard();
        }

        public static NKICard Instance { get { return GetInsatnce.instance; } }

        public List<StringBuilder> EnumCards(out string strError)
        {
            return cNKICard.EnumCards(out strError);
        }

        public bool CheckDeviceType(string strCardName, out string strError)
        {
            return cNKICard.CheckDeviceType(strCardName, out strError);
        }

        public byte[] GetCertRawFromNKI(string strCardName, byte nCertNo, out string strError)
        {
            byte[] outRaw = cNKICard.GetCertRawFromNKI(strCardName, nCertNo, out strError);
            // An empty error string means success. Only a non-empty one is passed to subscribers,
            // and the raw bytes are returned either way.
            if (strError.Length > 0)
            {
                if (evtProcessError != null)
                    evtProcessError(strError);
            }

            return outRaw;
        }

    }
}
