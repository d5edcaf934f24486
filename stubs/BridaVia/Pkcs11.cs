// Stand-in for the outside BridaVia library: the PKCS#11 token layer (BridaVia.Pkcs11.Wrapper, Pkcs11Module,
// Pkcs11Session, Pkcs11Exception). A device: a plain stand-in with no token present.
using System;
using BridaVia.Pkcs11.Wrapper;

namespace BridaVia.Pkcs11.Wrapper
{
    public struct CK_ATTRIBUTE
    {
        public uint type;
        public IntPtr pValue;
        public uint ulValueLen;
    }

    public enum CKO
    {
        CERTIFICATE = 1,
    }

    public static class CkaCodes
    {
        public const uint CKA_CLASS = 0x0000;
        public const uint CKA_VALUE = 0x0011;
    }

    public static class AttributeUtil
    {
        public static CK_ATTRIBUTE CreateClassAttribute(CKO objectClass)
        {
            CK_ATTRIBUTE a = new CK_ATTRIBUTE();
            a.type = CkaCodes.CKA_CLASS;
            a.ulValueLen = 4;
            a.pValue = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
            System.Runtime.InteropServices.Marshal.WriteInt32(a.pValue, (int)objectClass);
            return a;
        }

        public static void freeAttribute(ref CK_ATTRIBUTE attribute)
        {
            if (attribute.pValue != IntPtr.Zero) System.Runtime.InteropServices.Marshal.FreeHGlobal(attribute.pValue);
            attribute.pValue = IntPtr.Zero;
            attribute.ulValueLen = 0;
        }
    }

    public class CK_SLOT_INFO
    {
        public byte[] slotDescription;
    }

    public class CK_TOKEN_INFO
    {
        public byte[] model;
    }

    /// <summary>The library's error codes (DsException.getErrorCode).</summary>
    public static class PKCS11Constants
    {
        public const uint ERR_INVALID_FUNCTION = 1;
        public const uint ERR_INVALID_OPERATION = 2;
        public const uint ERR_INVALID_PARAM = 3;
        public const uint ERR_DATA_NOT_FOUND = 4;
        public const uint ERR_DATA_CORRUPTED = 5;
        public const uint ERR_ALG_NOT_FOUND = 6;
        public const uint ERR_TRANSPORT_STATUS = 7;
        public const uint ERR_TSP_STATUS = 8;
    }
}

namespace BridaVia.PrivateKeys
{
    /// <summary>A token driver module. No token device is present here: no slots, and every slot is unknown.</summary>
    public class Pkcs11Module
    {
        /// <summary>
        /// The path is ignored and no driver library is loaded in this stub, so getSlotList always
        /// gives an empty list and each slot query or session request throws ERR_DATA_NOT_FOUND,
        /// whereas a PKCS#11 module reports the slots its library provides.
        /// </summary>
        public Pkcs11Module(string libraryPath) { }

        public CK_SLOT_INFO getSlotInfo(uint slotId) { throw new Pkcs11Exception(PKCS11Constants.ERR_DATA_NOT_FOUND); }

        public CK_TOKEN_INFO getTokenInfo(uint slotId) { throw new Pkcs11Exception(PKCS11Constants.ERR_DATA_NOT_FOUND); }

        public Pkcs11Session newSession(uint slotId) { throw new Pkcs11Exception(PKCS11Constants.ERR_DATA_NOT_FOUND); }

        public void getSlotList(bool tokenPresent, out uint[] slots) { slots = new uint[0]; }
    }

    /// <summary>A session on a token; never opened here since no token is present.</summary>
    public class Pkcs11Session
    {
        internal Pkcs11Session() { }

        public void findObjectsInit(CK_ATTRIBUTE[] template) { throw new Pkcs11Exception(PKCS11Constants.ERR_INVALID_OPERATION); }

        public void findObjects(out uint[] handles, int maxCount) { handles = new uint[0]; }

        public void findObjectsFinal() { }

        public void getAttributeValue(uint handle, ref CK_ATTRIBUTE[] template) { throw new Pkcs11Exception(PKCS11Constants.ERR_DATA_NOT_FOUND); }

        public void closeSilent() { }
    }

    public class Pkcs11Exception : DsException
    {
        public Pkcs11Exception(uint errorCode) : base(errorCode, "No token present (error " + errorCode + ")") { }
    }
}
