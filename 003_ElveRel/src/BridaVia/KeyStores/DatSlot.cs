using System;
using BridaVia.Algorithms;
using BridaVia.Certificates;
using BridaVia.Transport;

namespace BridaVia.KeyStores
{
    /// <summary>
    /// Слот ключового файлу .dat (Key-6/Key-11) для KeyStoreDAT. Формат ще не прочитується: усі члени
    /// кидають NotSupportedException, тож KeyStoreFactory пропускає файли .dat.
    /// </summary>
    internal class DatSlot
    {
        public string description;
        public bool empty;
        public string fileName;
        public int bagsLength;

        public DatSlot(byte[] data, byte[] exdata, string description, CryptoAlgorithmFactory algs) { throw new NotSupportedException(); }
        public byte[] getEncoded() { throw new NotSupportedException(); }
        public bool login(string password) { throw new NotSupportedException(); }
        public void logout() { throw new NotSupportedException(); }
        public bool isLoggedIn() { throw new NotSupportedException(); }
        public bool changePassword(string oldPassword, string newPassword) { throw new NotSupportedException(); }
        public string getBagLabel(int bagIx) { throw new NotSupportedException(); }
        public byte[] pkcs8data(int bagIx) { throw new NotSupportedException(); }
        public int keyByKeyIdentifier(byte[] skid) { throw new NotSupportedException(); }
        public int keyByCertId(byte[] derCertIdentifier) { throw new NotSupportedException(); }
        public int keyByPublic(byte[] pubKeyInfo) { throw new NotSupportedException(); }
        public int keyByLabel(string label) { throw new NotSupportedException(); }
        public byte[] keyIdByLabel(string label) { throw new NotSupportedException(); }
        public int certByPublic(byte[] pubKeyInfo) { throw new NotSupportedException(); }
        public Certificate getCert(int bagIx) { throw new NotSupportedException(); }
        public void trySuitableCertificate(int bagIx, Certificate cert) { throw new NotSupportedException(); }
        public int findExternalCertificates(string pathList) { throw new NotSupportedException(); }
        public int findExternalCertificatesCMP(UriTransport transport, string urlList) { throw new NotSupportedException(); }
        public static CertstoreCms RequestCmpServer(UriTransport transport, string url, byte[] keyIdentifier, object reserved, int requestType) { throw new NotSupportedException(); }
    }
}
