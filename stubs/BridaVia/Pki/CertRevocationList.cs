// Stand-in for the outside BridaVia library: a certificate revocation list.
// Not done yet (PKI issue): every member throws NotSupportedException.
using System;

namespace BridaVia
{
    public class CertRevocationList
    {
        public bool isSignedBy(Certificate ca) { throw new NotSupportedException("CertRevocationList"); }
        public string getSignatureAlgOid() { throw new NotSupportedException(); }
        public byte[] getSignatureAlgParams() { throw new NotSupportedException(); }
    }
}
