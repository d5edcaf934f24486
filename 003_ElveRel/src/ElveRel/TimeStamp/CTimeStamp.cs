/*
 * Obtains and checks time stamps for arbitrary byte data. GetTimeStamp hashes the data into a
 * time-stamp request, posts it by HTTP to the host and port held in static fields, and returns the
 * raw reply bytes unparsed. VerifyTimeStamp takes that reply along with the original data. It
 * checks the reply status, confirms that the stamped hash matches the data, verifies the embedded
 * CMS signature and signer certificate, and packs the result into a GenerationTimeStamp. Both
 * methods hash with TSP_HASH_ID.
 */
using System;
using System.Security.Cryptography.X509Certificates;


namespace ElveRel.TimeStamp
{
    public static class CTimeStamp
    {
        
        /// <summary>
        /// Shared by request creation and verification, so changing it affects both.
        /// </summary>
        public static string TSP_HASH_ID = "1.2.804.2.1.1.1.1.2.1";
        
        public static string TSP_SERVER_IP = "192.168.1.74";
        public static int TSP_SERVER_PORT = 43221;

        public static string HTTP_PROXY = null;
        public static int HTTP_PROXY_PORT = 0;
        public static string HTTP_PROXY_USER = null;
        public static string HTTP_PROXY_PASSWORD = null;
                
        public static byte[] GetTimeStamp(byte[] rawData)
        {
            // Empty or null input throws before any library work is done.
            if (rawData == null || rawData.Length == 0)
            {
                throw new Exception(("GetTimeStamp : Data is missing or empty"));
            }

            try
            {
                BridaVia.Algorithms.InternationalAlgFactory algFactory = new BridaVia.Algorithms.InternationalAlgFactory();
                BridaVia.TimeStampRequest tspRequest = new BridaVia.TimeStampRequest(TSP_HASH_ID, null, algFactory);

                // update feeds the data to be hashed into the request. reqCertificate(true) asks
                // for the server certificate, which VerifyTimeStamp needs because it fails when
                // the first signer has no certificate.
                tspRequest.update(rawData);
                tspRequest.reqCertificate(true);
                byte[] req = tspRequest.getEncoded();
                
                BridaVia.Transport.UriTransport transport =
                    new BridaVia.Transport.HttpTransport(HTTP_PROXY, HTTP_PROXY_PORT, HTTP_PROXY_USER, HTTP_PROXY_PASSWORD);

                // UriBuilder yields an http URI with the configured host and port and a root path.
                UriBuilder uriBuilder = new UriBuilder("http", TSP_SERVER_IP, TSP_SERVER_PORT);
                string uri = uriBuilder.ToString();
                // The last argument is the expected reply media type; the reply is returned
                // without any status check, which VerifyTimeStamp performs.
                return transport.post(uri, req, "application/timestamp-query", "application/timestamp-reply");

            }
            catch (BridaVia.DsException dse)
            {
                // Library errors are rethrown as a plain Exception with a translated message,
                // keeping the original as the inner exception; other exceptions propagate
                // unchanged.
                long errorCode = dse.getErrorCode();
                string strError = String.Format("Time stamp failed with error {0}:{1}", errorCode, Token337.BridaViaErrorCodes.GetError(errorCode));
                throw new Exception(strError, dse);
            }

        }

        /// <summary>
        /// Empty inputs throw, while failed checks are reported through IsValid and strTsState. A
        /// non-zero reply status also throws, because only DsException is caught below.
        /// </summary>
        public static GenerationTimeStamp VerifyTimeStamp(byte[] rawDataMarkedByTS, byte[] rawTimeStamp)
        {
            GenerationTimeStamp outCheck = new GenerationTimeStamp();
            outCheck.IsValid = false;
            if (rawDataMarkedByTS == null || rawDataMarkedByTS.Length == 0)
            {
                throw new Exception(("Error: Data marked by TimeStamp is missing or empty"));
            }

            if (rawTimeStamp == null || rawTimeStamp.Length == 0)
            {
                throw new Exception(("Error: TimeStamp is missing or empty"));
            }

            try
            {
                BridaVia.TimeStampResponse tspRes = new BridaVia.TimeStampResponse(rawTimeStamp);
                if (tspRes.getStatus() != 0)
                {
                    throw new Exception(String.Format("TSP error {0}.{1}", tspRes.getStatus(), tspRes.getFailureInfo()));
                };
                BridaVia.Algorithms.InternationalAlgFactory algFactory = new BridaVia.Algorithms.InternationalAlgFactory();
                // The hash comparison is a begin, update, final sequence that must run in this
                // order; final reports whether the data's hash equals the stamped one.
                tspRes.compareWithDocBegin(TSP_HASH_ID, algFactory);
                tspRes.compareWithDocUpdate(rawDataMarkedByTS);
                bool bIsMatch = tspRes.compareWithDocFinal();
                if (!bIsMatch)
                {
                    outCheck.strTsState = "Timestamp doesn't correspond the data";
                    return outCheck;
                }
                // The signature check runs only after the data matched, on the CMS taken from the
                // reply.
                BridaVia.CmsSigned cms = new BridaVia.CmsSigned(tspRes.getCms());
                cms.verifyBegin(algFactory, null);
                if (!cms.verifyAll())
                {
                    outCheck.strTsState = "Timestamp is corrupted";
                    return outCheck;
                }
                // Only the first signer is examined.
                BridaVia.Certificate cert = cms.getSigner(0).getCertificate();
                if (cert == null)
                {
                    outCheck.strTsState = "TSP server certificate is missing\n";
                    return outCheck;
                }

                DateTime tm = tspRes.getGenerationTime();
                outCheck.strTsState = String.Format("Stamped time: {0}", tm);
                outCheck.dtGenerationTime = tm;
                outCheck.tspCert = cert;
                // IsValid becomes true only here, after all checks pass; every earlier return
                // leaves it false.
                outCheck.IsValid = true;
                return outCheck;
            }
            catch (BridaVia.DsException dse)
            {
                long errorCode = dse.getErrorCode();
                outCheck.strTsState = String.Format("Verification failed with error {0}:{1}", errorCode, Token337.BridaViaErrorCodes.GetError(errorCode));
                return outCheck;
            }


        }
    }
}
