// Stand-in for the outside BridaVia library: RFC 3161 time-stamp request and response.
// Not done yet (PKI issue): every member throws NotSupportedException.
using System;
using BridaVia.Algorithms;

namespace BridaVia
{
    public class TimeStampRequest
    {
        public TimeStampRequest(string hashOid, object reserved, CryptoAlgorithmFactory algs) { throw new NotSupportedException("TimeStampRequest"); }
        public void update(byte[] data) { throw new NotSupportedException(); }
        public void reqCertificate(bool value) { throw new NotSupportedException(); }
        public byte[] getEncoded() { throw new NotSupportedException(); }
    }

    public class TimeStampResponse
    {
        public TimeStampResponse(byte[] encoded) { throw new NotSupportedException("TimeStampResponse"); }
        public int getStatus() { throw new NotSupportedException(); }
        public object getFailureInfo() { throw new NotSupportedException(); }
        public void compareWithDocBegin(string hashOid, CryptoAlgorithmFactory algs) { throw new NotSupportedException(); }
        public void compareWithDocUpdate(byte[] data) { throw new NotSupportedException(); }
        public bool compareWithDocFinal() { throw new NotSupportedException(); }
        public byte[] getCms() { throw new NotSupportedException(); }
        public DateTime getGenerationTime() { throw new NotSupportedException(); }
    }
}
