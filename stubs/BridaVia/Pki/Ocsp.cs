// Stand-in for the outside BridaVia library: OCSP request and response.
// Not done yet (PKI issue): every member throws NotSupportedException.
using System;
using BridaVia.Algorithms;

namespace BridaVia
{
    public class OcspRequest
    {
        public OcspRequest(string hashOid, CryptoAlgorithmFactory algs, Certificate cert, object requestor) { throw new NotSupportedException("OcspRequest"); }
        public byte[] getEncoded() { throw new NotSupportedException(); }
    }

    public class OcspResponse
    {
        public OcspResponse(byte[] encoded) { throw new NotSupportedException("OcspResponse"); }
        public int getResponseStatus() { throw new NotSupportedException(); }
        public Certificate verifySignature(CryptoAlgorithmFactory algs, object finder, object cache) { throw new NotSupportedException(); }
        public int getVerificationStatus() { throw new NotSupportedException(); }
        public int getCerificateStatus(Certificate cert, string hashOid, CryptoAlgorithmFactory algs, out int revocationReason, out DateTime nextUpdate)
        {
            throw new NotSupportedException();
        }
    }
}
