/*
 * Defines per-slot key store operations: reading encoded data and key identifiers, getting a
 * certificate for a private key, and storing or finding associated certificates from a folder, a
 * path list or CMP over a transport.
 */
using BridaVia.PrivateKeys;
using BridaVia.Transport;

namespace BridaVia.KeyStores
{
    internal interface IKeyStore
    {
        void updateSlot(int slot);
        byte [] getEncoded(int slot);

        byte[] getKeyIdentifier(int slot, string label);

        Certificate getCertificate(int nslot, PrivateKey privKey);
        void storeAssociatedCertificates(int nslot, string folderPath);
        int findAssociatedCertificatesByCMP(int nslot, UriTransport transport, string urlList);
        int findAssociatedCertificates(int nslot, string pathList);
    }
    
}
