// Stand-in for the outside BridaVia library: its exceptions (namespaces BridaVia and BridaVia.KeyStores).
using System;
using BridaVia.Pkcs11.Wrapper;

namespace BridaVia
{
    internal static class PkcsErr
    {
        public const uint InvalidOperation = PKCS11Constants.ERR_INVALID_OPERATION;
        public const uint InvalidParam = PKCS11Constants.ERR_INVALID_PARAM;
        public const uint DataNotFound = PKCS11Constants.ERR_DATA_NOT_FOUND;
        public const uint DataCorrupted = PKCS11Constants.ERR_DATA_CORRUPTED;
        public const uint AlgNotFound = PKCS11Constants.ERR_ALG_NOT_FOUND;
        public const uint TransportStatus = PKCS11Constants.ERR_TRANSPORT_STATUS;
        public const uint TspStatus = PKCS11Constants.ERR_TSP_STATUS;
    }

    /// <summary>A library error with its code (PKCS11Constants.ERR_*).</summary>
    public class DsException : Exception
    {
        private readonly uint errorCode;

        public DsException(uint errorCode) : this(errorCode, "BridaVia error " + errorCode) { }

        internal DsException(uint errorCode, string message) : base(message)
        {
            this.errorCode = errorCode;
        }

        public uint getErrorCode() { return errorCode; }
    }

    public class DsInvalidParamException : DsException
    {
        public DsInvalidParamException() : base(PkcsErr.InvalidParam, "Invalid parameter") { }
    }

    public class DsDataCorruptedException : DsException
    {
        public DsDataCorruptedException() : base(PkcsErr.DataCorrupted, "Data corrupted") { }
    }

    public class DsInvalidOperationException : DsException
    {
        public DsInvalidOperationException(string message) : base(PkcsErr.InvalidOperation, message) { }
    }

    public class DsAlgorithmException : DsException
    {
        public DsAlgorithmException() : base(PkcsErr.AlgNotFound, "Algorithm not supported") { }
    }

    public class CertificateException : DsException
    {
        public CertificateException(uint errorCode) : base(errorCode, "Certificate error " + errorCode) { }
    }
}

namespace BridaVia.KeyStores
{
    public class KeyStoreException : Exception
    {
        public KeyStoreException(string message, Exception inner) : base(message, inner) { }
    }

    public class KeyStoreNotFoundException : KeyStoreException
    {
        public KeyStoreNotFoundException() : base("Key store not found", null) { }
        public KeyStoreNotFoundException(string message, Exception inner) : base(message, inner) { }
    }

    public class KeyStoreLoginRequiredException : KeyStoreException
    {
        public KeyStoreLoginRequiredException() : base("Login required", null) { }
    }

    public class KeyStoreInvalidPasswordException : KeyStoreException
    {
        public KeyStoreInvalidPasswordException() : base("Invalid password", null) { }
    }
}
