// Stand-in for the outside BridaVia library: namespace BridaVia.Algorithms (algorithm factories, GOST 28147
// content encryption, digests, password-based encryption, verifiers), composed from BouncyCastle.
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace BridaVia.Algorithms
{
    public class CryptoAlgorithmFactory
    {
        /// <summary>A signing key from its PKCS#8 PrivateKeyInfo (DSTU 4145 keys; null for other algorithms).</summary>
        public BridaVia.PrivateKeys.PrivateKey getSignerAlg(byte[] pkcs8, object certificate, int keyIndex, object reserved)
        {
            if (pkcs8 == null) return null;
            PrivateKeyInfo pki;
            try { pki = PrivateKeyInfo.GetInstance(Asn1Object.FromByteArray(pkcs8)); }
            catch { throw new DsDataCorruptedException(); }
            if (!Dstu.IsDstuOid(pki.PrivateKeyAlgorithm.Algorithm.Id)) return null;
            return new BridaVia.PrivateKeys.PrivateKeyDstu4145(pki);
        }

        public void generateRandom(byte[] buffer)
        {
            Dstu.Random.NextBytes(buffer);
        }

        /// <summary>PBES2 from its encoded parameters (as read from a container).</summary>
        public PasswordBasedAlg getPasswordBasedAlg(string password, string oid, byte[] algParams)
        {
            if (oid != PasswordBasedAlg.OID_PBES2 || algParams == null) throw new DsAlgorithmException();
            return new PasswordBasedAlg(password, PbeS2Parameters.GetInstance(Asn1Object.FromByteArray(algParams)));
        }

        /// <summary>New PBES2 parameters: PBKDF2 with the given salt, iterations and PRF, then the given cipher with a fresh IV.</summary>
        public PasswordBasedAlg getPasswordBasedAlg(string password, string oid, byte[] salt, int iterations, string prfOid, string encOid)
        {
            if (oid != PasswordBasedAlg.OID_PBES2) throw new DsAlgorithmException();
            AlgorithmIdentifier prf = Dstu.AlgId(prfOid, DerNull.Instance);
            int keyLen = 32;
            Asn1Encodable encParams;
            if (encOid == Dstu.OID_GOST28147_CFB || encOid == Dstu.OID_GOST28147_GAMMA)
            {
                byte[] iv = new byte[8];
                generateRandom(iv);
                encParams = new DerSequence(new DerOctetString(iv), new DerOctetString(Dstu.DefaultDke));
            }
            else
            {
                keyLen = PasswordBasedAlg.AesKeyLength(encOid);
                byte[] iv = new byte[16];
                generateRandom(iv);
                encParams = new DerOctetString(iv);
            }
            Pbkdf2Params kdf = new Pbkdf2Params(salt, iterations, keyLen, prf);
            PbeS2Parameters p = new PbeS2Parameters(
                new KeyDerivationFunc(PkcsObjectIdentifiers.IdPbkdf2, kdf),
                new EncryptionScheme(new DerObjectIdentifier(encOid), encParams));
            return new PasswordBasedAlg(password, p);
        }

        public MessageDigestAlg getDigestAlg(string oid, object algParams, object reserved)
        {
            return new MessageDigestAlg(Dstu.NewDigest(oid));
        }
    }

    public class CryptolibAlgFactory : CryptoAlgorithmFactory
    {
        public CryptolibAlgFactory() { }

        /// <summary>GOST 28147 content cipher; parameters are SEQUENCE { iv OCTET STRING(8), dke OCTET STRING(64) } or null (zero IV, default DKE).</summary>
        public ContentEncryptionAlg getEncryptionAlg(string oid, byte[] algParams, byte[] key)
        {
            return ContentEncryptionAlg.Gost(oid, algParams == null ? null : Asn1Object.FromByteArray(algParams), key);
        }

        public MessageVerifierAlg getVerifierAlg(object reserved1, object reserved2, string oid, byte[] algParams, BridaVia.Certificate cert)
        {
            if (!Dstu.IsDstuOid(oid) || cert == null || !Dstu.IsDstuOid(cert.getPublicKeyAlgOid())) return null;
            return new MessageVerifierAlg(cert);
        }

        /// <summary>The key wrap for a recipient: DSTU 4145 key agreement for DSTU certificates, null otherwise.</summary>
        public virtual KeyWrapAlg getWrapAlg(int encSchema, BridaVia.Certificate cert)
        {
            if (!Dstu.IsDstuOid(cert.getPublicKeyAlgOid())) return null;
            return new KeyWrapDstu4145(encSchema, true, cert, this);
        }
    }

    public class InternationalAlgFactory : CryptoAlgorithmFactory
    {
        public InternationalAlgFactory() { }
    }

    /// <summary>A content cipher working in place: GOST 28147 in CFB or gamma mode keep the length; AES-CBC (PBES2 only) pads.</summary>
    public class ContentEncryptionAlg
    {
        private readonly byte[] key;
        private readonly string oid;
        private readonly byte[] iv;
        private readonly byte[] dke;
        private ArCryptolib.Gost28147 cfb;
        private ArCryptolib.GostCore gammaCore;
        private byte[] gammaReg, gammaBuf;
        private int gammaPos;

        internal ContentEncryptionAlg(string oid, byte[] key, byte[] iv, byte[] dke)
        {
            this.oid = oid;
            this.key = (byte[])key.Clone();
            this.iv = iv;
            this.dke = dke;
        }

        internal static ContentEncryptionAlg Gost(string oid, Asn1Object prms, byte[] key)
        {
            if (oid != Dstu.OID_GOST28147_CFB && oid != Dstu.OID_GOST28147_GAMMA) throw new DsAlgorithmException();
            if (key == null || key.Length != 32) throw new DsInvalidParamException();
            byte[] iv = new byte[8], dke = null;
            if (prms is Asn1Sequence)
            {
                Asn1Sequence s = (Asn1Sequence)prms;
                iv = Asn1OctetString.GetInstance(s[0]).GetOctets();
                if (s.Count > 1) dke = Asn1OctetString.GetInstance(s[1]).GetOctets();
            }
            else if (prms is Asn1OctetString) iv = ((Asn1OctetString)prms).GetOctets();
            return new ContentEncryptionAlg(oid, key, iv, dke);
        }

        internal string Oid { get { return oid; } }

        private bool IsAes { get { return oid != Dstu.OID_GOST28147_CFB && oid != Dstu.OID_GOST28147_GAMMA; } }

        private void Gost(byte[] data, int offset, int length, bool encrypt)
        {
            if (oid == Dstu.OID_GOST28147_CFB)
            {
                if (cfb == null)
                {
                    cfb = new ArCryptolib.Gost28147(Dstu.SBox(dke), key, false);
                    cfb.SetSync(iv);
                }
                if (encrypt) cfb.M3Enc(data, offset, length);
                else cfb.M3Dec(data, offset, length);
                return;
            }
            // gamma: the register E(IV) is stepped by the two constants, each step encrypted gives 8 bytes of gamma
            if (gammaCore == null)
            {
                gammaCore = new ArCryptolib.GostCore(Dstu.SBox(dke), key);
                gammaReg = (byte[])iv.Clone();
                gammaCore.Encrypt(gammaReg, 0);
                gammaBuf = new byte[8];
            }
            for (int i = offset; i < offset + length; i++)
            {
                if (gammaPos == 0)
                {
                    uint n3 = BitConverter.ToUInt32(gammaReg, 0) + 0x01010101u;
                    ulong n4 = BitConverter.ToUInt32(gammaReg, 4) + (ulong)0x01010104u;
                    if (n4 >= 0xFFFFFFFFul) n4 -= 0xFFFFFFFFul;
                    Array.Copy(BitConverter.GetBytes(n3), 0, gammaReg, 0, 4);
                    Array.Copy(BitConverter.GetBytes((uint)n4), 0, gammaReg, 4, 4);
                    Array.Copy(gammaReg, gammaBuf, 8);
                    gammaCore.Encrypt(gammaBuf, 0);
                }
                data[i] ^= gammaBuf[gammaPos];
                gammaPos = (gammaPos + 1) & 7;
            }
        }

        public void encrypt(byte[] data, int offset, int length, out int outLength)
        {
            if (IsAes) throw new DsInvalidOperationException("block cipher needs encryptFinal");
            Gost(data, offset, length, true);
            outLength = length;
        }

        public void decrypt(byte[] data, int offset, int length, out int outLength)
        {
            if (IsAes) throw new DsInvalidOperationException("block cipher needs decryptFinal");
            Gost(data, offset, length, false);
            outLength = length;
        }

        public int encryptFinal(byte[] input, int inOffset, int length, byte[] output, int outOffset)
        {
            if (!IsAes)
            {
                Array.Copy(input, inOffset, output, outOffset, length);
                Gost(output, outOffset, length, true);
                return length;
            }
            PaddedBufferedBlockCipher c = Aes(true);
            int n = c.ProcessBytes(input, inOffset, length, output, outOffset);
            return n + c.DoFinal(output, outOffset + n);
        }

        public void decryptFinal(byte[] data, int offset, int length, out int outLength)
        {
            if (!IsAes)
            {
                Gost(data, offset, length, false);
                outLength = length;
                return;
            }
            PaddedBufferedBlockCipher c = Aes(false);
            byte[] outb = new byte[length];
            int n;
            try
            {
                n = c.ProcessBytes(data, offset, length, outb, 0);
                n += c.DoFinal(outb, n);
            }
            catch (InvalidCipherTextException) { n = 0; }
            Array.Copy(outb, 0, data, offset, n);
            outLength = n;
        }

        private PaddedBufferedBlockCipher Aes(bool forEncryption)
        {
            PaddedBufferedBlockCipher c = new PaddedBufferedBlockCipher(new CbcBlockCipher(new AesEngine()), new Pkcs7Padding());
            c.Init(forEncryption, new ParametersWithIV(new KeyParameter(key), iv));
            return c;
        }

        public byte[] getKeyOctets()
        {
            return (byte[])key.Clone();
        }
    }

    /// <summary>Base of the key wraps a CmsEnveloped uses for its recipients.</summary>
    public abstract class KeyWrapAlg
    {
        /// <summary>The RecipientInfo that carries the content key to the recipient.</summary>
        internal abstract Org.BouncyCastle.Asn1.Cms.RecipientInfo Wrap(byte[] cek);
    }

    public class MessageVerifierAlg
    {
        private readonly BridaVia.Certificate cert;
        private readonly System.IO.MemoryStream data = new System.IO.MemoryStream();

        internal MessageVerifierAlg(BridaVia.Certificate cert) { this.cert = cert; }

        public void update(byte[] data)
        {
            if (data != null) this.data.Write(data, 0, data.Length);
        }

        /// <param name="signature">the encoded signature (OCTET STRING of r and s)</param>
        public bool verify(byte[] signature)
        {
            if (signature == null) return false;
            return Dstu.VerifyEncoded(cert.Spki, data.ToArray(), signature);
        }
    }

    public class MessageDigestAlg
    {
        private readonly IDigest digest;

        internal MessageDigestAlg(IDigest digest) { this.digest = digest; }

        public void update(byte[] data)
        {
            digest.BlockUpdate(data, 0, data.Length);
        }

        /// <summary>The digest so far; the digest starts over afterwards.</summary>
        public byte[] getDigest()
        {
            byte[] h = new byte[digest.GetDigestSize()];
            digest.DoFinal(h, 0);
            return h;
        }
    }

    /// <summary>PBES2 (PKCS#5): PBKDF2 with HMAC (GOST 34.311, SHA-1 or SHA-256), then GOST 28147 or AES-CBC.</summary>
    public class PasswordBasedAlg
    {
        internal const string OID_PBES2 = "1.2.840.113549.1.5.13";
        private readonly string password;
        private readonly PbeS2Parameters prms;

        internal PasswordBasedAlg(string password, PbeS2Parameters prms)
        {
            this.password = password ?? string.Empty;
            this.prms = prms;
        }

        internal static int AesKeyLength(string oid)
        {
            switch (oid)
            {
                case "2.16.840.1.101.3.4.1.2": return 16;
                case "2.16.840.1.101.3.4.1.22": return 24;
                case "2.16.840.1.101.3.4.1.42": return 32;
                default: throw new DsAlgorithmException();
            }
        }

        public string getOid() { return OID_PBES2; }

        public byte[] getParams() { return prms.GetDerEncoded(); }

        public ContentEncryptionAlg getEncryptor()
        {
            if (!PkcsObjectIdentifiers.IdPbkdf2.Equals(prms.KeyDerivationFunc.Algorithm)) throw new DsAlgorithmException();
            Pbkdf2Params kdf = Pbkdf2Params.GetInstance(prms.KeyDerivationFunc.Parameters);
            string encOid = prms.EncryptionScheme.Algorithm.Id;
            bool gost = encOid == Dstu.OID_GOST28147_CFB || encOid == Dstu.OID_GOST28147_GAMMA;
            int keyLen = gost ? 32 : AesKeyLength(encOid);
            string prfOid = kdf.Prf.Algorithm.Id;
            IDigest prf = prfOid == Dstu.OID_HMAC_GOST34311 ? Dstu.NewDigest(Dstu.OID_GOST34311)
                : prfOid == "1.2.840.113549.2.7" ? DigestUtilities.GetDigest("SHA-1")
                : prfOid == "1.2.840.113549.2.9" ? DigestUtilities.GetDigest("SHA-256")
                : prfOid == "1.2.840.113549.2.11" ? DigestUtilities.GetDigest("SHA-512")
                : null;
            if (prf == null) throw new DsAlgorithmException();
            Pkcs5S2ParametersGenerator gen = new Pkcs5S2ParametersGenerator(prf);
            gen.Init(PbeParametersGenerator.Pkcs5PasswordToUtf8Bytes(password.ToCharArray()), kdf.GetSalt(), kdf.IterationCount.IntValue);
            byte[] key = ((KeyParameter)gen.GenerateDerivedMacParameters(keyLen * 8)).GetKey();
            Asn1Encodable ep = prms.EncryptionScheme.Parameters;
            if (gost) return ContentEncryptionAlg.Gost(encOid, ep.ToAsn1Object(), key);
            return new ContentEncryptionAlg(encOid, key, Asn1OctetString.GetInstance(ep).GetOctets(), null);
        }
    }
}
