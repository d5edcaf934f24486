using System;

namespace ElveRel.Token337
{
    /// <summary>
    /// Same table as BridaViaErrorCodes, with the same constants and the same strings, so a change to
    /// one usually needs the same change in the other.
    /// </summary>
    public static class BridaViaPkcs11ErrorCodes
    {
        public static string GetError(long nErrorCode)
        {
            switch (nErrorCode)
            {
                case (long)BridaVia.Pkcs11.Wrapper.PKCS11Constants.ERR_INVALID_FUNCTION: return "ERR_INVALID_FUNCTION";
                case (long)BridaVia.Pkcs11.Wrapper.PKCS11Constants.ERR_INVALID_OPERATION: return "ERR_INVALID_OPERATION";
                case (long)BridaVia.Pkcs11.Wrapper.PKCS11Constants.ERR_INVALID_PARAM: return "ERR_INVALID_PARAM";
                case (long)BridaVia.Pkcs11.Wrapper.PKCS11Constants.ERR_DATA_NOT_FOUND: return "ERR_DATA_NOT_FOUND";
                case (long)BridaVia.Pkcs11.Wrapper.PKCS11Constants.ERR_DATA_CORRUPTED: return "ERR_DATA_CORRUPTED";
                case (long)BridaVia.Pkcs11.Wrapper.PKCS11Constants.ERR_ALG_NOT_FOUND: return "ERR_ALG_NOT_FOUND";
                case (long)BridaVia.Pkcs11.Wrapper.PKCS11Constants.ERR_TRANSPORT_STATUS: return "ERR_TRANSPORT_STATUS";
                case (long)BridaVia.Pkcs11.Wrapper.PKCS11Constants.ERR_TSP_STATUS: return "ERR_TSP_STATUS";
                // Codes not listed come back as text with the number in it.
                default: return String.Format("Unknown error code {0}", nErrorCode);
            }
        }
    }
}
