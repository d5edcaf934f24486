// Stand-in for the outside BridaVia library: BridaVia.CmsEnveloped (CMS EnvelopedData) and the DSTU 4145 key
// agreement wrap BridaVia.Algorithms.KeyWrapDstu4145, on the BouncyCastle Asn1.Cms classes.
using System;
using System.Collections.Generic;
using System.IO;
using BridaVia.Algorithms;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;

namespace BridaVia
{
    /// <summary>
    /// CMS EnvelopedData. The content key is made once (on the first getEncoded or newContentEncryptor) and kept, so
    /// newContentEncryptor after getEncoded gives the key of the written envelope. Content is GOST 28147 (CFB unless
    /// setContentEncryptionAlg says otherwise); a DSTU 4145 recipient gets the key by key agreement (KeyWrapDstu4145).
    /// </summary>
    public class CmsEnveloped
    {
        private const string OID_DATA = "1.2.840.113549.1.7.1";
        private const string OID_ENVELOPED = "1.2.840.113549.1.7.3";

        private readonly bool contentAttached;
        private readonly List<KeyValuePair<Certificate, int>> recipients = new List<KeyValuePair<Certificate, int>>();
        private readonly MemoryStream content = new MemoryStream();
        private string encOid = Dstu.OID_GOST28147_CFB;
        private byte[] encParams;
        private byte[] cek;
        private EnvelopedData parsed;

        public CmsEnveloped(bool contentAttached)
        {
            this.contentAttached = contentAttached;
        }

        public CmsEnveloped(byte[] encoded)
        {
            try
            {
                ContentInfo ci = ContentInfo.GetInstance(Asn1Object.FromByteArray(encoded));
                if (ci.ContentType.Id != OID_ENVELOPED) throw new DsDataCorruptedException();
                parsed = EnvelopedData.GetInstance(ci.Content);
            }
            catch (DsException) { throw; }
            catch (Exception) { throw new DsDataCorruptedException(); }
        }

        /// <summary>
        /// Adds a recipient. keyExchangeSchema is 0 (ktri) or 1 (kari) as ChoiceSchemaByTargetCert gives, or the kwmP112 flags
        /// 256 | 512. A DSTU 4145 recipient is always served by key agreement; the scheme is recorded in its RecipientInfo as the
        /// key agreement OID: 1.2.804.2.1.1.1.1.3.4 (standard DH) with flag 512, 1.2.804.2.1.1.1.1.3.5 (cofactor DH) otherwise.
        /// </summary>
        public void addRecipient(byte[] certificate, int keyExchangeSchema)
        {
            recipients.Add(new KeyValuePair<Certificate, int>(new Certificate(certificate), keyExchangeSchema));
        }

        public void setContentEncryptionAlg(string oid, byte[] algParams)
        {
            encOid = oid;
            encParams = algParams;
        }

        public void update(byte[] data)
        {
            content.Write(data, 0, data.Length);
        }

        private ContentEncryptionAlg NewEncryptor()
        {
            if (cek == null)
            {
                cek = new byte[32];
                Dstu.Random.NextBytes(cek);
            }
            if (encParams == null)
            {
                byte[] iv = new byte[8];
                Dstu.Random.NextBytes(iv);
                encParams = new DerSequence(new DerOctetString(iv), new DerOctetString(Dstu.DefaultDke)).GetEncoded();
            }
            return ContentEncryptionAlg.Gost(encOid, Asn1Object.FromByteArray(encParams), cek);
        }

        public byte[] getEncoded(CryptoAlgorithmFactory algs)
        {
            if (parsed != null) return new ContentInfo(new DerObjectIdentifier(OID_ENVELOPED), parsed).GetEncoded(Asn1Encodable.Der);
            if (recipients.Count == 0) throw new DsInvalidOperationException("no recipients");
            ContentEncryptionAlg enc = NewEncryptor();
            Asn1EncodableVector ris = new Asn1EncodableVector();
            foreach (KeyValuePair<Certificate, int> r in recipients)
            {
                KeyWrapAlg wrap = algs is CryptolibAlgFactory ? ((CryptolibAlgFactory)algs).getWrapAlg(r.Value, r.Key)
                    : Dstu.IsDstuOid(r.Key.getPublicKeyAlgOid()) ? new KeyWrapDstu4145(r.Value, true, r.Key, algs) : null;
                if (wrap == null) throw new DsAlgorithmException();
                ris.Add(wrap.Wrap(cek));
            }
            Asn1OctetString encrypted = null;
            if (contentAttached)
            {
                byte[] data = content.ToArray();
                int n;
                enc.encrypt(data, 0, data.Length, out n);
                encrypted = new DerOctetString(data);
            }
            EncryptedContentInfo eci = new EncryptedContentInfo(new DerObjectIdentifier(OID_DATA),
                Dstu.AlgId(encOid, Asn1Object.FromByteArray(encParams)), encrypted);
            EnvelopedData ed = new EnvelopedData(null, new DerSet(ris), eci, (Asn1Set)null);
            return new ContentInfo(new DerObjectIdentifier(OID_ENVELOPED), ed).GetEncoded(Asn1Encodable.Der);
        }

        public int getRecipientCount()
        {
            return parsed != null ? parsed.RecipientInfos.Count : recipients.Count;
        }

        private static RecipientEncryptedKey Rek(RecipientInfo ri, out KeyAgreeRecipientInfo kari)
        {
            kari = ri.Info as KeyAgreeRecipientInfo;
            if (kari == null && ri.Info is Asn1TaggedObject) kari = KeyAgreeRecipientInfo.GetInstance((Asn1TaggedObject)ri.Info, false);
            return kari == null ? null : RecipientEncryptedKey.GetInstance(kari.RecipientEncryptedKeys[0]);
        }

        /// <summary>Index of the recipient with this certificate (by issuer and serial or key identifier), -1 if absent.</summary>
        public int getRecipientIndex(byte[] certificate)
        {
            Certificate cert = new Certificate(certificate);
            if (parsed == null)
                return recipients.FindIndex(r => r.Key.isEqualTo(cert));
            for (int i = 0; i < parsed.RecipientInfos.Count; i++)
            {
                KeyAgreeRecipientInfo kari;
                RecipientEncryptedKey rek = Rek(RecipientInfo.GetInstance(parsed.RecipientInfos[i]), out kari);
                if (rek == null) continue;
                KeyAgreeRecipientIdentifier id = rek.Identifier;
                if (id.IssuerAndSerialNumber != null && cert.isMyIdentifier(id.IssuerAndSerialNumber.GetEncoded())) return i;
                if (id.RKeyID != null && cert.isMyIdentifier(id.RKeyID.SubjectKeyIdentifier.GetEncoded())) return i;
            }
            return -1;
        }

        private byte[] RecoverKey(int recipientIndex, BridaVia.PrivateKeys.PrivateKey key)
        {
            if (parsed == null) throw new DsInvalidOperationException("not a received envelope");
            if (recipientIndex < 0 || recipientIndex >= parsed.RecipientInfos.Count) throw new DsInvalidParamException();
            KeyAgreeRecipientInfo kari;
            RecipientEncryptedKey rek = Rek(RecipientInfo.GetInstance(parsed.RecipientInfos[recipientIndex]), out kari);
            if (rek == null || kari.Originator.OriginatorKey == null) throw new DsAlgorithmException();
            OriginatorPublicKey opk = kari.Originator.OriginatorKey;
            SubjectPublicKeyInfo origin = new SubjectPublicKeyInfo(opk.Algorithm, opk.PublicKey);
            AlgorithmIdentifier kea = kari.KeyEncryptionAlgorithm;
            return key.decryptSessionKey(kea.Algorithm.Id, kea.Parameters.ToAsn1Object().GetEncoded(), rek.EncryptedKey.GetOctets(),
                opk.Algorithm.Algorithm.Id, origin.GetEncoded(), kari.UserKeyingMaterial == null ? null : kari.UserKeyingMaterial.GetOctets());
        }

        private ContentEncryptionAlg Decryptor(int recipientIndex, BridaVia.PrivateKeys.PrivateKey key)
        {
            byte[] k = RecoverKey(recipientIndex, key);
            AlgorithmIdentifier ca = parsed.EncryptedContentInfo.ContentEncryptionAlgorithm;
            return ContentEncryptionAlg.Gost(ca.Algorithm.Id, ca.Parameters == null ? null : ca.Parameters.ToAsn1Object(), k);
        }

        public byte[] decrypt(int recipientIndex, BridaVia.PrivateKeys.PrivateKey key, CryptoAlgorithmFactory algs)
        {
            ContentEncryptionAlg dec = Decryptor(recipientIndex, key);
            Asn1OctetString enc = parsed.EncryptedContentInfo.EncryptedContent;
            if (enc == null) throw new DsInvalidOperationException("content not attached");
            byte[] data = enc.GetOctets();
            int n;
            dec.decrypt(data, 0, data.Length, out n);
            return data;
        }

        /// <summary>The content cipher with the envelope's key (the same key getEncoded wrote).</summary>
        public ContentEncryptionAlg newContentEncryptor()
        {
            if (parsed != null) throw new DsInvalidOperationException("received envelope");
            return NewEncryptor();
        }

        public ContentEncryptionAlg newContentDecryptor(int recipientIndex, BridaVia.PrivateKeys.PrivateKey key, CryptoAlgorithmFactory algs)
        {
            return Decryptor(recipientIndex, key);
        }
    }
}

namespace BridaVia.Algorithms
{
    /// <summary>
    /// Key agreement for a DSTU 4145 recipient: an ephemeral key on the recipient's curve, ECDH (with the cofactor
    /// unless the scheme has the kwmP112_NOCF flag 512 or withCF is false), KEK by GOST 34.311 KDF, GOST 28147 key wrap.
    /// The scheme number is recorded in the RecipientInfo by the key agreement OID it selects.
    /// </summary>
    public class KeyWrapDstu4145 : KeyWrapAlg
    {
        private const int kwmP112_NOCF = 512;
        private readonly int encSchema;
        private readonly bool withCF;
        private readonly Certificate cert;
        private readonly CryptoAlgorithmFactory algs;

        public KeyWrapDstu4145(int encSchema, bool withCF, Certificate cert, CryptoAlgorithmFactory algs)
        {
            this.encSchema = encSchema;
            this.withCF = withCF;
            this.cert = cert;
            this.algs = algs;
        }

        internal override RecipientInfo Wrap(byte[] cek)
        {
            SubjectPublicKeyInfo spki = cert.Spki;
            ECPublicKeyParameters pub = Dstu.PublicKey(spki);
            ECDomainParameters dom = pub.Parameters;
            Org.BouncyCastle.Math.BigInteger d;
            do d = new Org.BouncyCastle.Math.BigInteger(dom.N.BitLength, Dstu.Random);
            while (d.SignValue == 0 || d.CompareTo(dom.N) >= 0);
            ECPrivateKeyParameters eph = new ECPrivateKeyParameters(d, dom);
            bool cofactor = withCF && (encSchema & kwmP112_NOCF) == 0;
            byte[] ukm = new byte[64];
            algs.generateRandom(ukm);
            byte[] dke;
            Dstu.Domain(spki.Algorithm, out dke);
            AlgorithmIdentifier wrapAlg = Dstu.AlgId(Dstu.OID_GOST28147_WRAP, new DerOctetString(dke ?? Dstu.DefaultDke));
            byte[] kek = Dstu.Kdf(Dstu.Agree(eph, pub, cofactor), wrapAlg, ukm);
            SubjectPublicKeyInfo ephInfo = Dstu.Spki(dom.G.Multiply(d).Negate(), spki.Algorithm);
            KeyAgreeRecipientIdentifier rid = new KeyAgreeRecipientIdentifier(cert.IssuerSerial);
            RecipientEncryptedKey rek = new RecipientEncryptedKey(rid, new DerOctetString(Dstu.Wrap(kek, cek, dke)));
            KeyAgreeRecipientInfo kari = new KeyAgreeRecipientInfo(
                new OriginatorIdentifierOrKey(new OriginatorPublicKey(ephInfo.Algorithm, ephInfo.PublicKey)),
                new DerOctetString(ukm),
                Dstu.AlgId(cofactor ? Dstu.OID_DH_COFACTOR_KDF : Dstu.OID_DH_STD_KDF, wrapAlg),
                new DerSequence(rek));
            return new RecipientInfo(kari);
        }
    }
}
