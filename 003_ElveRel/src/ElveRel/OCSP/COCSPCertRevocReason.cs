/*
 * Turns a numeric OCSP revocation reason code into a Ukrainian description, which the OCSP check
 * uses when it builds its failure message.
 */
using BridaVia;

namespace ElveRel.OCSP
{
    public static class COCSPCertRevocReason
    {
        public static string GetOCSPCertRevocReasonUA(int nStatus)
        {
            // The int is narrowed to a byte before the enum cast, so only the low eight bits
            // count; for example, 257 is treated exactly like 1.
            CertRevocReason status = (CertRevocReason)((byte)nStatus);

            switch (status)
            {
                case CertRevocReason.UNSPECIFIED:
                    return "Невідомо";
                case CertRevocReason.KEY_COMPROMISE:
                    return "Приватний ключ скомпрометовано";
                case CertRevocReason.CA_COMPROMISE:
                    return "Центр сертифікації скомпрометовано (CA)";
                case CertRevocReason.AFFILIATION_CHANGED:
                    return "Власник сертифіката більше не перебуває в організації";
                case CertRevocReason.SUPERSEDED:
                    return "Сертифікат було замінено";
                case CertRevocReason.CESSATION_OF_OPERATION:
                    return "Організація припинила діяльність";
                case CertRevocReason.CERTIFICATE_HOLD:
                    return "Сертифікат призупинено";
                case CertRevocReason.REMOVE_FROM_CRL:
                    return "Сертифікат раніше був призупинений і його слід видалити з CRL";
                case CertRevocReason.PRIVILEGE_WITHDRAWN:
                    return "Права, надані суб’єкту сертифікату, були відкликані";
                case CertRevocReason.AA_COMPROMISE:
                    return "Центр сертифікації скомпрометовано (AA)";

                // A code with no matching case, including one whose low byte matches no member,
                // returns a generic unknown-status text.
                default: return "Невідомий статус";
            }
        }
    }
}
