// Stand-in for the outside BridaVia library: OCSP request and response (RFC 6960, BouncyCastle Asn1.Ocsp),
// the response signature checked with DSTU 4145 by the responder certificate it carries.
using System;
using BridaVia.Algorithms;
using Cl3Protos;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;

namespace BridaVia
{
    internal static class Ocsp
    {
        public const string OID_BASIC = "1.3.6.1.5.5.7.48.1.1";

        /// <summary>CertID of a certificate: hashes of its issuer's name and key (the authority key identifier) and its serial.</summary>
        public static CertID Id(Certificate cert, string hashOid, CryptoAlgorithmFactory algs)
        {
            MessageDigestAlg d = algs.getDigestAlg(hashOid, null, null);
            d.update(cert.getIssuerDN());
            byte[] nameHash = d.getDigest();
            X509Extensions ext = cert.Structure.TbsCertificate.Extensions;
            AuthorityKeyIdentifier aki = ext == null ? null : AuthorityKeyIdentifier.FromExtensions(ext);
            if (aki == null || aki.GetKeyIdentifier() == null) throw new DsException(PkcsErr.DataNotFound, "No authority key identifier");
            return new CertID(Dstu.AlgId(hashOid, null), new DerOctetString(nameHash), new DerOctetString(aki.GetKeyIdentifier()), cert.Structure.SerialNumber);
        }
    }

    public class OcspRequest
    {
        private readonly CertID id;

        public OcspRequest(string hashOid, CryptoAlgorithmFactory algs, Certificate cert, object requestor)
        {
            id = Ocsp.Id(cert, hashOid, algs);
        }

        public byte[] getEncoded()
        {
            TbsRequest tbs = new TbsRequest(null, new DerSequence(new Request(id, null)), (X509Extensions)null);
            return new Org.BouncyCastle.Asn1.Ocsp.OcspRequest(tbs, null).GetEncoded(Asn1Encodable.Der);
        }
    }

    public class OcspResponse
    {
        private readonly Org.BouncyCastle.Asn1.Ocsp.OcspResponse resp;
        private BasicOcspResponse basic;
        private int status = (int)SignerValidateStatusErrorCodes.VFS_INPROGRESS;

        public OcspResponse(byte[] encoded)
        {
            try { resp = Org.BouncyCastle.Asn1.Ocsp.OcspResponse.GetInstance(Asn1Object.FromByteArray(encoded)); }
            catch (Exception) { throw new DsDataCorruptedException(); }
        }

        /// <summary>OCSPResponseStatus: 0 successful, 1 malformedRequest, 2 internalError, 3 tryLater, 5 sigRequired, 6 unauthorized.</summary>
        public int getResponseStatus() { return resp.ResponseStatus.IntValueExact; }

        private BasicOcspResponse Basic
        {
            get
            {
                if (basic != null) return basic;
                ResponseBytes rb = resp.ResponseBytes;
                if (rb == null || rb.ResponseType.Id != Ocsp.OID_BASIC) throw new DsDataCorruptedException();
                try { basic = BasicOcspResponse.GetInstance(Asn1Object.FromByteArray(rb.Response.GetOctets())); }
                catch (Exception) { throw new DsDataCorruptedException(); }
                return basic;
            }
        }

        /// <summary>Checks the signature by the responder certificate carried in the response (found by its name or key id);
        /// returns that certificate (null when not found), the outcome by getVerificationStatus.</summary>
        public Certificate verifySignature(CryptoAlgorithmFactory algs, object finder, object cache)
        {
            Certificate signer = null;
            try
            {
                ResponderID rid = Basic.TbsResponseData.ResponderID;
                if (Basic.Certs != null)
                    foreach (Asn1Encodable e in Basic.Certs)
                    {
                        Certificate c = new Certificate(e.ToAsn1Object().GetEncoded());
                        if (rid.Name != null ? rid.Name.Equivalent(c.Structure.Subject)
                            : Org.BouncyCastle.Utilities.Arrays.AreEqual(rid.GetKeyHash(), c.getSubjectKeyIdentifier()))
                            signer = c;
                    }
            }
            catch (DsException) { status = (int)VERIFICATION_STATUS.VFS_BAD_FORMAT; return null; }
            if (signer == null) status = (int)VERIFICATION_STATUS.VFS_CERT_NOT_FOUND;
            else if (!Dstu.IsDstuOid(Basic.SignatureAlgorithm.Algorithm.Id) || !Dstu.IsDstuOid(signer.getPublicKeyAlgOid()))
                status = (int)VERIFICATION_STATUS.VFS_BAD_FORMAT;
            else if ((signer.getKu() & 0xC0) == 0) status = (int)VERIFICATION_STATUS.VFS_CERT_USAGE;
            else status = Dstu.VerifyEncoded(signer.Spki, Basic.TbsResponseData.GetDerEncoded(), Basic.Signature.GetOctets())
                    ? (int)VERIFICATION_STATUS.VS_OK : (int)VERIFICATION_STATUS.VFS_INVALID;
            return signer;
        }

        public int getVerificationStatus() { return status; }

        /// <summary>The certificate's status in the response: 0 good, 1 revoked (with the CRLReason, 0 when absent), 2 unknown.</summary>
        public int getCerificateStatus(Certificate cert, string hashOid, CryptoAlgorithmFactory algs, out int revocationReason, out DateTime nextUpdate)
        {
            CertID id = Ocsp.Id(cert, hashOid, algs);
            foreach (Asn1Encodable e in Basic.TbsResponseData.Responses)
            {
                SingleResponse sr = SingleResponse.GetInstance(e);
                if (!sr.CertId.Equals(id)) continue;
                nextUpdate = sr.NextUpdate == null ? DateTime.MaxValue : sr.NextUpdate.ToDateTime();
                revocationReason = 0;
                if (sr.CertStatus.TagNo == 1)
                {
                    RevokedInfo ri = RevokedInfo.GetInstance(sr.CertStatus.Status);
                    if (ri.RevocationReason != null) revocationReason = ri.RevocationReason.IntValueExact;
                }
                return sr.CertStatus.TagNo;
            }
            throw new DsException(PkcsErr.DataNotFound, "The certificate is not in the OCSP response");
        }
    }
}
