/*
 * Maps a certificate validation status from Cl3Protos.CertificateValidateStatusErrorCodes to the
 * bare name of its enum member. The result holds only the name, not the number, unlike the signer
 * table in the same namespace.
 */
using System;

namespace ElveRel.Token337
{
    public static class CertValidateStatusErrorCodes
    {
        /// <summary>
        /// The long parameter lets raw status values be passed without first converting them to the
        /// enum type. A value of any other member or an unlisted number falls through to the
        /// default text.
        /// </summary>
        public static string GetError(long nErrorCode)
        {
            // Each case label is an enum member cast to long, so C# requires their values to be
            // distinct. If two members of the enum ever shared a value, this switch would stop
            // compiling.
            switch (nErrorCode)
            {
                // CVS_VALID is listed too, so a success status also yields a name. Callers that
                // only want failure text must check for it themselves.
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_VALID: return "CVS_VALID";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_REVOKED: return "CVS_REVOKED";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_NOT_EFFECTIVE: return "CVS_NOT_EFFECTIVE";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_CRL_NOT_EFFECTIVE: return "CVS_CRL_NOT_EFFECTIVE";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_BROKEN: return "CVS_BROKEN";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_CRL_BROKEN: return "CVS_CRL_BROKEN";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_VIOLATE_POLICY: return "CVS_VIOLATE_POLICY";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_CRL_VIOLATE_POLICY: return "CVS_CRL_VIOLATE_POLICY";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_UNKNOWN_CA: return "CVS_UNKNOWN_CA";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_UNKNOWN_CRL: return "CVS_UNKNOWN_CRL";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_UNREFERENCED_CA: return "CVS_UNREFERENCED_CA";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_VIOLATE_USAGE: return "CVS_VIOLATE_USAGE";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_STORAGE_ERROR: return "CVS_STORAGE_ERROR";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_OCSP_TRANSPORT_ERROR: return "CVS_OCSP_TRANSPORT_ERROR";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_OCSP_CERT_ERROR: return "CVS_OCSP_CERT_ERROR";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_OCSP_BROKEN: return "CVS_OCSP_BROKEN";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_OCSP_DIFFERENT_TIME: return "CVS_OCSP_DIFFERENT_TIME";
                case (long)Cl3Protos.CertificateValidateStatusErrorCodes.CVS_ALG_NOT_SUPPORTED: return "CVS_ALG_NOT_SUPPORTED";
                // Any value not listed keeps its number in the text, e.g. "Unknown error code n",
                // so it can still be traced.
                default: return String.Format("Unknown error code {0}", nErrorCode);
            }
        }
    }
}
