// Stand-in for the outside BridaVia library: the Ukrainian algorithms (DSTU 4145, GOST 34.311, GOST 28147)
// composed from the BouncyCastle primitives, shared by the classes of this assembly.
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.UA;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;

namespace BridaVia
{
    internal static class Dstu
    {
        public const string OID_DSTU4145 = "1.2.804.2.1.1.1.1.3.1.1";
        public const string OID_DSTU4145_BE = "1.2.804.2.1.1.1.1.3.1.1.1.1";
        public const string OID_GOST34311 = "1.2.804.2.1.1.1.1.2.1";
        public const string OID_HMAC_GOST34311 = "1.2.804.2.1.1.1.1.1.2";
        public const string OID_GOST28147_GAMMA = "1.2.804.2.1.1.1.1.1.1.2";
        public const string OID_GOST28147_CFB = "1.2.804.2.1.1.1.1.1.1.3";
        public const string OID_GOST28147_WRAP = "1.2.804.2.1.1.1.1.1.1.5";
        public const string OID_DH_STD_KDF = "1.2.804.2.1.1.1.1.3.4";
        public const string OID_DH_COFACTOR_KDF = "1.2.804.2.1.1.1.1.3.5";

        public static readonly SecureRandom Random = new SecureRandom();

        public static byte[] DefaultDke { get { return Dstu4145Params.GetDefaultDke().GetOctets(); } }

        /// <summary>Unpacks a 64-byte DKE (two 4-bit entries a byte) into the 128-entry S-box BouncyCastle takes.</summary>
        public static byte[] SBox(byte[] dke)
        {
            if (dke == null) dke = DefaultDke;
            if (dke.Length == 128) return (byte[])dke.Clone();
            if (dke.Length != 64) throw new DsAlgorithmException();
            byte[] sbox = new byte[128];
            for (int i = 0; i < 128; i++)
                sbox[i] = (byte)((i & 1) == 0 ? dke[i >> 1] >> 4 : dke[i >> 1] & 0x0F);
            return sbox;
        }

        public static IDigest NewDigest(string oid)
        {
            if (oid == null || oid == OID_GOST34311) return new Gost3411Digest(SBox(null));
            try { return DigestUtilities.GetDigest(oid); }
            catch { throw new DsAlgorithmException(); }
        }

        public static byte[] Hash(byte[] data)
        {
            IDigest d = NewDigest(OID_GOST34311);
            d.BlockUpdate(data, 0, data.Length);
            byte[] h = new byte[d.GetDigestSize()];
            d.DoFinal(h, 0);
            return h;
        }

        public static bool IsDstuOid(string oid)
        {
            return oid == OID_DSTU4145 || oid == OID_DSTU4145_BE;
        }

        public static AlgorithmIdentifier AlgId(string oid, Asn1Encodable prms)
        {
            return prms == null ? new AlgorithmIdentifier(new DerObjectIdentifier(oid)) : new AlgorithmIdentifier(new DerObjectIdentifier(oid), prms);
        }

        public static byte[] Reverse(byte[] b)
        {
            byte[] r = (byte[])b.Clone();
            Array.Reverse(r);
            return r;
        }

        /// <summary>Unsigned big integer into exactly len bytes, little-endian.</summary>
        public static byte[] ToLE(BigInteger v, int len)
        {
            byte[] be = v.ToByteArrayUnsigned();
            byte[] r = new byte[len];
            for (int i = 0; i < be.Length && i < len; i++) r[i] = be[be.Length - 1 - i];
            return r;
        }

        public static BigInteger FromLE(byte[] le)
        {
            return new BigInteger(1, Reverse(le));
        }

        /// <summary>Domain parameters of a DSTU 4145 AlgorithmIdentifier (named curve) and its DKE.</summary>
        public static ECDomainParameters Domain(AlgorithmIdentifier algId, out byte[] dke)
        {
            dke = null;
            if (!IsDstuOid(algId.Algorithm.Id)) throw new DsAlgorithmException();
            Dstu4145Params prms = Dstu4145Params.GetInstance(algId.Parameters);
            if (!prms.IsNamedCurve) throw new DsAlgorithmException();
            if (prms.Dke != null) dke = prms.Dke.GetOctets();
            ECDomainParameters dom = Dstu4145NamedCurves.GetByOid(prms.NamedCurve);
            if (dom == null) throw new DsAlgorithmException();
            return dom;
        }

        public static ECPublicKeyParameters PublicKey(SubjectPublicKeyInfo spki)
        {
            byte[] dke;
            ECDomainParameters dom = Domain(spki.Algorithm, out dke);
            byte[] enc = Asn1OctetString.GetInstance(spki.PublicKey.GetOctets()).GetOctets();
            if (spki.Algorithm.Algorithm.Id == OID_DSTU4145) enc = Reverse(enc);
            return new ECPublicKeyParameters(Dstu4145PointEncoder.DecodePoint(dom.Curve, enc), dom);
        }

        /// <summary>SubjectPublicKeyInfo of a DSTU 4145 public point (little-endian form, the DKE kept in the parameters).</summary>
        public static SubjectPublicKeyInfo Spki(ECPoint q, AlgorithmIdentifier algId)
        {
            byte[] enc = Dstu4145PointEncoder.EncodePoint(q.Normalize());
            if (algId.Algorithm.Id == OID_DSTU4145) enc = Reverse(enc);
            return new SubjectPublicKeyInfo(algId, new DerOctetString(enc));
        }

        public static AlgorithmIdentifier CurveAlgId(DerObjectIdentifier curveOid)
        {
            // the DKE is written even when it is the default one, as the certificates of the Ukrainian CAs carry it
            return AlgId(OID_DSTU4145, new DerSequence(curveOid, new DerOctetString(DefaultDke)));
        }

        public static int FieldBytes(ECDomainParameters dom)
        {
            return (dom.N.BitLength + 7) / 8;
        }

        /// <summary>Signature over a hash: r and s little-endian, each as long as the order.</summary>
        public static byte[] Sign(ECPrivateKeyParameters key, byte[] hash)
        {
            Dstu4145Signer s = new Dstu4145Signer();
            s.Init(true, new ParametersWithRandom(key, Random));
            BigInteger[] rs = s.GenerateSignature(hash);
            int n = FieldBytes(key.Parameters);
            byte[] sig = new byte[2 * n];
            Array.Copy(ToLE(rs[0], n), 0, sig, 0, n);
            Array.Copy(ToLE(rs[1], n), 0, sig, n, n);
            return sig;
        }

        public static bool Verify(ECPublicKeyParameters key, byte[] hash, byte[] sig)
        {
            if (sig == null || sig.Length < 2 || (sig.Length & 1) != 0) return false;
            int n = sig.Length / 2;
            byte[] r = new byte[n], s = new byte[n];
            Array.Copy(sig, 0, r, 0, n);
            Array.Copy(sig, n, s, 0, n);
            Dstu4145Signer v = new Dstu4145Signer();
            v.Init(false, key);
            try { return v.VerifySignature(hash, FromLE(r), FromLE(s)); }
            catch { return false; }
        }

        /// <summary>Verifies the signature in its encoded form (an OCTET STRING holding r and s) over data.</summary>
        public static bool VerifyEncoded(SubjectPublicKeyInfo spki, byte[] data, byte[] encodedSig)
        {
            try
            {
                byte[] sig = Asn1OctetString.GetInstance(encodedSig).GetOctets();
                return Verify(PublicKey(spki), Hash(data), sig);
            }
            catch { return false; }
        }

        /// <summary>ECDH shared secret on the curve (x of the point, little-endian), with the cofactor when asked.</summary>
        public static byte[] Agree(ECPrivateKeyParameters priv, ECPublicKeyParameters pub, bool cofactor)
        {
            IBasicAgreement a = cofactor ? (IBasicAgreement)new ECDHCBasicAgreement() : new ECDHBasicAgreement();
            a.Init(priv);
            BigInteger x = a.CalculateAgreement(pub);
            return ToLE(x, (priv.Parameters.Curve.FieldSize + 7) / 8);
        }

        /// <summary>KEK = GOST 34.311(Z || counter 1 || SharedInfo), SharedInfo naming the wrap algorithm, the UKM and the key length.</summary>
        public static byte[] Kdf(byte[] z, AlgorithmIdentifier wrapAlg, byte[] ukm)
        {
            Asn1EncodableVector v = new Asn1EncodableVector(wrapAlg);
            if (ukm != null) v.Add(new DerTaggedObject(true, 0, new DerOctetString(ukm)));
            v.Add(new DerTaggedObject(true, 2, new DerOctetString(new byte[] { 0, 0, 1, 0 })));
            byte[] info = new DerSequence(v).GetEncoded();
            IDigest d = NewDigest(OID_GOST34311);
            d.BlockUpdate(z, 0, z.Length);
            d.BlockUpdate(new byte[] { 0, 0, 0, 1 }, 0, 4);
            d.BlockUpdate(info, 0, info.Length);
            byte[] k = new byte[32];
            d.DoFinal(k, 0);
            return k;
        }

        /// <summary>GOST 28147 key wrap: IV(8) || ECB(CEK) || MAC(CEK) with the IV as MAC start.</summary>
        public static byte[] Wrap(byte[] kek, byte[] cek, byte[] dke)
        {
            byte[] iv = new byte[8];
            Random.NextBytes(iv);
            byte[] enc = (byte[])cek.Clone();
            ArCryptolib.GostCore core = new ArCryptolib.GostCore(SBox(dke), kek);
            for (int i = 0; i < enc.Length; i += 8) core.Encrypt(enc, i);
            byte[] mac = core.Mac(iv, cek);
            byte[] res = new byte[8 + enc.Length + 4];
            Array.Copy(iv, res, 8);
            Array.Copy(enc, 0, res, 8, enc.Length);
            Array.Copy(mac, 0, res, 8 + enc.Length, 4);
            return res;
        }

        public static byte[] Unwrap(byte[] kek, byte[] wrapped, byte[] dke)
        {
            if (wrapped == null || wrapped.Length != 8 + 32 + 4) throw new DsDataCorruptedException();
            byte[] iv = new byte[8];
            Array.Copy(wrapped, iv, 8);
            byte[] cek = new byte[32];
            Array.Copy(wrapped, 8, cek, 0, 32);
            ArCryptolib.GostCore core = new ArCryptolib.GostCore(SBox(dke), kek);
            for (int i = 0; i < cek.Length; i += 8) core.Decrypt(cek, i);
            byte[] mac = core.Mac(iv, cek);
            for (int i = 0; i < 4; i++)
                if (mac[i] != wrapped[40 + i]) throw new DsDataCorruptedException();
            return cek;
        }

        /// <summary>UTF-32 big-endian (UniversalString) to the little-endian order .NET decodes.</summary>
        public static byte[] Reverse32(byte[] b)
        {
            byte[] r = (byte[])b.Clone();
            for (int i = 0; i + 3 < r.Length; i += 4) Array.Reverse(r, i, 4);
            return r;
        }
    }
}
