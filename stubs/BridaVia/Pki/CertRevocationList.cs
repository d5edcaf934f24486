// Stand-in for the outside BridaVia library: a certificate revocation list (X.509 CertificateList, BouncyCastle Asn1.X509).
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace BridaVia
{
    public class CertRevocationList
    {
        private readonly CertificateList crl;

        public CertRevocationList(byte[] encoded)
        {
            try { crl = CertificateList.GetInstance(Asn1Object.FromByteArray(encoded)); }
            catch (Exception) { throw new DsDataCorruptedException(); }
        }

        /// <summary>True when the list names the CA as its issuer (name, and key identifier when the list carries one).</summary>
        public bool isSignedBy(Certificate ca)
        {
            if (ca == null || !crl.Issuer.Equivalent(ca.Structure.Subject)) return false;
            X509Extensions ext = crl.TbsCertList.Extensions;
            AuthorityKeyIdentifier aki = ext == null ? null : AuthorityKeyIdentifier.FromExtensions(ext);
            return aki == null || aki.GetKeyIdentifier() == null
                || Org.BouncyCastle.Utilities.Arrays.AreEqual(aki.GetKeyIdentifier(), ca.getSubjectKeyIdentifier());
        }

        public string getSignatureAlgOid() { return crl.SignatureAlgorithm.Algorithm.Id; }

        public byte[] getSignatureAlgParams()
        {
            Asn1Encodable p = crl.SignatureAlgorithm.Parameters;
            return p == null ? new byte[0] : p.ToAsn1Object().GetDerEncoded();
        }

        /// <summary>The signed part (TBSCertList) in DER.</summary>
        public byte[] getTbsCertList() { return crl.TbsCertList.GetDerEncoded(); }

        /// <summary>The encoded signature (the contents of the signature BIT STRING).</summary>
        public byte[] getSignature() { return crl.Signature.GetOctets(); }
    }
}
