/*
 * Checks a certificate's revocation state over OCSP and reports the outcome as a bool plus a
 * readable message. VerifyOcspCertStatus builds an encoded request with the BridaVia library and
 * posts it over HTTP through the proxy settings held in the static members. It then passes the
 * reply through three checks in order: responder status, response signature, and finally
 * certificate status. A failed check fills strVerifyStatus and returns false, and only a GOOD
 * certificate status returns true. Library errors and other exceptions also become a false result
 * with a message rather than propagating.
 */
using System;
using System.Security.Cryptography.X509Certificates;


namespace ElveRel.OCSP
{
    public static class COCSP 
    {
        public static string TRUSTED_CERTS_DIR = @"D:\CertStore\trusted";
        public static string OTHER_CERTS_DIR = @"D:\CertStore\other";

        /// <summary>
        /// Used both to build the request and to read the certificate's status from the response,
        /// so both steps use the same value.
        /// </summary>
        public static string OCSP_HASH_ID = "1.2.804.2.1.1.1.1.2.1";

        /// <summary>
        /// These proxy settings are read on every call, so a change affects the next request; null
        /// user and password are handed to the transport as they are.
        /// </summary>
        public static string HTTP_PROXY { get; set; }
        public static int HTTP_PROXY_PORT { get; set; }
        public static string HTTP_PROXY_USER = null;
        public static string HTTP_PROXY_PASSWORD = null;

        public static bool VerifyOcspCertStatus(BridaVia.Certificate cert, string OCSP_URI, out string strVerifyStatus)
        {
            try
            {
                // Assigned before any work so that every return path, including the catch blocks,
                // leaves a defined message.
                strVerifyStatus = string.Empty;
                BridaVia.Algorithms.CryptolibAlgFactory algFactory = new BridaVia.Algorithms.CryptolibAlgFactory();
                BridaVia.OcspRequest request = new BridaVia.OcspRequest(OCSP_HASH_ID, algFactory, cert, null);
                byte[] encRes = request.getEncoded();

                // A new transport is built per call, with the proxy settings plus a 20000 value
                // and a true flag passed as given.
                BridaVia.Transport.UriTransport transport =
                new BridaVia.Transport.HttpTransportBIT(HTTP_PROXY, HTTP_PROXY_PORT, HTTP_PROXY_USER, HTTP_PROXY_PASSWORD, null, null, 20000, true);

                string strHttpError = string.Empty;
                string uri = OCSP_URI;
                string mediaTypeRequest = "application/ocsp-request";
                // The reply body replaces the request bytes in encRes; a null or empty reply is
                // treated as a transport failure below.
                encRes = transport.post(uri, encRes, mediaTypeRequest, null);

                if (encRes == null || encRes.Length == 0)
                {
                    strVerifyStatus = string.Format("HTTP error {0}", strHttpError);
                    return false;
                }

                BridaVia.OcspResponse response = new BridaVia.OcspResponse(encRes);

                int nStatus = response.getResponseStatus();

                // The responder status is checked before any signature work, so an unsuccessful
                // reply fails without verification.
                if (nStatus != (int)OCSPResponseStatus.successful)
                {
                    strVerifyStatus = string.Format("Bad OCSP response: status={0} {1}", nStatus, COCSPResponseStatus.GetOCSPResponseStatus(nStatus));
                    return false;
                }

                // verifySignature must run before getVerificationStatus, which reports the outcome
                // of that check.
                BridaVia.Certificate ocspCert = response.verifySignature(algFactory, null, null);
                int nVerifyStatus = response.getVerificationStatus();

                if (nVerifyStatus != (int)BridaVia.VERIFICATION_STATUS.VS_OK)
                {

                    string strStatus = "Invalid OCSP response";

                    // Known verification codes add a suffix to the message; any other code takes
                    // the generic default text.
                    switch (nVerifyStatus)
                    {
                        case (int)BridaVia.VERIFICATION_STATUS.VFS_BAD_FORMAT:
                            strStatus = string.Format("{0}: VFS_BAD_FORMAT", strStatus);
                            break;
                        case (int)BridaVia.VERIFICATION_STATUS.VFS_CERT_USAGE:
                            strStatus = string.Format("{0}: VFS_CERT_USAGE", strStatus);
                            break;
                        case (int)BridaVia.VERIFICATION_STATUS.VFS_INVALID:
                            strStatus = string.Format("{0}: VFS_INVALID", strStatus);
                            break;
                        case (int)BridaVia.VERIFICATION_STATUS.VFS_CERT_NOT_FOUND:
                            strStatus = "Certificate of OCSP server not found: VFS_CERT_NOT_FOUND";
                            break;
                        default:
                            strStatus = "Cannot verify OCSP response\n";
                            break;
                    }
                    strVerifyStatus = string.Format("Bad Verification Status: {0} {1}", nVerifyStatus, strStatus);
                    return false;
                }

                DateTime timeNext = DateTime.Now;
                int nCertRevoc;
                // Returns the certificate status and, through out parameters, the revocation
                // reason code and the next-update time, matching the certificate by the same hash
                // OID as the request.
                int nCertStatus = response.getCerificateStatus(cert, OCSP_HASH_ID, algFactory, out nCertRevoc, out timeNext);

                // Any status other than GOOD fails, including REVOKED and UNKNOWN; the message
                // carries both numeric codes and their Ukrainian names.
                if (nCertStatus != (int)CertStatuses.GOOD)
                {
                    strVerifyStatus = string.Format("Невірний сертифікат: статус={0}: {1}, причина={2}: {3}",
                                                            nCertStatus
                                                            ,COCSPCertStatus.GetOCSPCertStatusUA(nCertStatus),
                                                            nCertRevoc
                                                            ,COCSPCertRevocReason.GetOCSPCertRevocReasonUA(nCertRevoc));
                    return false;
                }
                else
                {
                    strVerifyStatus = string.Format("Сertificate: status={0} {1}, reason={2}",
                                                     nCertStatus, COCSPCertStatus.GetOCSPCertStatus(nCertStatus), nCertRevoc);
                    return true;
                }

            }
            catch (BridaVia.DsException dse)
            {
                // BridaVia errors carry a numeric code that is translated to text; any other
                // exception reaches the general handler below, which keeps only its message.
                long errorCode = dse.getErrorCode();
                strVerifyStatus = String.Format("Помилка запиту до OCSP DS {0}:{1}", errorCode, Token337.BridaViaErrorCodes.GetError(errorCode));
                return false;
            }
            catch (Exception e)
            {
                strVerifyStatus = String.Format("Помилка запиту до OCSP" + Environment.NewLine + "{0}", e.Message);
                return false;
            }
        }


        static void TestFn()
        {       
            BridaVia.Certificates.CertificateValidatorCache cache1 = new BridaVia.Certificates.CertificateValidatorCache();
        }

    }
}
