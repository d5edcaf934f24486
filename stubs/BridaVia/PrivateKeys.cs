// Stand-in for the outside BridaVia library: namespace BridaVia.PrivateKeys (the signing key base class and
// the DSTU 4145 software key), on BouncyCastle's Dstu4145Signer, Gost3411Digest and ECDH.
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;

namespace BridaVia.PrivateKeys
{
    /// <summary>A signing key: hashing, signing and key agreement (recovering a content key) with one private key.</summary>
    public abstract class PrivateKey
    {
        protected PrivateKey() { }

        public abstract PrivateKey clone();
        public abstract byte[] getPublicKeyInfo();
        public abstract void deleteContainer();
        public abstract string getDigestOid();
        public abstract byte[] getDigestParams();
        public abstract string getSignatureOid();
        public abstract byte[] getSignatureParams();
        public abstract string getHashWithSignOid();
        public abstract byte[] getHashWithSignParams();
        public abstract void digestUpdate(byte[] data);
        public abstract byte[] digestGet();
        public abstract void signatureUpdate(byte[] data);
        /// <summary>The raw signature value.</summary>
        public abstract byte[] signatureGet();
        /// <summary>The signature value as it is encoded in requests, certificates and CMS (an OCTET STRING).</summary>
        public abstract byte[] signatureGetAsRequest();
        /// <summary>Recovers a content key: algOid is the key agreement scheme, algParams the key wrap AlgorithmIdentifier,
        /// pubData the originator's SubjectPublicKeyInfo and sharedData the UKM.</summary>
        public abstract byte[] decryptSessionKey(string algOid, byte[] algParams, byte[] encryptedKey, string pubDataOid, byte[] pubData, byte[] sharedData);

        /// <summary>Forgets the key material held in memory.</summary>
        public void cleanup() { Cleanup(); }

        internal virtual void Cleanup() { }
    }

    /// <summary>A DSTU 4145 key held in memory (from a PKCS#8 PrivateKeyInfo whose key is the little-endian scalar).</summary>
    internal sealed class PrivateKeyDstu4145 : PrivateKey
    {
        private readonly PrivateKeyInfo pki;
        private readonly AlgorithmIdentifier algId;
        private ECPrivateKeyParameters priv;
        private readonly ECPoint q;
        private readonly byte[] dke;
        private IDigest digest, signDigest;

        public PrivateKeyDstu4145(PrivateKeyInfo pki)
        {
            this.pki = pki;
            algId = pki.PrivateKeyAlgorithm;
            ECDomainParameters dom = Dstu.Domain(algId, out dke);
            byte[] raw = pki.PrivateKey.GetOctets();
            BigInteger d = algId.Algorithm.Id == Dstu.OID_DSTU4145 ? Dstu.FromLE(raw) : new BigInteger(1, raw);
            if (d.SignValue <= 0 || d.CompareTo(dom.N) >= 0) throw new DsDataCorruptedException();
            priv = new ECPrivateKeyParameters(d, dom);
            q = dom.G.Multiply(d).Negate().Normalize();
        }

        internal static byte[] EncodePkcs8(AlgorithmIdentifier algId, BigInteger d, int len)
        {
            return new DerSequence(new DerInteger(0), algId, new DerOctetString(Dstu.ToLE(d, len))).GetEncoded();
        }

        private ECPrivateKeyParameters Key
        {
            get
            {
                if (priv == null) throw new DsInvalidOperationException("key cleaned up");
                return priv;
            }
        }

        public override PrivateKey clone() { return new PrivateKeyDstu4145(pki); }

        public override byte[] getPublicKeyInfo() { return Dstu.Spki(q, algId).GetDerEncoded(); }

        public override void deleteContainer() { throw new DsInvalidOperationException("software key has no container"); }

        public override string getDigestOid() { return Dstu.OID_GOST34311; }

        public override byte[] getDigestParams() { return null; }

        public override string getSignatureOid() { return getHashWithSignOid(); }

        public override byte[] getSignatureParams() { return null; }

        public override string getHashWithSignOid() { return algId.Algorithm.Id; }

        public override byte[] getHashWithSignParams() { return null; }

        public override void digestUpdate(byte[] data)
        {
            if (digest == null) digest = Dstu.NewDigest(Dstu.OID_GOST34311);
            digest.BlockUpdate(data, 0, data.Length);
        }

        public override byte[] digestGet()
        {
            if (digest == null) digest = Dstu.NewDigest(Dstu.OID_GOST34311);
            byte[] h = new byte[digest.GetDigestSize()];
            digest.DoFinal(h, 0);
            digest = null;
            return h;
        }

        public override void signatureUpdate(byte[] data)
        {
            if (signDigest == null) signDigest = Dstu.NewDigest(Dstu.OID_GOST34311);
            signDigest.BlockUpdate(data, 0, data.Length);
        }

        public override byte[] signatureGet()
        {
            if (signDigest == null) signDigest = Dstu.NewDigest(Dstu.OID_GOST34311);
            byte[] h = new byte[signDigest.GetDigestSize()];
            signDigest.DoFinal(h, 0);
            signDigest = null;
            return Dstu.Sign(Key, h);
        }

        public override byte[] signatureGetAsRequest() { return new DerOctetString(signatureGet()).GetEncoded(); }

        public override byte[] decryptSessionKey(string algOid, byte[] algParams, byte[] encryptedKey, string pubDataOid, byte[] pubData, byte[] sharedData)
        {
            if ((algOid != Dstu.OID_DH_STD_KDF && algOid != Dstu.OID_DH_COFACTOR_KDF) || pubData == null || algParams == null)
                throw new DsAlgorithmException();
            AlgorithmIdentifier wrapAlg = AlgorithmIdentifier.GetInstance(Asn1Object.FromByteArray(algParams));
            if (wrapAlg.Algorithm.Id != Dstu.OID_GOST28147_WRAP) throw new DsAlgorithmException();
            SubjectPublicKeyInfo origin = SubjectPublicKeyInfo.GetInstance(Asn1Object.FromByteArray(pubData));
            ECPublicKeyParameters eph = Dstu.PublicKey(origin);
            if (!eph.Parameters.Equals(Key.Parameters)) throw new DsDataCorruptedException();
            byte[] z = Dstu.Agree(Key, eph, algOid == Dstu.OID_DH_COFACTOR_KDF);
            byte[] kek = Dstu.Kdf(z, wrapAlg, sharedData);
            byte[] wrapDke = wrapAlg.Parameters == null ? dke : Asn1OctetString.GetInstance(wrapAlg.Parameters).GetOctets();
            return Dstu.Unwrap(kek, encryptedKey, wrapDke);
        }

        internal override void Cleanup()
        {
            priv = null;
            digest = signDigest = null;
        }
    }
}
