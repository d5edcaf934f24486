using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using BridaVia.StandIn;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// A temporary key folder holding one PKCS#12 container (user.pfx) with a DSTU 4145 key and its certificate
    /// (digital signature and key agreement). Test classes share it through [Collection("KeyFolder")], which also
    /// keeps them from running at once, since the carriers hold static state.
    /// </summary>
    public class KeyFolderFixture : IDisposable
    {
        public const string OU = "ARM-0042";
        public const string CN = "Тестовий Клієнт";

        public readonly string Folder;
        public readonly string FilePath;
        public readonly string Pin = "12345678";
        public readonly BridaVia.Certificate Cert;

        public KeyFolderFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "keys-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            FilePath = Path.Combine(Folder, "user.pfx");
            KeyPair key = KeyMaker.NewKeyPair();
            byte[] rawCert = KeyMaker.NewCertificate(key, OU, CN, 1, DateTime.Now.AddDays(-1), DateTime.Now.AddYears(1));
            KeyMaker.WritePkcs12(FilePath, Pin, key, rawCert);
            Cert = new BridaVia.Certificate(rawCert);
            // The personal certificate store that CDevice lists always exists on Windows; Mono makes it on first open.
            using (X509Store store = new X509Store(StoreName.My))
                store.Open(OpenFlags.ReadWrite);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("KeyFolder")]
    public class KeyFolderCollection : ICollectionFixture<KeyFolderFixture> { }
}
