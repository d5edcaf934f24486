/*
 * Card backend that calls the NKI native functions. EnumCards probes device indexes under a shared
 * lock and collects non-empty reader names. CheckDeviceType validates a reader's device type and
 * stores it in DevType. GetCertRawFromNKI opens a context and session for a reader, reads a
 * certificate's size and then its bytes, and closes what it opened. Native calls return a byte
 * code where zero means success, and any other value is turned into text by NKIErrorCodes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ElveRel.Token318
{
    public class NKICardCrypto : NKICardBase
    {
        /// <summary>
        /// Static, so enumeration by all instances goes through one lock.
        /// </summary>
        static readonly object objSyncRoot = new object();

        public static string  sCskName = "ЦСК ПАТ «КОМУНІКАЦІЙНИЙ ФОНДОВИЙ ЦЕНТР»";

        public NKICardCrypto(string strCardName, string strCardPin) : base(strCardName, strCardPin) { }

        static byte HiWord(int number)
        {
            if ((number & 0x80000000) == (0x80000000))
                return Convert.ToByte((number >> 16));

            return Convert.ToByte((number >> 16) & (0xffff));
        }
        /// <summary>
        /// Keeps the low 16 bits and converts them to a byte; Convert.ToByte throws
        /// OverflowException above 255, so 0x00010002 gives 2 but 0x0100 throws.
        /// </summary>
        static byte LoWord(int number)
        {
            return Convert.ToByte(number & 0xffff);
        }

        override public List<StringBuilder> EnumCards(out string strError) {
        
            try
            {
                lock (objSyncRoot)
                {
                    strError = string.Empty;
                    byte nError = 0;
                    List<StringBuilder> readerNames = new List<StringBuilder>(2);
                    // Indexes 1 through 9 are probed; an out-of-range code ends the scan and
                    // returns the names found so far as a success.
                    for (int i = 1; i < 10; i++)
                    {
                        StringBuilder sbReaderName = new StringBuilder(100);
                        nError = NKI.nkiEnumDevices(i, true, sbReaderName);
                        if (nError == 0)
                        {
                            // A successful call that yields an empty name is skipped rather than
                            // added.
                            if (sbReaderName.ToString() != "")
                            {
                                readerNames.Add(sbReaderName);
                            }
                        }
                        else
                        {
                            if (nError == NKIErrorCodes.nkiOutOfRange)
                                return readerNames;

                            // Any other error stops the scan, sets strError and leads to a null
                            // return, discarding the names already collected.
                            strError = NKIErrorCodes.GetError(nError);
                            break;
                        }
                    }
                    // Reached with zero only when all nine indexes succeeded.
                    if (nError == 0)
                        return readerNames;

                }
            }
            catch (Exception ex) { strError = ex.Message; }

            return null;
        }

        override public bool CheckDeviceType(string strCardName, out string strError)
        {
            try
            {
                strError = string.Empty;
                // An empty card name skips the native query and sets DevType to NKI_ActiveCard.
                if (strCardName.Length > 0)
                {
                    int flag = 0;
                    byte nkiError;
                    byte nkiDevType = NKI.NKI_NoUse;
                    nkiError = NKI.nkiGetDeviceType(strCardName, ref flag);
                    if (nkiError != 0) { strError = NKIErrorCodes.GetError(nkiError); return false; }
                    nkiDevType = LoWord(flag);
                    // Accepted types lie strictly between NKI_NoUse and NKI_Author; a value equal
                    // to either bound is rejected.
                    if (nkiDevType <= NKI.NKI_NoUse || nkiDevType >= NKI.NKI_Author) { strError = "Тип устройства не поддерживается"; return false; }
                
                    DevType = nkiDevType;
                }
                else
                    DevType = NKI.NKI_ActiveCard;

                return true;

            }
            catch (Exception ex) { strError = ex.Message; return false; }
        }

        /// <summary>
        /// This method has no try/catch, so exceptions from LoWord or the native calls reach the
        /// caller.
        /// </summary>
        override public byte[] GetCertRawFromNKI(string strCardName, byte nCertNo, out string strError)
        {
            uint hContext = 0;
            strError = string.Empty;
            byte[] certRaw = null;
            byte nkiError;
            int flag = 0;
            byte nkiDevType = NKI.NKI_NoUse;
            nkiError = NKI.nkiGetDeviceType(strCardName, ref flag);
            if (nkiError != 0) { strError = NKIErrorCodes.GetError(nkiError); return null; }
            nkiDevType = LoWord(flag);
            if (nkiDevType <= NKI.NKI_NoUse || nkiDevType >= NKI.NKI_Author) { strError = "Тип устройства не поддерживается"; return null; }
                 

            // Each stage runs only if the one before it succeeded. Once opened, the session is
            // closed and the context destroyed even when a later read fails.
            nkiError = NKI.nkiCreateContext(ref hContext, nkiDevType);
            if (nkiError != 0)
                strError = NKIErrorCodes.GetError(nkiError);
            else
            {
                nkiError = NKI.nkiOpenSession(hContext, strCardName, null);
                if (nkiError != 0)
                    strError = NKIErrorCodes.GetError(nkiError);
                else
                {
                    uint certSize = 0;

                    nkiError = NKI.nkiGetCertSize(hContext, nCertNo, ref certSize);
                    if (nkiError != 0)
                        strError = NKIErrorCodes.GetError(nkiError);
                    else
                    {
                        // The buffer is sized from nkiGetCertSize; if nkiGetCert then fails, this
                        // array is still returned along with the error text.
                        certRaw = new byte[certSize];
                        nkiError = NKI.nkiGetCert(hContext, nCertNo, certRaw);
                        if (nkiError != 0)
                            strError = NKIErrorCodes.GetError(nkiError);
                            
                    }
                    NKI.nkiCloseSession(hContext);
                }

                NKI.nkiDestroyContext(ref hContext);
            }

            return certRaw;
        }
    }
}
