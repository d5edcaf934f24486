// Stand-in for the outside BridaVia library: RFC 3161 time-stamp request and response (BouncyCastle Asn1.Tsp),
// the message imprint hashed by the algorithm factory (GOST 34.311 as the code names it).
using System;
using BridaVia.Algorithms;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Tsp;

namespace BridaVia
{
    public class TimeStampRequest
    {
        private readonly string hashOid;
        private readonly MessageDigestAlg digest;
        private bool certReq;

        public TimeStampRequest(string hashOid, object reserved, CryptoAlgorithmFactory algs)
        {
            this.hashOid = hashOid;
            digest = algs.getDigestAlg(hashOid, null, null);
        }

        public void update(byte[] data) { digest.update(data); }

        /// <summary>Asks the server to put its certificate into the token.</summary>
        public void reqCertificate(bool value) { certReq = value; }

        public byte[] getEncoded()
        {
            MessageImprint imprint = new MessageImprint(Dstu.AlgId(hashOid, null), digest.getDigest());
            return new TimeStampReq(imprint, null, null, DerBoolean.GetInstance(certReq), null).GetEncoded(Asn1Encodable.Der);
        }
    }

    public class TimeStampResponse
    {
        private readonly TimeStampResp resp;
        private TstInfo tst;
        private MessageDigestAlg digest;
        private string digestOid;

        public TimeStampResponse(byte[] encoded)
        {
            try { resp = TimeStampResp.GetInstance(Asn1Object.FromByteArray(encoded)); }
            catch (Exception) { throw new DsDataCorruptedException(); }
        }

        /// <summary>PKIStatus: 0 granted, 1 granted with modifications, 2 rejection, ...</summary>
        public int getStatus() { return resp.Status.Status.IntValue; }

        /// <summary>The PKIFailureInfo bits, or null.</summary>
        public object getFailureInfo() { return resp.Status.FailInfo == null ? (object)null : resp.Status.FailInfo.IntValue; }

        /// <summary>The time-stamp token: a CMS SignedData over TSTInfo.</summary>
        public byte[] getCms()
        {
            if (resp.TimeStampToken == null) throw new DsException(PkcsErr.TspStatus, "No time-stamp token");
            return resp.TimeStampToken.GetEncoded(Asn1Encodable.Der);
        }

        private TstInfo Tst
        {
            get
            {
                if (tst == null)
                {
                    byte[] content = Cms.Content(Cms.Parse(getCms()));
                    if (content == null) throw new DsDataCorruptedException();
                    tst = TstInfo.GetInstance(Asn1Object.FromByteArray(content));
                }
                return tst;
            }
        }

        public DateTime getGenerationTime() { return Tst.GenTime.ToDateTime(); }

        /// <summary>Starts hashing the document the token should stamp.</summary>
        public void compareWithDocBegin(string hashOid, CryptoAlgorithmFactory algs)
        {
            digestOid = hashOid;
            digest = algs.getDigestAlg(hashOid, null, null);
        }

        public void compareWithDocUpdate(byte[] data) { digest.update(data); }

        /// <summary>True when the token's message imprint is the document's hash by the same algorithm.</summary>
        public bool compareWithDocFinal()
        {
            MessageImprint mi = Tst.MessageImprint;
            return mi.HashAlgorithm.Algorithm.Id == digestOid
                && Org.BouncyCastle.Utilities.Arrays.AreEqual(mi.GetHashedMessage(), digest.getDigest());
        }
    }
}
