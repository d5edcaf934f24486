// Stand-in for the outside BridaVia library: a certificate cache over a trusted and a certificate folder.
// Not done yet (PKI issue): every member throws NotSupportedException.
using System;

namespace BridaVia.Certificates
{
    public class CertificateDirHttpCache
    {
        public CertificateDirHttpCache(string trustedPath, string certPath, string proxy, int proxyPort, string proxyUserName, string proxyUserPassword)
        {
            throw new NotSupportedException("CertificateDirHttpCache");
        }
    }
}
