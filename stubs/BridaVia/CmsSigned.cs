// Stand-in for the outside BridaVia library: CMS SignedData (BridaVia.CmsAdvanced to sign, BridaVia.CmsSigned to
// verify, BridaVia.SignerInfo), on the BouncyCastle Asn1.Cms classes with DSTU 4145 / GOST 34.311.
using System;
using System.Collections.Generic;
using System.IO;
using BridaVia.Algorithms;
using BridaVia.Transport;
using Cl3Protos;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Asn1SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;

namespace BridaVia
{
    /// <summary>One signer of a signed message and, after verification, its status (Cl3Protos.SignerValidateStatusErrorCodes).</summary>
    public class SignerInfo
    {
        public int verificationStatus = (int)SignerValidateStatusErrorCodes.VFS_INPROGRESS;
        private readonly Certificate certificate;

        internal SignerInfo(Certificate certificate) { this.certificate = certificate; }

        public Certificate getCertificate() { return certificate; }
    }

    internal static class Cms
    {
        public const string OID_DATA = "1.2.840.113549.1.7.1";
        public const string OID_SIGNED = "1.2.840.113549.1.7.2";
        public const string OID_CONTENT_TYPE = "1.2.840.113549.1.9.3";
        public const string OID_MESSAGE_DIGEST = "1.2.840.113549.1.9.4";
        public const string OID_SIGNING_TIME = "1.2.840.113549.1.9.5";
        public const string OID_TIME_STAMP_TOKEN = "1.2.840.113549.1.9.16.2.14";

        public static SignedData Parse(byte[] encoded)
        {
            try
            {
                ContentInfo ci = ContentInfo.GetInstance(Asn1Object.FromByteArray(encoded));
                if (ci.ContentType.Id != OID_SIGNED) throw new DsDataCorruptedException();
                return SignedData.GetInstance(ci.Content);
            }
            catch (DsException) { throw; }
            catch (Exception) { throw new DsDataCorruptedException(); }
        }

        public static byte[] Content(SignedData sd)
        {
            Asn1Encodable c = sd.EncapContentInfo.Content;
            return c == null ? null : Asn1OctetString.GetInstance(c).GetOctets();
        }

        public static List<Certificate> Certificates(SignedData sd)
        {
            List<Certificate> res = new List<Certificate>();
            if (sd.Certificates != null)
                foreach (Asn1Encodable e in sd.Certificates)
                    if (e.ToAsn1Object() is Asn1Sequence) res.Add(new Certificate(e.ToAsn1Object().GetEncoded()));
            return res;
        }

        public static Certificate FindSigner(Asn1SignerInfo si, List<Certificate> certs)
        {
            Asn1Object id = si.SignerID.ID.ToAsn1Object();
            byte[] der = id is Asn1TaggedObject ? Asn1OctetString.GetInstance((Asn1TaggedObject)id, false).GetEncoded() : id.GetEncoded();
            return certs.Find(c => c.isMyIdentifier(der));
        }

        public static Attribute Attr(Asn1Set attrs, string oid)
        {
            if (attrs == null) return null;
            foreach (Asn1Encodable e in attrs)
            {
                Attribute a = Attribute.GetInstance(e);
                if (a.AttrType.Id == oid) return a;
            }
            return null;
        }

        public static byte[] Digest(string oid, byte[] data)
        {
            Org.BouncyCastle.Crypto.IDigest d = Dstu.NewDigest(oid);
            d.BlockUpdate(data, 0, data.Length);
            byte[] h = new byte[d.GetDigestSize()];
            d.DoFinal(h, 0);
            return h;
        }

        /// <summary>Verifies one signer over the content; returns its status.</summary>
        public static SignerValidateStatusErrorCodes Verify(Asn1SignerInfo si, Certificate cert, byte[] content)
        {
            if (cert == null) return SignerValidateStatusErrorCodes.VFS_CERT_NOT_FOUND;
            if (content == null) return SignerValidateStatusErrorCodes.VFS_BAD_FORMAT;
            string digestOid = si.DigestAlgorithm.Algorithm.Id;
            if (!Dstu.IsDstuOid(si.SignatureAlgorithm.Algorithm.Id) || !Dstu.IsDstuOid(cert.getPublicKeyAlgOid()))
                return SignerValidateStatusErrorCodes.VFS_ALG_NOT_FOUND;
            if ((cert.getKu() & 0xC0) == 0) return SignerValidateStatusErrorCodes.VFS_CERT_USAGE;
            byte[] hash;
            try { hash = Digest(digestOid, content); }
            catch (DsAlgorithmException) { return SignerValidateStatusErrorCodes.VFS_ALG_NOT_FOUND; }
            byte[] signed = content;
            if (si.SignedAttrs != null)
            {
                Attribute md = Attr(si.SignedAttrs, OID_MESSAGE_DIGEST);
                if (md == null) return SignerValidateStatusErrorCodes.VFS_BAD_FORMAT;
                if (!Org.BouncyCastle.Utilities.Arrays.AreEqual(Asn1OctetString.GetInstance(md.AttrValues[0]).GetOctets(), hash))
                    return SignerValidateStatusErrorCodes.VFS_INVALID;
                signed = si.SignedAttrs.GetEncoded(Asn1Encodable.Der);
            }
            return Dstu.VerifyEncoded(cert.Spki, signed, si.Signature.GetOctets())
                ? SignerValidateStatusErrorCodes.VFS_OK : SignerValidateStatusErrorCodes.VFS_INVALID;
        }
    }

    /// <summary>Builds (or adds signers to) a CMS SignedData carrying the signers' certificates: signers sign with their own keys at ensureSigned/getEncoded;
    /// signing time and a signature time stamp (RFC 3161 token as unsigned attribute) when asked.</summary>
    public class CmsAdvanced
    {
        private class PendingSigner
        {
            public Certificate cert;
            public BridaVia.PrivateKeys.PrivateKey key;
            public Asn1SignerInfo signed;
        }

        private readonly bool contentAttached;
        private readonly CryptoAlgorithmFactory algs;
        private readonly MemoryStream content = new MemoryStream();
        private readonly List<PendingSigner> signers = new List<PendingSigner>();
        private readonly List<Asn1SignerInfo> existing = new List<Asn1SignerInfo>();
        private readonly List<byte[]> certificates = new List<byte[]>();
        private readonly byte[] existingContent;
        private UriTransport tspTransport;
        private string tspUrl;
        private bool signingTime;

        /// <summary>Type of the signed content (data unless a caller of this assembly, such as a time-stamp token, sets another).</summary>
        internal string ContentType = Cms.OID_DATA;

        public CmsAdvanced(bool contentAttached, CryptoAlgorithmFactory algs)
        {
            this.contentAttached = contentAttached;
            this.algs = algs;
        }

        /// <summary>An existing signed message to add signers to.</summary>
        public CmsAdvanced(byte[] encoded, CryptoAlgorithmFactory algs)
        {
            this.algs = algs;
            SignedData sd = Cms.Parse(encoded);
            existingContent = Cms.Content(sd);
            ContentType = sd.EncapContentInfo.ContentType.Id;
            contentAttached = existingContent != null;
            foreach (Asn1Encodable e in sd.SignerInfos) existing.Add(Asn1SignerInfo.GetInstance(e));
            if (sd.Certificates != null)
                foreach (Asn1Encodable e in sd.Certificates) certificates.Add(e.ToAsn1Object().GetEncoded());
        }

        public void setSignatureTimeStampServer(UriTransport transport, string url)
        {
            tspTransport = transport;
            tspUrl = url;
        }

        public void mustAttachSigningTime(bool value) { signingTime = value; }

        public SignerInfo addSigner(byte[] certificate, BridaVia.PrivateKeys.PrivateKey key)
        {
            if (key == null) throw new DsInvalidParamException();
            Certificate cert = new Certificate(certificate);
            signers.Add(new PendingSigner { cert = cert, key = key });
            // the signer's certificate travels with the message, so that a receiver can verify it
            addCertificate(certificate);
            return new SignerInfo(cert);
        }

        public void addCertificate(byte[] certificate)
        {
            Certificate cert = new Certificate(certificate);
            foreach (byte[] c in certificates)
                if (Org.BouncyCastle.Utilities.Arrays.AreEqual(c, cert.getEncoded())) return;
            certificates.Add(cert.getEncoded());
        }

        public void update(byte[] data) { content.Write(data, 0, data.Length); }

        public bool isContentAttached() { return contentAttached; }

        private byte[] Data { get { return existingContent ?? content.ToArray(); } }

        /// <summary>Signs with every signer added so far that has not signed yet.</summary>
        public void ensureSigned()
        {
            byte[] data = Data;
            foreach (PendingSigner s in signers)
            {
                if (s.signed != null) continue;
                s.key.digestUpdate(data);
                byte[] hash = s.key.digestGet();
                Asn1EncodableVector attrs = new Asn1EncodableVector(
                    new Attribute(new DerObjectIdentifier(Cms.OID_CONTENT_TYPE), new DerSet(new DerObjectIdentifier(ContentType))),
                    new Attribute(new DerObjectIdentifier(Cms.OID_MESSAGE_DIGEST), new DerSet(new DerOctetString(hash))));
                if (signingTime)
                    attrs.Add(new Attribute(new DerObjectIdentifier(Cms.OID_SIGNING_TIME), new DerSet(new Org.BouncyCastle.Asn1.Cms.Time(DateTime.UtcNow))));
                DerSet signedAttrs = new DerSet(attrs);
                s.key.signatureUpdate(signedAttrs.GetEncoded(Asn1Encodable.Der));
                byte[] sig = s.key.signatureGetAsRequest();
                s.signed = new Asn1SignerInfo(new SignerIdentifier(s.cert.IssuerSerial),
                    Dstu.AlgId(s.key.getDigestOid(), null), signedAttrs,
                    Dstu.AlgId(s.key.getHashWithSignOid(), null), new DerOctetString(sig), (Asn1Set)null);
            }
        }

        /// <summary>Signs, then asks the time-stamp server for a token over each new signature value.</summary>
        public void ensureTimeStamped()
        {
            ensureSigned();
            if (tspTransport == null || string.IsNullOrEmpty(tspUrl)) return;
            foreach (PendingSigner s in signers)
            {
                if (s.signed.UnsignedAttrs != null) continue;
                TimeStampRequest req = new TimeStampRequest(Dstu.OID_GOST34311, null, algs);
                req.update(s.signed.Signature.GetOctets());
                req.reqCertificate(true);
                byte[] answer = tspTransport.post(tspUrl, req.getEncoded(), "application/timestamp-query", "application/timestamp-reply");
                if (answer == null || answer.Length == 0) throw new DsException(PkcsErr.TransportStatus, "No answer from the time-stamp server");
                TimeStampResponse resp = new TimeStampResponse(answer);
                if (resp.getStatus() != 0) throw new DsException(PkcsErr.TspStatus, "Time-stamp server refused: status " + resp.getStatus());
                Attribute ts = new Attribute(new DerObjectIdentifier(Cms.OID_TIME_STAMP_TOKEN), new DerSet(Asn1Object.FromByteArray(resp.getCms())));
                Asn1SignerInfo o = s.signed;
                s.signed = new Asn1SignerInfo(o.SignerID, o.DigestAlgorithm, o.SignedAttrs, o.SignatureAlgorithm, o.Signature, new DerSet(ts));
            }
        }

        public byte[] getEncoded()
        {
            ensureSigned();
            Asn1EncodableVector digestAlgs = new Asn1EncodableVector();
            Asn1EncodableVector infos = new Asn1EncodableVector();
            List<Asn1SignerInfo> all = new List<Asn1SignerInfo>(existing);
            foreach (PendingSigner s in signers) all.Add(s.signed);
            foreach (Asn1SignerInfo si in all)
            {
                infos.Add(si);
                bool known = false;
                foreach (Asn1Encodable a in digestAlgs) known |= a.Equals(si.DigestAlgorithm);
                if (!known) digestAlgs.Add(si.DigestAlgorithm);
            }
            Asn1EncodableVector certs = new Asn1EncodableVector();
            foreach (byte[] c in certificates) certs.Add(Asn1Object.FromByteArray(c));
            ContentInfo encap = new ContentInfo(new DerObjectIdentifier(ContentType), contentAttached ? new DerOctetString(Data) : null);
            SignedData sd = new SignedData(new DerSet(digestAlgs), encap, certs.Count > 0 ? new DerSet(certs) : null, null, new DerSet(infos));
            return new ContentInfo(new DerObjectIdentifier(Cms.OID_SIGNED), sd).GetEncoded(Asn1Encodable.Der);
        }
    }

    /// <summary>Reads and verifies a CMS SignedData; signer certificates come from the message's certificate set.</summary>
    public class CmsSigned
    {
        private readonly SignedData sd;
        private readonly List<Certificate> certs;
        private readonly List<Asn1SignerInfo> infos = new List<Asn1SignerInfo>();
        private readonly SignerInfo[] results;
        private readonly MemoryStream detached = new MemoryStream();

        public CmsSigned(byte[] encoded)
        {
            sd = Cms.Parse(encoded);
            certs = Cms.Certificates(sd);
            foreach (Asn1Encodable e in sd.SignerInfos) infos.Add(Asn1SignerInfo.GetInstance(e));
            results = new SignerInfo[infos.Count];
            for (int i = 0; i < infos.Count; i++) results[i] = new SignerInfo(Cms.FindSigner(infos[i], certs));
        }

        public void verifyBegin(CryptoAlgorithmFactory algs, object certificateFinder)
        {
            detached.SetLength(0);
            foreach (SignerInfo r in results) r.verificationStatus = (int)SignerValidateStatusErrorCodes.VFS_INPROGRESS;
        }

        public bool isContentAttached() { return sd.EncapContentInfo.Content != null; }

        public void verifyUpdate(byte[] data) { detached.Write(data, 0, data.Length); }

        public byte[] getContent() { return Cms.Content(sd); }

        public int getSignerCount() { return infos.Count; }

        public bool verifyAll()
        {
            bool ok = infos.Count > 0;
            for (int i = 0; i < infos.Count; i++)
                ok &= verifySigner(i).verificationStatus == (int)SignerValidateStatusErrorCodes.VFS_OK;
            return ok;
        }

        public SignerInfo verifySigner(int index)
        {
            if (index < 0 || index >= infos.Count) throw new DsInvalidParamException();
            byte[] data = isContentAttached() ? getContent() : (detached.Length > 0 ? detached.ToArray() : null);
            results[index].verificationStatus = (int)Cms.Verify(infos[index], results[index].getCertificate(), data);
            return results[index];
        }

        public SignerInfo getSigner(int index)
        {
            if (index < 0 || index >= infos.Count) throw new DsInvalidParamException();
            return results[index];
        }
    }
}
