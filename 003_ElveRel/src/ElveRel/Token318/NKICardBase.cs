/*
 * Shared state and contract for card backends. Each subclass supplies reader enumeration, device
 * type checking and certificate reading, and passes error text back through an out string.
 */
using System.Text;
using System.Collections.Generic;

namespace ElveRel.Token318
{
    public abstract class NKICardBase
    {
        /// <summary>
        /// Starts as NKI_NoUse; in the cryptographic backend, CheckDeviceType replaces it after a
        /// successful check.
        /// </summary>
        public byte DevType = NKI.NKI_NoUse;

        public string CardName = string.Empty;
        public string CardPin = "12345678";
        public NKIinfo nkiInfo = new NKIinfo();
        public byte[] PublicKey = null;

        public NKICardBase(string strCardName, string strCardPin)
        {
            CardName = strCardName;
            CardPin = strCardPin;
        }

        public abstract List<StringBuilder> EnumCards(out string strError);
        public abstract bool CheckDeviceType(string strCardName, out string strError);
        public abstract byte[] GetCertRawFromNKI(string strCardName, byte nCertNo, out string strError);


    }
}
