using System;
using BridaVia.Algorithms;

namespace BridaVia.KeyStores
{
    /// <summary>
    /// Слот сховища Java KeyStore (.jks) для KeyStoreJKS. Формат ще не прочитується: усі члени кидають
    /// NotSupportedException, тож KeyStoreFactory пропускає файли .jks.
    /// </summary>
    internal class JksSlot
    {
        public string description;
        public bool empty;
        public string fileName;

        public JksSlot(byte[] data, string description, CryptoAlgorithmFactory algs) { throw new NotSupportedException(); }
        public byte[] getEncoded() { throw new NotSupportedException(); }
        public byte[] getPkcs8Key(int bagIx) { throw new NotSupportedException(); }
        public int getEntriesCount() { throw new NotSupportedException(); }
        public int getEntryType(int entryIx) { throw new NotSupportedException(); }
        public string getEntryLabel(int entryIx) { throw new NotSupportedException(); }
        public byte[] getEntryCertificate(int entryIx, int certIx) { throw new NotSupportedException(); }
        public bool login(string password) { throw new NotSupportedException(); }
        public void logout() { throw new NotSupportedException(); }
        public bool isLoggedIn() { throw new NotSupportedException(); }
        public int keyByKeyIdentifier(byte[] skid) { throw new NotSupportedException(); }
        public int keyByCertId(byte[] derCertIdentifier) { throw new NotSupportedException(); }
        public int keyByPublic(byte[] pubKeyInfo) { throw new NotSupportedException(); }
        public int keyByLabel(string label) { throw new NotSupportedException(); }
        public byte[] keyIdByLabel(string label) { throw new NotSupportedException(); }
        public int certByPublic(byte[] pubKeyInfo) { throw new NotSupportedException(); }
    }
}
