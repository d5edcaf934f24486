/*
 * Maps a numeric OCSP responder status to an English explanation, which is used in the failure
 * message when a reply is not successful.
 */
using BridaVia;


namespace ElveRel.OCSP
{
    public static class COCSPResponseStatus
    {
        public static string GetOCSPResponseStatus(int nStatus)
        {
            // Unlike the certificate status helpers, the full int is cast with no byte narrowing,
            // so any value that is not an enum member reaches the default text.
            OCSPResponseStatus status = (OCSPResponseStatus)nStatus;

            switch (status)
            {
                case OCSPResponseStatus.successful: return "Response has valid confirmations";
                case OCSPResponseStatus.malformedRequest: return "Illegal confirmation request";
                case OCSPResponseStatus.internalError: return "Internal error in issuer";
                case OCSPResponseStatus.tryLater: return "Try again later";
                case OCSPResponseStatus.isNotUsed: return "(4) is not used";
                case OCSPResponseStatus.sigRequired: return "Must sign the request";
                case OCSPResponseStatus.unauthorized: return "Request unauthorized";
                default: return "Unknown Response Status";
            }
        }
    }
}
