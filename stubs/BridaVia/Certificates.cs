// Stand-in for the outside BridaVia library: certificate finders of namespace BridaVia.Certificates.
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;

namespace BridaVia.Certificates
{
    /// <summary>Finds a certificate: kind 1 by subject key identifier, otherwise by the DER of its IssuerAndSerialNumber.</summary>
    public interface CertificateFinder
    {
        byte[] findCertificate(int kind, byte[] id);
    }

    internal static class Finder
    {
        public static byte[] Find(IEnumerable<Certificate> certs, int kind, byte[] id)
        {
            if (id == null) return null;
            foreach (Certificate c in certs)
            {
                bool hit = kind == 1 ? Org.BouncyCastle.Utilities.Arrays.AreEqual(c.getSubjectKeyIdentifier(), id) : c.isMyIdentifier(id);
                if (hit) return c.getEncoded();
            }
            return null;
        }
    }

    /// <summary>The certificate files (.cer, .crt, .der) of one folder.</summary>
    public class CertstoreDir : CertificateFinder
    {
        private readonly string directory;

        public CertstoreDir(string directory) { this.directory = directory; }

        private IEnumerable<Certificate> Read()
        {
            if (!Directory.Exists(directory)) yield break;
            foreach (string f in Directory.GetFiles(directory))
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                if (ext != ".cer" && ext != ".crt" && ext != ".der") continue;
                Certificate c = null;
                try { c = new Certificate(f); }
                catch { }
                if (c != null) yield return c;
            }
        }

        byte[] CertificateFinder.findCertificate(int kind, byte[] id) { return Finder.Find(Read(), kind, id); }
    }

    /// <summary>The certificates carried by a CMS SignedData (such as a certificate server's answer).</summary>
    public class CertstoreCms : CertificateFinder
    {
        private readonly List<Certificate> certs;

        public CertstoreCms(byte[] cms) { certs = Cms.Certificates(Cms.Parse(cms)); }

        byte[] CertificateFinder.findCertificate(int kind, byte[] id) { return Finder.Find(certs, kind, id); }
    }

    /// <summary>Cache of certificate validation results (kept empty here).</summary>
    public class CertificateValidatorCache
    {
        public CertificateValidatorCache() { }
    }
}
