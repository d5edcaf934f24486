/*
 * Converts a certificate status from an OCSP reply into text. The English variant is used in the
 * success message and the Ukrainian variant in the failure message.
 */
using BridaVia;
using BridaVia.Certificates;

namespace ElveRel.OCSP
{
    public static class COCSPCertStatus
    {

        public static string GetOCSPCertStatus(int nStatus)
        {
            // Only the low byte of nStatus is used, the same as in the Ukrainian variant below.
            CertStatuses status = (CertStatuses)((byte)nStatus);

            switch (status)
            {
                case CertStatuses.GOOD: return "GOOD";
                case CertStatuses.REVOKED: return "REVOKED";
                case CertStatuses.UNKNOWN: return "UNKNOWN";

                default: return "Unknown Sertificate Status";
            }
        }

        public static string GetOCSPCertStatusUA(int nStatus)
        {
            CertStatuses status = (CertStatuses)((byte)nStatus);

            switch (status)
            {
                case CertStatuses.GOOD: return "OK";
                case CertStatuses.REVOKED: return "ВІДКЛИКАНИЙ";
                case CertStatuses.UNKNOWN: return "НЕВІДОМИЙ";

                default: return "Невідомий статус";
            }
        }
    }
}
