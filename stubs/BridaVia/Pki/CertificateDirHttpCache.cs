// Stand-in for the outside BridaVia library: the base of a certificate cache over a trusted and a certificate folder
// (the project's CertificateDirHttpCacheBIT keeps the folders and looks certificates up in them).
namespace BridaVia.Certificates
{
    public class CertificateDirHttpCache
    {
        public CertificateDirHttpCache(string trustedPath, string certPath, string proxy, int proxyPort, string proxyUserName, string proxyUserPassword) { }
    }
}
