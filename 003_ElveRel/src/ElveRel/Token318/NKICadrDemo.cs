/*
 * Card backend that NKICard uses when bIsStub is set. It reports one fixed reader name, accepts
 * any device type with an empty error, and returns no certificate bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ElveRel.Token318
{
    public class NKICadrDemo : NKICardBase
    {

        public NKICadrDemo(string strCardName, string strCardPin) : base(strCardName, strCardPin) { }

        override public List<StringBuilder> EnumCards(out string strError) {

            try
            {
                strError = string.Empty;
                // The list always holds this one fixed name, so a caller enumerating readers sees
                // a single device.
                StringBuilder sbReaderName = new StringBuilder("ISC Reader 378 0");
                List<StringBuilder> readerNames = new List<StringBuilder>(1);
                readerNames.Add(sbReaderName);

                return readerNames;
            }
            catch (Exception ex) { strError = ex.Message; return null; }
        }

        override public bool CheckDeviceType(string strCardName, out string strError)
        {
            strError = string.Empty;
            return true;
        }

        /// <summary>
        /// The card name is ignored, and the call forwards to the overload that takes only the
        /// certificate number.
        /// </summary>
        override public byte[] GetCertRawFromNKI(string strCardName, byte nCertNo, out string strError)
        {
            return GetCertRawFromNKI(nCertNo, out strError);
        }

        public byte[] GetCertRawFromNKI(byte nCertNo, out string strError)
        {
            strError = string.Empty;
            try
            {
                return null;
            

            }
            catch (Exception ex) { strError = ex.Message; return null; }

        }


    }
}
