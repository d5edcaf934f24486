/*
 * Wraps one open NKI context handle and exposes the card operations that PrivateKey318 builds on:
 * reading the certificate, PIN login, hashing, signing and unwrapping a session key. The
 * constructor reads device info to learn the signature size and fetches crypto parameters into
 * uzByNki, which digestInit later passes to the hash. If either call fails, the constructor closes
 * the handle and throws. Hashing and signing each follow an init, update, final order on the same
 * handle, and Logout or Dispose releases it.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace ElveRel.Token318
{
    public class NkidllSession : IDisposable
    {
        protected NkidllModule nkimodule;
        protected uint hContext;
        protected int signatureSize;
        /// <summary>
        /// Filled by the constructor with device crypto parameters and reused as hash parameters by
        /// digestInit.
        /// </summary>
        protected byte[] uzByNki = new byte[64];
        /// <summary>
        /// Fixed 64-byte table passed to nkiInitCipher during key unwrapping.
        /// </summary>
        private static byte[] Uz1141_u2l = {0x8a, 0x09, 0xcd, 0x46, 0x9e, 0x6b, 0x74, 0xb5,
                                      0x2f, 0x31, 0x13, 0xfc, 0x57, 0xe0, 0xa8, 0xd2,
                                      0x3f, 0x86, 0xd5, 0x98, 0x6e, 0xbb, 0xfa, 0x04,
                                      0x2c, 0x50, 0xc3, 0xa7, 0x42, 0xe9, 0x11, 0x7d,
                                      0x2f, 0x88, 0x9e, 0x79, 0x57, 0xf2, 0x00, 0xbd,
                                      0xcc, 0x16, 0xd1, 0xe5, 0xab, 0x34, 0x63, 0x4a,
                                      0x13, 0x28, 0x3b, 0xe5, 0x66, 0xd4, 0xbe, 0x8a,
                                      0xf2, 0xac, 0xc1, 0x57, 0x79, 0x9f, 0x0d, 0x40 };

        public NkidllSession(NkidllModule aModule, uint aHandle)
        {
            nkimodule = aModule;
            hContext = aHandle;
            signatureSize = 0;
            NKIinfo nkiInfo = new NKIinfo();
            byte nError = NKI.nkiGetInfo(hContext, ref nkiInfo);
            if (nError != 0) { Logout(); throw new Exception(NKIErrorCodes.GetError(nError)); }
            signatureSize = nkiInfo.dssize;

            // crySize passes the 64-byte buffer capacity in by reference; mode 0x07 is passed as
            // given.
            uint crySize = (uint)uzByNki.Length;
            byte cryMode = 0x07;
            nError = NKI.nkiGetCryptoParams(hContext, cryMode, uzByNki, ref crySize);
            if (nError != 0) { Logout(); throw new Exception(NKIErrorCodes.GetError(nError)); }


        }
        /// <summary>
        /// Closes the session, then destroys the context; the return codes are ignored.
        /// </summary>
        public void Logout()
        {
            NKI.nkiCloseSession(hContext);
            NKI.nkiDestroyContext(ref hContext);
        }

        public void Dispose()
        {
            Logout();
        }

        public byte[] getCertificate()
        {
            uint certSize = 0;

            // Always reads certificate number 1, getting its size first so that the buffer can be
            // allocated.
            byte err = NKI.nkiGetCertSize(hContext, 1, ref certSize);
            if (err != 0) throw new Exception(NKIErrorCodes.GetError(err));

            byte[] certificate = new byte[certSize];
            err = NKI.nkiGetCert(hContext, 1, certificate);
            if (err != 0) throw new Exception(NKIErrorCodes.GetError(err));
            return certificate;
        }

       
        public void login(String password)
        {
            byte err = NKI.nkiCheckPIN(hContext, password);
            if (err != 0)
              throw new Exception(NKIErrorCodes.GetError(err));
        }

        public void digestInit()
        {
            byte err = NKI.nkiInitHash(hContext, null, uzByNki);
            if (err != 0) throw new Exception(NKIErrorCodes.GetError(err));
        }

        public void digestUpdate(ref byte[] part, uint partLen)
        {
            byte err = NKI.nkiHashUpdate(hContext, part, partLen);
            if (err != 0) throw new Exception(NKIErrorCodes.GetError(err));
        }

        public void digestFinal(ref byte[] pDigest, ref uint digestLen)
        {
            // Only a 32-byte digest is accepted. Any other requested length throws before the
            // native call, so pDigest should hold 32 bytes.
            if (digestLen != 32)
                throw new Exception("NkidllSession:digestFinal -> nkiFunctionNotSupported");
            byte err = NKI.nkiHashFinal(hContext, pDigest);
            if (err != 0) throw new Exception(NKIErrorCodes.GetError(err));
        }

        public void signInit()
        {
            byte err = NKI.nkiInitDS(hContext, null);
            if (err != 0) throw new Exception(NKIErrorCodes.GetError(err));
        }

        public void signUpdate(ref byte[] part, uint partLen)
        {
            byte err = NKI.nkiDSLoadData(hContext, part, (int)partLen);
            if (err != 0) throw new Exception(NKIErrorCodes.GetError(err));
        }

        public void signFinal(ref byte[] pSignature, ref uint signLen)
        {
            // signLen is overwritten with the device signature size read in the constructor, not
            // the caller's buffer size, so pSignature must be at least that large.
            signLen = (uint)signatureSize;
            byte err = NKI.nkiSignFinal(hContext, pSignature);
            if (err != 0) throw new Exception(NKIErrorCodes.GetError(err));
        }

        public void unwrapKey(byte[] pubData, int pubSize, byte[] encData, int encSize, byte[] mac4, ref byte[] key)
        {
            // Only 24 public bytes and 40 encrypted bytes are accepted; other sizes throw before
            // any native call.
            if (pubSize != 24 || encSize != 40)
                throw new Exception("NkidllSession:unwrapKey -> nkiInvalidToken");

            // Builds a 32-byte buffer with a 4-byte header (bytes 0, 2 and 3 set, byte 1 zero),
            // followed by the 24 public bytes from offset 4.
            byte[] spub = new byte[32];
            spub[0x00] = 0x18;
            spub[0x02] = 0x04;
            spub[0x03] = 0x01;

            System.Buffer.BlockCopy(pubData, 0, spub, 4, 24);
            byte[] kek = new byte[24];
            // key is written by the native call. An nkiInvalidToken result is tolerated, and the
            // zero-sum test below then decides whether to go on.
            byte err = NKI.nkiGetSessionKey(hContext, key, kek, spub, null);

            if (err != 0 && err != NKIErrorCodes.nkiInvalidToken)
                throw new Exception(NKIErrorCodes.GetError(err));

    
            // Bytes are unsigned, so a zero sum means the first 16 bytes of key are all zero, and
            // that case is rejected.
            int zsum = 0;
            for (int i = 0; i < 16; i++)
                zsum += key[i];
            if (zsum == 0)
                throw new Exception("NkidllSession:unwrapKey -> nkiInvalidAccess");

            err = NKI.nkiInitCipher(hContext, key, encData, Uz1141_u2l);
            if (err != 0) throw new Exception(NKIErrorCodes.GetError(err));
            // The 32 bytes at offset 8 of encData overwrite key and are then decrypted with length
            // 32; whatever key holds afterwards is what the caller receives.
            System.Buffer.BlockCopy(encData, 8, key, 0, 32);

            err = NKI.nkiDecrypt(hContext, key, 32, 2);
            if (err != 0) throw new Exception(NKIErrorCodes.GetError(err));
            NKI.nkiResetCipher(hContext, null);

            // A MAC is computed over the 32 key bytes after the cipher is reset; only its first 4
            // bytes are compared with mac4, and any mismatch throws.
            byte[] mac = new byte[8];
            NKI.nkiResetCipher(hContext, null);
            err = NKI.nkiGetMAC(hContext, key, 32, mac);
            if (err != 0) throw new Exception(NKIErrorCodes.GetError(err));

            for (int i = 0; i < 4; i++)
                if (mac[i] != mac4[i])
                    throw new Exception("NkidllSession:unwrapKey -> nkiInvalidMAC");
        }
    }
}
