/*
 * Declares the entry points of nkidll.dll for P/Invoke, together with three byte constants used
 * with them. Most functions take the context handle that nkiCreateContext writes through its ref
 * parameter, and nkiDestroyContext releases that handle by reference. Each byte return is the
 * library's status code, which these declarations leave uninterpreted. String arguments of the
 * ANSI-marked imports are marshalled as ANSI text. byte[] arguments are passed as pointers to the
 * array data, so any buffer the library writes into must be allocated by the caller large enough
 * beforehand. For example, the certificate buffer for nkiGetCert can be sized from nkiGetCertSize.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ElveRel.Token318
{
    /// <summary>
    /// Функції бібліотеки засобу НКІ (картки, зчитувачі)
    /// </summary>
    public static class NKI
    {
        /// <summary>
        /// Every import names this library, which is loaded at the first call through the normal
        /// DLL search order.
        /// </summary>
        private const string NKIDLL = "nkidll.dll";

        public const byte NKI_NoUse = 0;
        public const byte NKI_ActiveCard = 3;
        public const byte NKI_Author = 128;

        [DllImport(NKIDLL, CharSet = CharSet.Ansi)]
        public static extern byte nkiEnumDevices(int index, bool bFlag, StringBuilder name);
        [DllImport(NKIDLL, CharSet = CharSet.Ansi)]
        public static extern byte nkiGetDeviceType(string readerName, ref int flags);
        [DllImport(NKIDLL)]
        public static extern byte nkiCreateContext(ref uint hContext, byte devType);
        [DllImport(NKIDLL, CharSet = CharSet.Ansi)]
        public static extern byte nkiOpenSession(uint hContext, string readerName, byte[] arg);
        [DllImport(NKIDLL)]
        public static extern byte nkiGetCertSize(uint hContext, byte certNo, ref uint certSize);
        [DllImport(NKIDLL)]
        public static extern byte nkiGetCert(uint hContext, byte certNo, byte[] cert);
        [DllImport(NKIDLL)]
        public static extern byte nkiCloseSession(uint hContext);
        /// <summary>
        /// The void return means no status is reported for destroying a context. The handle goes by
        /// reference so the library can change it.
        /// </summary>
        [DllImport(NKIDLL)]
        public static extern void nkiDestroyContext(ref uint hContext);
        [DllImport(NKIDLL)]
        public static extern byte nkiGetInfo(uint hContext, ref NKIinfo info);
        /// <summary>
        /// size is passed by reference, so the library can report a length back through it along
        /// with filling buffer.
        /// </summary>
        [DllImport(NKIDLL)]
        public static extern byte nkiGetCryptoParams(uint hContext, byte mode, byte[] buffer, ref uint size);
        [DllImport(NKIDLL, CharSet = CharSet.Ansi)]
        public static extern byte nkiCheckPIN(uint hContext, string pin);
        [DllImport(NKIDLL)]
        public static extern byte nkiInitHash(uint hContext, byte[] iv, byte[] uz);
        [DllImport(NKIDLL)]
        public static extern byte nkiHashUpdate(uint hContext, byte[] data, uint length);
        [DllImport(NKIDLL)]
        public static extern byte nkiHashFinal(uint hContext, byte[] digest);
        [DllImport(NKIDLL)]
        public static extern byte nkiInitDS(uint hContext, byte[] arg);
        [DllImport(NKIDLL)]
        public static extern byte nkiDSLoadData(uint hContext, byte[] data, int length);
        [DllImport(NKIDLL)]
        public static extern byte nkiSignFinal(uint hContext, byte[] signature);
        [DllImport(NKIDLL)]
        public static extern byte nkiGetSessionKey(uint hContext, byte[] key, byte[] kek, byte[] pub, byte[] arg);
        [DllImport(NKIDLL)]
        public static extern byte nkiInitCipher(uint hContext, byte[] key, byte[] sync, byte[] uz);
        [DllImport(NKIDLL)]
        public static extern byte nkiDecrypt(uint hContext, byte[] data, int length, int mode);
        [DllImport(NKIDLL)]
        public static extern void nkiResetCipher(uint hContext, byte[] arg);
        [DllImport(NKIDLL)]
        public static extern byte nkiGetMAC(uint hContext, byte[] data, int length, byte[] mac);
    }
}
