/*
 * Downloads the CRLs named in a certificate's distribution-point and freshest-CRL extensions over
 * HTTP, saves each one as a numbered file, and checks a CRL's signature against a CA certificate.
 * downloadCRL builds its transport from the static proxy fields, so those must be set before it is
 * called. One counter runs across both extension loops, so file numbers keep rising from the first
 * loop into the second.
 */
using System;

using BridaVia;
using BridaVia.Transport;
using System.IO;

namespace ElveRel.CRL
{
    /// <summary>
    /// Static class contains 
    /// network transport settings
    /// static procedures to download CRL,verify CRL signature
    /// </summary>
    public static class CRL
    {
        /// <summary>
        /// The counter fills {0}, so the first CRL is saved as "list 0.crl" and the next as "list
        /// 1.crl"; the path is relative, and File.WriteAllBytes replaces any file already there.
        /// </summary>
        public const string CRL_FILE_TEMPLATE = "list {0}.crl";

        /// <summary>
        /// These are read only when downloadCRL creates its HttpTransport, so a change takes effect
        /// on the next call.
        /// </summary>
        public static string HTTP_PROXY;
        public static int HTTP_PROXY_PORT;
        public static string HTTP_PROXY_USER;
        public static string HTTP_PROXY_PASSWORD;

        /// <summary>
        /// Returns null rather than throwing when the file does not exist.
        /// </summary>
        private static byte[] LoadFromFile(string strFileName)
        {
            if (File.Exists(strFileName))
            {
                return File.ReadAllBytes(strFileName);
            }
            return null;
        }
        private static bool SaveToFile(string strFileName, byte[] rawData)
        {
            File.WriteAllBytes(strFileName, rawData);
            return true;
        }

        /// <summary>
        /// counter is passed by ref so numbering carries on across calls; the method stops at the
        /// first failed URI, and files saved before it remain on disk and in the count.
        /// </summary>
        public static bool downloadCrlsByUriList(UriTransport transport, string uriList, ref int counter, out string strError)
        {
            strError = String.Empty;

            // One string may hold several URIs separated by '|', e.g. "a|b" gives two downloads
            // and two files.
            String[] crlUris = uriList.Split('|');

            foreach (String uri in crlUris)
            {
                byte[] crl = transport.get(uri, null, null);

                // A null result and an empty body are reported with different messages.
                if (crl == null)
                {
                    strError = "Downloading failed with error";
                    return false;
                }
                if (crl.Length == 0)
                {
                    strError = "Error: empty CRL file";
                    return false;
                }

                string fileName = String.Format(CRL_FILE_TEMPLATE, counter);
                
                if (!SaveToFile(fileName, crl))
                    return false;

                counter++;
            }
            return true;
        }

        /// <summary>
        /// Checks that the CRL is signed by the given CA certificate
        /// </summary>
        /// <param name="crl">CRL to verify</param>
        /// <param name="ca">CA certificate which sign this CRL</param>
        public static bool verifyCrlSignature(CertRevocationList crl, Certificate ca)
        {
            // If isSignedBy returns false, no verifier is built.
            if (!crl.isSignedBy(ca))
                return false;

            BridaVia.Algorithms.CryptolibAlgFactory algFactory = new BridaVia.Algorithms.CryptolibAlgFactory();
            // The verifier is chosen from the CRL's own signature algorithm OID and parameters and
            // uses the CA certificate; a null result means false.
            BridaVia.Algorithms.MessageVerifierAlg verifier = algFactory.getVerifierAlg(null, null, crl.getSignatureAlgOid(), crl.getSignatureAlgParams(), ca);

            if (verifier == null)
                return false;

            // Only the TBS part of the CRL is fed to the verifier, and verify then checks the
            // stored signature over those bytes.
            byte[] data = crl.getTbsCertList();

            verifier.update(data);

            return verifier.verify(crl.getSignature());
        }
        
        public static bool downloadCRL(Certificate cert, out String strError)
        {
            strError = String.Empty;
            try
            {
                HttpTransport transport = new HttpTransport(HTTP_PROXY, HTTP_PROXY_PORT, HTTP_PROXY_USER, HTTP_PROXY_PASSWORD);
                int counter = 0;

                string cdpUris;

                // Distribution points are read by index until the getter returns an empty string;
                // each entry may itself be a '|'-separated list.
                for (int i = 0; (cdpUris = cert.getCRLDistributionPointUri(i)).Length > 0; i++)
                {
                    if (!downloadCrlsByUriList(transport, cdpUris, ref counter, out strError))
                        return false;
                }

                string freshestUris;

                for (int i = 0; (freshestUris = cert.getFreshestCRLDistributionPointUri(i)).Length > 0; i++)
                {
                    if (!downloadCrlsByUriList(transport, freshestUris, ref counter, out strError))
                        return false;
                }

                // counter counts saved files from both loops, so zero means neither extension
                // yielded any URI.
                if (counter == 0)
                {
                    strError = "Certificate doesn't contain the CRL distribution URIs";
                    return false;
                }

                return true;
            }
            catch (DsException ex)
            {
                // DsException failures report the numeric code plus its text from
                // BridaViaErrorCodes; any other exception reports only its message.
                long errcode = ex.getErrorCode();
                strError = String.Format("Downloading failed with error {0} {1}", ex.getErrorCode(), Token337.BridaViaErrorCodes.GetError(errcode));
            }
            catch (System.Exception ex)
            {
                strError = ex.Message;
            }
            return false;
        }
    }
}
