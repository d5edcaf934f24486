/*
 * Adds to the HTTP-backed certificate directory cache a search that reads certificate files
 * straight from disk and matches one subject-name field. The trusted and certificate paths passed
 * to the base constructor are also kept here, so the search can enumerate them.
 * findCertificateBySubjectNameLast reuses the list from findCertificateBySubjectName and keeps the
 * certificate whose validity starts latest.
 */
using System.Collections.Generic;
using System.IO;

namespace BridaVia.Certificates
{
    public class CertificateDirHttpCacheBIT : CertificateDirHttpCache
    {
        public string TrustedPath { get; private set; }
        public string CertPath { get; private set; }

        public CertificateDirHttpCacheBIT(string trustedPath, string certPath, string proxy
            , int proxyPort, string proxyUserName, string proxyUserPassword)
            : base(trustedPath, certPath, proxy, proxyPort, proxyUserName, proxyUserPassword)
        {
            TrustedPath = trustedPath;
            CertPath = certPath;
        }

        public Certificate[] findCertificateBySubjectName(string subjectName, string value)
        {
            List<Certificate> lstRes = new List<Certificate>();

            // A null or empty field name or value gives an empty array, never null.
            if (string.IsNullOrEmpty(subjectName) || string.IsNullOrEmpty(value)) return lstRes.ToArray();

            List<string> lstFiles = new List<string>();

            // TrustedCAs
            if (!string.IsNullOrEmpty(TrustedPath) && Directory.Exists(TrustedPath))
            {
                // The pattern "*?.crt" needs at least one character before the extension, and only
                // the top directory is scanned. The result order is therefore trusted directory
                // before certificate directory, and within each .crt, then .cer, then .der.
                lstFiles.AddRange(Directory.GetFiles(TrustedPath, "*?.crt", SearchOption.TopDirectoryOnly));
                lstFiles.AddRange(Directory.GetFiles(TrustedPath, "*?.cer", SearchOption.TopDirectoryOnly));
                lstFiles.AddRange(Directory.GetFiles(TrustedPath, "*?.der", SearchOption.TopDirectoryOnly));
            }
            // CACerts
            if (!string.IsNullOrEmpty(CertPath) && Directory.Exists(CertPath))
            {
                lstFiles.AddRange(Directory.GetFiles(CertPath, "*?.crt", SearchOption.TopDirectoryOnly));
                lstFiles.AddRange(Directory.GetFiles(CertPath, "*?.cer", SearchOption.TopDirectoryOnly));
                lstFiles.AddRange(Directory.GetFiles(CertPath, "*?.der", SearchOption.TopDirectoryOnly));
            }

            // Any file that fails to load or to yield the field is skipped silently by the empty
            // catch, so one bad file does not stop the scan.
            foreach (string strFile in lstFiles)
            {
                try
                {
                    Certificate cert = new Certificate(strFile);

                    string strValue = null;
                    cert.getSubjectName(subjectName, out strValue);
                    // The match is an exact, case-sensitive string comparison of the whole field
                    // value.
                    if (!string.IsNullOrEmpty(strValue) && strValue.Equals(value))
                    {
                        lstRes.Add(cert);
                    }
                }
                catch { }
            }
                
            return lstRes.ToArray();
        }

        public Certificate findCertificateBySubjectNameLast(string subjectName, string value)
        {
            Certificate[] certs = findCertificateBySubjectName(subjectName, value);

            Certificate certRes = null;
            // With no matches this returns null, not an exception.
            if (certs != null && certs.Length > 0)
            {
                certRes = certs[0];
                for (int i = 1; i < certs.Length; i++)
                {
                    // A strict comparison keeps the earlier certificate on ties, so among equal
                    // not-before times the first in file-scan order is returned.
                    if (certs[i].getNotBefore() > certRes.getNotBefore())
                    {
                        certRes = certs[i];
                    }
                }
            }
            
            return certRes;
        }
    }
}
