/*
 * Turns a numeric status from the BridaVia PKCS#11 wrapper into the name of the matching
 * PKCS11Constants member, for use in messages. Each of the eight constants is cast to long to
 * match the parameter, so callers pass the code as long.
 */
using System;

namespace ElveRel.Token337
{
    public static class BridaViaErrorCodes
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
                // Codes outside the eight names are not rejected; they come back as text that
                // carries the number, e.g. "Unknown error code n".
                default: return String.Format("Unknown error code {0}", nErrorCode);
            }
        }
    }
}
