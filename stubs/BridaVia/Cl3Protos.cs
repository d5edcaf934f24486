// Stand-in for the outside BridaVia library: the status codes (namespace Cl3Protos) and BridaVia.VERIFICATION_STATUS.
namespace Cl3Protos
{
    public enum CertificateValidateStatusErrorCodes
    {
        CVS_VALID,
        CVS_REVOKED,
        CVS_NOT_EFFECTIVE,
        CVS_CRL_NOT_EFFECTIVE,
        CVS_BROKEN,
        CVS_CRL_BROKEN,
        CVS_VIOLATE_POLICY,
        CVS_CRL_VIOLATE_POLICY,
        CVS_UNKNOWN_CA,
        CVS_UNKNOWN_CRL,
        CVS_UNREFERENCED_CA,
        CVS_VIOLATE_USAGE,
        CVS_STORAGE_ERROR,
        CVS_OCSP_TRANSPORT_ERROR,
        CVS_OCSP_CERT_ERROR,
        CVS_OCSP_BROKEN,
        CVS_OCSP_DIFFERENT_TIME,
        CVS_ALG_NOT_SUPPORTED,
    }

    /// <summary>Verification status of one signer (SignerInfo.verificationStatus).</summary>
    public enum SignerValidateStatusErrorCodes
    {
        VFS_INPROGRESS = 0,
        VFS_ALG_NOT_FOUND = 1,
        VFS_BAD_FORMAT = 2,
        VFS_CERT_NOT_FOUND = 3,
        VFS_CERT_USAGE = 4,
        VFS_OK = 5,
        VFS_INVALID = 6,
    }
}

namespace BridaVia
{
    /// <summary>Verification status of a signed response, same numbers as Cl3Protos.SignerValidateStatusErrorCodes.</summary>
    public enum VERIFICATION_STATUS
    {
        VS_OK = Cl3Protos.SignerValidateStatusErrorCodes.VFS_OK,
        VFS_BAD_FORMAT = Cl3Protos.SignerValidateStatusErrorCodes.VFS_BAD_FORMAT,
        VFS_CERT_USAGE = Cl3Protos.SignerValidateStatusErrorCodes.VFS_CERT_USAGE,
        VFS_INVALID = Cl3Protos.SignerValidateStatusErrorCodes.VFS_INVALID,
        VFS_CERT_NOT_FOUND = Cl3Protos.SignerValidateStatusErrorCodes.VFS_CERT_NOT_FOUND,
    }
}
