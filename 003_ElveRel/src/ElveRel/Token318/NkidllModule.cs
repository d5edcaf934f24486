/*
 * Opens NKI device sessions by reader name. getReaderName reads one reader name by index.
 * newSession checks the reader's device type, creates a context for that type, opens a session on
 * it, and hands the handle to a new NkidllSession, which then releases it on Logout or Dispose.
 * Unlike the card backends, failures here throw exceptions that carry translated NKI error text.
 */
using System;
using System.Text;

namespace ElveRel.Token318
{
    public class NkidllModule
    {
        public NkidllModule() { }

      
        static byte HiWord(int number)
        {
            if ((number & 0x80000000) == (0x80000000))
                return Convert.ToByte((number >> 16));

            return Convert.ToByte((number >> 16) & (0xffff));
        }
        static byte LoWord(int number)
        {
            return Convert.ToByte(number & 0xffff);
        }
        

        public Boolean getReaderName(int ix, ref String strReaderName)
        {
            StringBuilder sbReaderName = new StringBuilder(100);
            // strReaderName changes only on success; on error it keeps the caller's value and
            // false is returned.
            byte err = NKI.nkiEnumDevices(ix, true, sbReaderName);
            if (err == 0)
            {
                strReaderName = sbReaderName.ToString();
            }
            return (err == 0);
        }

        private byte GetTypeDevice318(string readerName)
        {
            byte err = 0;
            int flag = 0;
            byte nkiDevType = NKI.NKI_NoUse;
            err = NKI.nkiGetDeviceType(readerName, ref flag);
            if (err != 0)
            {
                throw new Exception(NKIErrorCodes.GetError(err));
            }
            nkiDevType = LoWord(flag);
            // Only types strictly between NKI_NoUse and NKI_Author pass, the same range the card
            // backend accepts.
            if (nkiDevType <= NKI.NKI_NoUse || nkiDevType >= NKI.NKI_Author)
            {
                throw new Exception("Тип засобу НКІ не підтримується");
            }

            return nkiDevType;
        }

        public NkidllSession newSession(string readerName)
        {
            byte err = 0;
            uint hctx = 0;

            byte nkiDevType = GetTypeDevice318(readerName);

            err = NKI.nkiCreateContext(ref hctx, nkiDevType);
            if (err != 0)
                throw new Exception(NKIErrorCodes.GetError(err));

            // If opening the session fails, the context just created is destroyed before throwing.
            // After success, releasing the handle is the session's job.
            err = NKI.nkiOpenSession(hctx, readerName, null);
            if (err != 0)
            {
                NKI.nkiDestroyContext(ref hctx);
                throw new Exception(NKIErrorCodes.GetError(err));
            }
            return new NkidllSession(this, hctx);

        }

    }
}
