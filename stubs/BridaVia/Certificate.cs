// Stand-in for the outside BridaVia library: BridaVia.Certificate, an X.509 certificate read with the
// BouncyCastle ASN.1 classes (DSTU 4145 keys and signatures through the Dstu helpers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;

namespace BridaVia
{
    public class Certificate
    {
        private readonly byte[] der;
        private readonly X509CertificateStructure cs;

        public Certificate(byte[] der)
        {
            try
            {
                cs = X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(der));
                this.der = cs.GetDerEncoded();
            }
            catch (Exception) { throw new CertificateException(PkcsErr.DataCorrupted); }
        }

        /// <summary>Reads a DER or PEM/Base64 certificate file.</summary>
        public Certificate(string fileName) : this(ReadFile(fileName)) { }

        private static byte[] ReadFile(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            if (data.Length > 0 && data[0] == 0x30) return data;
            string text = Encoding.ASCII.GetString(data);
            StringBuilder b64 = new StringBuilder();
            foreach (string line in text.Split('\n'))
                if (!line.StartsWith("-----")) b64.Append(line.Trim());
            try { return Convert.FromBase64String(b64.ToString()); }
            catch (FormatException) { throw new CertificateException(PkcsErr.DataCorrupted); }
        }

        internal X509CertificateStructure Structure { get { return cs; } }
        internal SubjectPublicKeyInfo Spki { get { return cs.SubjectPublicKeyInfo; } }

        public string getPublicKeyAlgOid() { return cs.SubjectPublicKeyInfo.Algorithm.Algorithm.Id; }

        public byte[] getPublicKeyAlgParams()
        {
            Asn1Encodable p = cs.SubjectPublicKeyInfo.Algorithm.Parameters;
            return p == null ? new byte[0] : p.ToAsn1Object().GetDerEncoded();
        }

        /// <summary>The contents of the public key BIT STRING.</summary>
        public byte[] getPublicKey() { return cs.SubjectPublicKeyInfo.PublicKey.GetOctets(); }

        public byte[] getPublicKeyInfo() { return cs.SubjectPublicKeyInfo.GetDerEncoded(); }

        /// <summary>The key identifier of the subject key identifier extension, or null.</summary>
        public byte[] getSubjectKeyIdentifier()
        {
            if (cs.TbsCertificate.Extensions == null) return null;
            Asn1OctetString v = cs.TbsCertificate.Extensions.GetExtensionValue(X509Extensions.SubjectKeyIdentifier);
            return v == null ? null : Asn1OctetString.GetInstance(v.GetOctets()).GetOctets();
        }

        public byte[] getEncoded() { return (byte[])der.Clone(); }

        public byte[] getIssuerDN() { return cs.Issuer.GetDerEncoded(); }

        internal static string NameValue(X509Name name, string key)
        {
            DerObjectIdentifier oid;
            if (key.Length > 0 && char.IsDigit(key[0])) oid = new DerObjectIdentifier(key);
            else if (!X509Name.DefaultLookup.TryGetValue(key.ToLowerInvariant(), out oid)) return null;
            IList<string> vals = name.GetValueList(oid);
            return vals.Count == 0 ? null : vals[0];
        }

        /// <summary>Value of a subject name attribute by its short name (CN, OU, O, ...) or dotted OID; null when absent.</summary>
        public void getSubjectName(string key, out string value) { value = NameValue(cs.Subject, key); }

        public void getIssuerName(string key, out string value) { value = NameValue(cs.Issuer, key); }

        public DateTime getNotBefore() { return cs.StartDate.ToDateTime(); }

        public DateTime getNotAfter() { return cs.EndDate.ToDateTime(); }

        /// <summary>First byte of the key usage bits (0x80 digital signature ... 0x02 CRL sign); 0xFF without the extension.</summary>
        public byte getKu()
        {
            if (cs.TbsCertificate.Extensions == null) return 0xFF;
            KeyUsage ku = KeyUsage.FromExtensions(cs.TbsCertificate.Extensions);
            if (ku == null) return 0xFF;
            byte[] b = ku.GetBytes();
            return b.Length == 0 ? (byte)0 : b[0];
        }

        public bool isSelfSigned()
        {
            return cs.Issuer.Equivalent(cs.Subject) && VerifiedBy(cs.SubjectPublicKeyInfo);
        }

        public bool isSignerOf(Certificate cert)
        {
            return cert != null && cs.Subject.Equivalent(cert.cs.Issuer) && cert.VerifiedBy(cs.SubjectPublicKeyInfo);
        }

        internal bool VerifiedBy(SubjectPublicKeyInfo issuerKey)
        {
            if (!Dstu.IsDstuOid(cs.SignatureAlgorithm.Algorithm.Id) || !Dstu.IsDstuOid(issuerKey.Algorithm.Algorithm.Id))
                return false;
            return Dstu.VerifyEncoded(issuerKey, cs.TbsCertificate.GetDerEncoded(), cs.Signature.GetOctets());
        }

        public bool isEqualTo(Certificate cert)
        {
            return cert != null && Org.BouncyCastle.Utilities.Arrays.AreEqual(der, cert.der);
        }

        /// <summary>True for the DER of this certificate's IssuerAndSerialNumber, or of an OCTET STRING with its key identifier.</summary>
        public bool isMyIdentifier(byte[] derCertIdentifier)
        {
            try
            {
                Asn1Object o = Asn1Object.FromByteArray(derCertIdentifier);
                if (o is Asn1OctetString)
                    return Org.BouncyCastle.Utilities.Arrays.AreEqual(((Asn1OctetString)o).GetOctets(), getSubjectKeyIdentifier());
                IssuerAndSerialNumber isn = IssuerAndSerialNumber.GetInstance(o);
                return isn.Issuer.Equivalent(cs.Issuer) && isn.SerialNumber.Value.Equals(cs.SerialNumber.Value);
            }
            catch { return false; }
        }

        internal IssuerAndSerialNumber IssuerSerial { get { return new IssuerAndSerialNumber(cs.Issuer, cs.SerialNumber); } }

        /// <summary>The URIs of the index-th CRL distribution point joined by '|'; "" past the last one.</summary>
        public string getCRLDistributionPointUri(int index) { return DistPointUris(X509Extensions.CrlDistributionPoints, index); }

        public string getFreshestCRLDistributionPointUri(int index) { return DistPointUris(X509Extensions.FreshestCrl, index); }

        private string DistPointUris(DerObjectIdentifier ext, int index)
        {
            if (cs.TbsCertificate.Extensions == null) return string.Empty;
            Asn1OctetString v = cs.TbsCertificate.Extensions.GetExtensionValue(ext);
            if (v == null) return string.Empty;
            DistributionPoint[] dps = CrlDistPoint.GetInstance(Asn1Object.FromByteArray(v.GetOctets())).GetDistributionPoints();
            if (index < 0 || index >= dps.Length || dps[index].DistributionPointName == null
                || dps[index].DistributionPointName.Type != DistributionPointName.FullName) return string.Empty;
            List<string> uris = new List<string>();
            foreach (GeneralName gn in GeneralNames.GetInstance(dps[index].DistributionPointName.Name).GetNames())
                if (gn.TagNo == GeneralName.UniformResourceIdentifier) uris.Add(gn.Name.ToString());
            return string.Join("|", uris.ToArray());
        }
    }
}
