// Stand-in for the outside BridaVia library: the key store base class, SlotInfo and the PKCS#11 key store
// (namespace BridaVia.KeyStores). KeyStorePKCS11 is a device stand-in: no token is present.
using System;
using BridaVia.PrivateKeys;

namespace BridaVia.KeyStores
{
    /// <summary>A key container with numbered slots, each holding keys and certificates behind a password.</summary>
    public abstract class KeyStore
    {
        protected KeyStore() { }

        public virtual int[] enumSlots(bool rescan) { return new int[0]; }
        public virtual string[] enumLabels(int slot) { throw new DsInvalidParamException(); }
        public virtual SlotInfo getSlotInfo(int slot) { throw new DsInvalidParamException(); }
        public virtual int findSlot(string idString) { throw new KeyStoreNotFoundException(); }
        public virtual int findSlot(Certificate cert) { throw new KeyStoreNotFoundException(); }
        public virtual int findSlot(byte[] derCertIdentifier) { throw new KeyStoreNotFoundException(); }
        public virtual void login(int slot, string password) { throw new DsInvalidParamException(); }
        public virtual bool isLoggedIn(int slot) { return false; }
        public virtual void logout(int slot) { }
        public virtual void changePassword(int slot, string oldPassword, string newPassword)
        {
            throw new DsInvalidOperationException("password change not supported");
        }
        public virtual PrivateKey getPrivateKey(int slot, Certificate cert) { throw new KeyStoreNotFoundException(); }
        public virtual PrivateKey getPrivateKey(int slot, byte[] derCertIdentifier) { throw new KeyStoreNotFoundException(); }
        public virtual PrivateKey getPrivateKey(int slot, string label) { throw new KeyStoreNotFoundException(); }
        public virtual Certificate[] getCertificates(int nslot, bool withKeyOnly, uint usageFlags, string algOidPrefix) { return new Certificate[0]; }
        public virtual Certificate[] getCertificateChain(Certificate cert) { return new Certificate[0]; }
    }

    public class SlotInfo
    {
        public string description;
        public string label;
        public string serial;
        public uint flags;
        public int minPasswordLength;
        public int maxPasswordLength;
        public bool hardware;
        public bool pinpad;
    }

    /// <summary>Key store on PKCS#11 tokens: no token device is present here, so it is never found.</summary>
    public class KeyStorePKCS11 : KeyStore
    {
        public KeyStorePKCS11(string libs)
        {
            throw new KeyStoreNotFoundException("no token present", null);
        }
    }
}
