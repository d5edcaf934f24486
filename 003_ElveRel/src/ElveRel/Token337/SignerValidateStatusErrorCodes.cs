
/*
 * Formats a signer validation status from Cl3Protos.SignerValidateStatusErrorCodes as "number:
 * name", so the raw value is kept beside the readable name. VFS_OK gets the same format as the
 * failure statuses.
 */
namespace ElveRel.Token337
{
    public static class SignerValidateStatusErrorCodes
    {
        public static string GetError(long nErrorCode)
        {
            switch (nErrorCode)
            {
                case (long)Cl3Protos.SignerValidateStatusErrorCodes.VFS_ALG_NOT_FOUND: return string.Format("{0}: VFS_ALG_NOT_FOUND", nErrorCode);
                case (long)Cl3Protos.SignerValidateStatusErrorCodes.VFS_BAD_FORMAT: return string.Format("{0}: VFS_BAD_FORMAT", nErrorCode);
                case (long)Cl3Protos.SignerValidateStatusErrorCodes.VFS_CERT_NOT_FOUND: return string.Format("{0}: VFS_CERT_NOT_FOUND", nErrorCode);
                case (long)Cl3Protos.SignerValidateStatusErrorCodes.VFS_CERT_USAGE: return string.Format("{0}: VFS_CERT_USAGE", nErrorCode);
                case (long)Cl3Protos.SignerValidateStatusErrorCodes.VFS_INPROGRESS: return string.Format("{0}: VFS_INPROGRESS", nErrorCode);
                case (long)Cl3Protos.SignerValidateStatusErrorCodes.VFS_INVALID: return string.Format("{0}: VFS_INVALID", nErrorCode);
                case (long)Cl3Protos.SignerValidateStatusErrorCodes.VFS_OK: return string.Format("{0}: VFS_OK", nErrorCode);
                // Unlisted values keep the same "number: name" shape, giving "n: UNKNOWN VFS", so
                // log parsing sees one format for every code.
                default: return string.Format("{0}: UNKNOWN VFS", nErrorCode);
            }
        }
    }
}
