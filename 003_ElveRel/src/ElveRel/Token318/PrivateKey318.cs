/*
 * Adapts an NkidllSession to the BridaVia PrivateKey interface, so that library code can hash,
 * sign and decrypt session keys with the card. Hashing and signing start on the first update call
 * and clear their flags when the result is taken, so each digestGet or signatureGet ends one run.
 * Fixed OIDs describe the algorithms, and clone, getPublicKeyInfo and deleteContainer throw as
 * unsupported. decryptSessionKey slices a packed key blob into parts for NkidllSession.unwrapKey.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using BridaVia.PrivateKeys;


namespace ElveRel.Token318
{
    public class PrivateKey318 : PrivateKey
    {
        /// <summary>
        /// When false, signatureGet throws after the card has finished signing; when true,
        /// signatures are trimmed to the length the session reports.
        /// </summary>
        public static bool CZO_COMPATIBILITY = true;

        private const String ALG_OID = "1.2.804.2.1.1.1.1.3.1.1";
        private const String DIGEST_OID = "1.2.804.2.1.1.1.1.2.1";

        protected NkidllSession session;
        protected bool digestInitialized;
        protected bool signInitialized;
        protected bool cloned;

        protected PrivateKey318()
        {
            digestInitialized = false;
            signInitialized = false;
            cloned = true;
        }

        public PrivateKey318(NkidllSession session, byte[] pubKeyInfo)
        {
            this.session = session;
            this.digestInitialized = false;
            this.signInitialized = false;
            this.cloned = false;
        }

        public uint getHandle()
        {
            return 0;
        }

        protected void refreshParams()
        {
        }

        override public PrivateKey clone()
        {
            throw new Exception("PrivateKey318:clone -> nkiFunctionNotSupported");
        }

        override public byte[] getPublicKeyInfo()
        {
            throw new Exception("PrivateKey318:getPublicKeyInfo -> nkiFunctionNotSupported");
        }

        override public void deleteContainer()
        {
            throw new Exception("PrivateKey318:deleteContainer -> nkiFunctionNotSupported");
        }

        override public String getDigestOid()
        {
            return DIGEST_OID;
        }

        override public byte[] getDigestParams()
        {
        return null;
        }

        /// <summary>
        /// The signature OID and the hash-with-sign OID are the same value.
        /// </summary>
        override public String getSignatureOid()
        {
        return getHashWithSignOid();
        }

        override public byte[] getSignatureParams()
        {
        return null;
        }


        override public String getHashWithSignOid()
        {
            return ALG_OID;
        }

        override public byte[] getHashWithSignParams()
        {
            return null;
        }

        /// <summary>
        /// The first update after construction or after a digestGet starts a new hash on the card;
        /// later updates continue that hash.
        /// </summary>
        override public void digestUpdate(byte[] data)
        {
            if (!digestInitialized)
            {
                session.digestInit();
                digestInitialized = true;
            }
            session.digestUpdate(ref data, (uint)data.Length);
        }

        override public byte[] digestGet()
        {
            // The flag is cleared before finalising, so the next update starts a new hash even if
            // digestFinal throws.
            digestInitialized = false;
            uint digestLen = 32;
            byte[] digest = new byte[digestLen];
            session.digestFinal(ref digest, ref digestLen);
            return digest;
        }

        override public void signatureUpdate(byte[] data)
        {
            if (!signInitialized)
            {
                session.signInit();
                signInitialized = true;
            }
            session.signUpdate(ref data, (uint)data.Length);
        }

        override public byte[] signatureGet()
        {
            signInitialized = false;
            // The card writes into a 256-byte buffer, signLen comes back as the device signature
            // size, and the copy trims to it; for example, a size of 64 yields a 64-byte array.
            uint signLen = 256;
            byte[] sign = new byte[signLen];
            session.signFinal(ref sign, ref signLen);

            if (CZO_COMPATIBILITY)
            {
                byte[] tmp = new byte[signLen];
                System.Buffer.BlockCopy(sign, 0, tmp, 0, (int)signLen);
                return tmp;
            }

            throw new Exception("PrivateKey318:signatureGet -> nkiFunctionNotSupported");
        }

        override public byte[] signatureGetAsRequest()
        {
            // Wraps the signature in a 131-byte buffer: byte 0 is 0x04, byte 1 is the signature
            // length, and the signature starts at offset 2. A 64-byte signature leaves bytes 66 to
            // 130 zero, and one longer than 129 bytes makes BlockCopy throw.
            if (CZO_COMPATIBILITY)
            {
                byte[] data = signatureGet();
                int rLen = data.Length;

                byte[] buffer = new byte[131];
                buffer[0x00] = 0x04;
                System.Buffer.BlockCopy(data, 0, buffer, 0x02, rLen);
                buffer[0x01] = (byte)rLen;

                return buffer;
            }

            return signatureGet();
        }

        override public byte[] decryptSessionKey(String algOid, byte[] algParams, byte[] encryptedKey, String pubDataOid, byte[] pubData, byte[] sharedData)
        {

            // Only ALG_OID with null pubData is accepted; anything else throws
            // DsAlgorithmException.
            if (!algOid.Equals(ALG_OID) || pubData != null)
                throw new BridaVia.DsAlgorithmException();

            int eLen = encryptedKey.Length;

            // The blob is read at fixed offsets: byte 0x0F must be 0x04, byte 0x10 gives the
            // public data length with the data from 0x11, byte 42 (0x2A) gives the encrypted data
            // length with the data from 0x2B, and the MAC runs from 0x55 to the end.
            if (eLen < 89 || encryptedKey[0x0F] != 0x04)
                throw new BridaVia.DsAlgorithmException();
            byte[] keyBuffer = new byte[32];

            int pubDataLen = encryptedKey[0x10];
            byte[] pubDataBuffer = new byte[pubDataLen];
            System.Buffer.BlockCopy(encryptedKey, (0x11), pubDataBuffer, 0, pubDataLen);

            // unwrapKey requires 40 here, so the encrypted part spans offsets 43 to 82, and
            // offsets 83 and 84 are not read.
            int encDataLen = encryptedKey[42];

            byte[] encDataBuffer = new byte[encDataLen];
            System.Buffer.BlockCopy(encryptedKey, (0x2B), encDataBuffer, 0, encDataLen);

            // The eLen check above ensures at least 4 MAC bytes, which is how many unwrapKey
            // compares; an 89-byte blob yields exactly 4.
            int macLen = eLen - 0x55;
            byte[] macBuffer = new byte[macLen];
            System.Buffer.BlockCopy(encryptedKey, 0x55, macBuffer, 0, macLen);

            // keyBuffer starts as 32 zero bytes and is filled by unwrapKey; the length bytes from
            // the blob are passed as the sizes.
            session.unwrapKey(pubDataBuffer, encryptedKey[0x10],  encDataBuffer, encryptedKey[0x2A], macBuffer, ref keyBuffer);

            return keyBuffer;

        }

    }
}
