/*
 * Two static classes read slot description and token model text through PKCS#11 modules loaded
 * from two different relative library paths. Each class keeps its own Pkcs11Module, created on the
 * first read of p11Module and reused by every later call, so each library is opened once per
 * class. Both lookups go through that property, so they always query the same module. A null or
 * empty byte field becomes String.Empty.
 */
using System;
using System.Text;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using Cl3Protos;

namespace ElveRel.Token337
{
    // Class used to get token name by Slot ID
    public static class AvDeviceToken337
    {
        /// <summary>
        /// Any change to this path changes which module both lookups in this class query.
        /// </summary>
        const string DllPathCryptokiD = @"DLL\Av337CryptokiD.dll";

        #region p11Module
        private static BridaVia.PrivateKeys.Pkcs11Module _p11Module;
        public static BridaVia.PrivateKeys.Pkcs11Module p11Module
        {
            get
            {
                // The module is created lazily on first use and is never replaced or released
                // afterwards.
                if (_p11Module == null)
                {
                    _p11Module = new BridaVia.PrivateKeys.Pkcs11Module(DllPathCryptokiD);
                }

                return _p11Module;
            }
        }
        #endregion
        
        public static string GetSlotName(uint nSlotID)
        {
            BridaVia.Pkcs11.Wrapper.CK_SLOT_INFO SlotInfo = p11Module.getSlotInfo(nSlotID);
            // A missing description and an empty one both give String.Empty, so callers cannot
            // tell them apart. Failures inside getSlotInfo are not caught here.
            if (SlotInfo.slotDescription == null || SlotInfo.slotDescription.Length == 0)
                return String.Empty;
            // The bytes are decoded as UTF-8 without trimming, so any padding the module returns
            // stays in the string.
            return Encoding.UTF8.GetString(SlotInfo.slotDescription);
        }
        
        public static string GetTokenName(uint nSlotID)
        {
            BridaVia.Pkcs11.Wrapper.CK_TOKEN_INFO TokenInfo = p11Module.getTokenInfo(nSlotID);
            if (TokenInfo.model == null || TokenInfo.model.Length == 0)
                return String.Empty;

            return Encoding.UTF8.GetString(TokenInfo.model);
        }
    }

    // Class used to get token name by Slot ID
    public static class AvFileToken337
    {
        /// <summary>
        /// This is a separate module instance from AvDeviceToken337's, so the two classes never
        /// share a loaded library.
        /// </summary>
        const string DllPathCryptokiD = @"DLL\AvSW1CryptokiD.dll";

        #region p11Module
        private static BridaVia.PrivateKeys.Pkcs11Module _p11Module;
        public static BridaVia.PrivateKeys.Pkcs11Module p11Module
        {
            get
            {
                if (_p11Module == null)
                {
                    _p11Module = new BridaVia.PrivateKeys.Pkcs11Module(DllPathCryptokiD);
                }

                return _p11Module;
            }
        }
        #endregion
        
        public static string GetSlotName(uint nSlotID)
        {
            BridaVia.Pkcs11.Wrapper.CK_SLOT_INFO SlotInfo = p11Module.getSlotInfo(nSlotID);
            if (SlotInfo.slotDescription == null || SlotInfo.slotDescription.Length == 0)
                return String.Empty;
            return Encoding.UTF8.GetString(SlotInfo.slotDescription);
        }
        
        public static string GetTokenName(uint nSlotID)
        {
            BridaVia.Pkcs11.Wrapper.CK_TOKEN_INFO TokenInfo = p11Module.getTokenInfo(nSlotID);
            if (TokenInfo.model == null || TokenInfo.model.Length == 0)
                return String.Empty;

            return Encoding.UTF8.GetString(TokenInfo.model);
        }
    }
}
