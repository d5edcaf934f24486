/*
 * Builds one DSTU key and certificate, then writes the same key as a .dat, a .jks and a .zs2
 * container in a folder made for each test. The tests check that the carriers list and sign with
 * each format and that the internal KeyStoreFactory picks the format from the content alone. They
 * also check that oversize and junk files are refused, that a bare file mask loads matching files
 * from the current directory, and that a changed password is written back to disk. The container
 * bytes are built by hand here (PBES2 EncryptedPrivateKeyInfo, the JKS layout), so the readers are
 * tested against the formats and not against their own writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using BridaVia;
using BridaVia.Algorithms;
using BridaVia.KeyStores;
using BridaVia.StandIn;
using ElveRel;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Key containers .dat, .jks and .zs2 with one DSTU key, written here beside its certificate (user.cer) in a key
    /// folder of their own. [Collection("KeyFolder")]: the carriers' state (Support.PFXFolderPath) is process-wide.
    /// </summary>
    [Collection("KeyFolder")]
    public class KeyFormatsTests : IDisposable
    {
        /// <summary>
        /// The password for every container written here and the PIN that the carriers are given.
        /// </summary>
        private const string Pin = "12345678";
        /// <summary>
        /// A new folder name for each test instance: xUnit builds the class again for every test,
        /// so no test sees another's edited containers.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "keyformats-" + Guid.NewGuid().ToString("N"));
        private readonly Certificate cert;

        /// <summary>
        /// Writes user.cer and the three containers, then points the carriers at the folder. Tests
        /// that rewrite a container therefore change only their own copy.
        /// </summary>
        public KeyFormatsTests()
        {
            Directory.CreateDirectory(folder);
            KeyPair key = KeyMaker.NewKeyPair();
            cert = new Certificate(KeyMaker.NewCertificate(key, KeyFolderFixture.OU, KeyFolderFixture.CN, 7, DateTime.Now.AddDays(-1), DateTime.Now.AddYears(1)));
            File.WriteAllBytes(Path.Combine(folder, "user.cer"), cert.getEncoded());
            // The same encrypted key bytes go into both .dat and .zs2.
            byte[] epki = Pkcs5(key.Pkcs8);
            File.WriteAllBytes(Path.Combine(folder, "key.dat"), epki);
            // The key identifier as uppercase hex ASCII with no separators; BitConverter.ToString
            // gives "AB-CD", and Replace turns it into "ABCD".
            byte[] kid = Encoding.ASCII.GetBytes(BitConverter.ToString(cert.getSubjectKeyIdentifier()).Replace("-", ""));
            // The .zs2 layout written here is a two-byte header, then the Int32 length of the
            // encrypted key and the key itself, then the Int32 length of the identifier and the
            // identifier itself. BinaryWriter writes the lengths little-endian.
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(folder, "key.zs2"))))
            {
                w.Write(new byte[] { 0x51, 0x4c });
                w.Write(epki.Length);
                w.Write(epki);
                w.Write(kid.Length);
                w.Write(kid);
            }
            File.WriteAllBytes(Path.Combine(folder, "key.jks"), Jks(key.Pkcs8, cert.getEncoded()));
            // Set last, after all the files exist, so a device list built from this folder sees
            // all four files.
            Support.PFXFolderPath = folder;
        }

        /// <summary>
        /// Removes the folder and every container in it, including any rewritten by a password
        /// change.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>EncryptedPrivateKeyInfo under PBES2 (HMAC GOST 34.311, GOST 28147 CFB), as .dat and .zs2 hold it.</summary>
        private static byte[] Pkcs5(byte[] pkcs8)
        {
            // A 16-byte all-zero salt and 1000 iterations. The last two OIDs pick the HMAC and the
            // cipher named in the summary.
            PasswordBasedAlg pbe = new CryptolibAlgFactory().getPasswordBasedAlg(Pin, "1.2.840.113549.1.5.13", new byte[16], 1000,
                "1.2.804.2.1.1.1.1.1.2", "1.2.804.2.1.1.1.1.1.1.3");
            // The output has the same length as the input: the CFB mode used here adds no padding.
            byte[] enc = new byte[pkcs8.Length];
            pbe.getEncryptor().encryptFinal(pkcs8, 0, pkcs8.Length, enc, 0);
            // Wraps the result as an EncryptedPrivateKeyInfo, with the algorithm OID and
            // parameters followed by the ciphertext.
            return Der(pbe.getOid(), pbe.getParams(), enc);
        }

        /// <summary>
        /// Encodes SEQUENCE { SEQUENCE { oid, params }, OCTET STRING octets }. The PKCS#5 output
        /// and the JKS protected key both use this shape.
        /// </summary>
        private static byte[] Der(string oid, byte[] prms, byte[] octets)
        {
            DerEncoder der = new DerEncoder();
            der.SeqBegin();
            der.SeqBegin();
            der.addOid(oid);
            der.addDerParams(prms);
            der.SeqEnd();
            der.addOctets(octets);
            der.SeqEnd();
            return der.getEncoded();
        }

        /// <summary>
        /// SHA-1 over the parts joined in order. The JKS writer below uses it for its key stream
        /// and its digests.
        /// </summary>
        private static byte[] Sha1(params byte[][] parts)
        {
            using (MemoryStream ms = new MemoryStream())
            using (SHA1 sha = SHA1.Create())
            {
                foreach (byte[] p in parts)
                    ms.Write(p, 0, p.Length);
                return sha.ComputeHash(ms.ToArray());
            }
        }

        /// <summary>A Java key store (version 2) of one private key entry "key" with its certificate.</summary>
        private static byte[] Jks(byte[] pkcs8, byte[] rawCert)
        {
            // psw is the password as big-endian UTF-16. stream starts as 20 zero bytes, which is
            // also the salt left at the front of prot. prot holds salt (20 bytes), the XORed key,
            // then a 20-byte check digest.
            byte[] psw = Encoding.BigEndianUnicode.GetBytes(Pin), stream = new byte[20], prot = new byte[pkcs8.Length + 40];
            // The key stream is made in 20-byte blocks, each the SHA-1 of the password and the
            // previous block. For a 50-byte key, new blocks are made at i = 0, 20 and 40.
            for (int i = 0; i < pkcs8.Length; i++)
            {
                if (i % 20 == 0)
                    stream = Sha1(psw, stream);
                prot[20 + i] = (byte)(pkcs8[i] ^ stream[i % 20]);
            }
            // The check digest is the SHA-1 of the password and the plain key, so a reader can
            // tell a wrong password.
            Sha1(psw, pkcs8).CopyTo(prot, 20 + pkcs8.Length);
            MemoryStream ms = new MemoryStream();
            // Helpers for the JKS stream: i32 writes big-endian, blob writes a length prefix and
            // then the bytes, and utf writes a two-byte length and then the text. utf uses the
            // character count as the byte count, which matches only for ASCII names such as "key"
            // and "X.509".
            Action<int> i32 = v => ms.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
            Action<byte[]> blob = b => { i32(b.Length); ms.Write(b, 0, b.Length); };
            Action<string> utf = s => { ms.WriteByte(0); ms.WriteByte((byte)s.Length); ms.Write(Encoding.UTF8.GetBytes(s), 0, s.Length); };
            // Magic number, format version 2, one entry.
            i32(unchecked((int)0xFEEDFEED)); i32(2); i32(1);
            // Entry tag 1 (private key), alias "key", and an 8-byte timestamp left at zero.
            i32(1); utf("key"); ms.Write(new byte[8], 0, 8);
            // The protected key as an EncryptedPrivateKeyInfo whose parameters are DER NULL (05
            // 00).
            blob(Der("1.3.6.1.4.1.42.2.17.1.1", new byte[] { 5, 0 }, prot));
            // A chain of one certificate, with its type and DER bytes.
            i32(1); utf("X.509"); blob(rawCert);
            // The store's integrity digest: SHA-1 of the password, a fixed phrase, and every byte
            // written so far.
            ms.Write(Sha1(psw, Encoding.UTF8.GetBytes("Mighty Aphrodite"), ms.ToArray()), 0, 20);
            return ms.ToArray();
        }

        /// <summary>KeyStoreFactory.openKeyFile, as the carriers call it (the factory is internal to ElveRel).</summary>
        private static KeyStore Open(string path)
        {
            // Loaded by name through reflection, since the type can't be named from this assembly.
            Type t = typeof(CDevice).Assembly.GetType("BridaVia.KeyStores.KeyStoreFactory");
            try
            {
                // The factory is built with the international algorithm factory and given only the
                // path, so it must detect the format from the file itself.
                return (KeyStore)t.GetMethod("openKeyFile").Invoke(Activator.CreateInstance(t, new InternationalAlgFactory()), new object[] { path });
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the reflection wrapper so Assert.Throws sees the store's own exception
                // types.
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Returns the listed device with that name, or null when the carriers don't list it.
        /// </summary>
        private CDevice Device(string name)
        {
            string strError;
            return CDevice.GetDevicesList(out strError).Find(d => d.DeviceName == name);
        }

        /// <summary>
        /// Each container format must give the same certificate, refuse a wrong PIN with code 2,
        /// and produce a signature that verifies back to the content.
        /// </summary>
        [Theory]
        [InlineData("key.dat")]
        [InlineData("key.jks")]
        [InlineData("key.zs2")]
        public void ContainerListsItsCertificateAndSigns(string name)
        {
            CDevice dev = Device(name);
            Assert.NotNull(dev);
            List<Certificate> lst;
            string strError;
            Assert.Equal(0, CryptoServicePFX.GetCertificateList(dev, Pin, out lst, out strError));
            Assert.True(Assert.Single(lst).isEqualTo(cert), strError);
            Assert.Equal(2, CryptoServicePFX.GetCertificateList(dev, "87654321", out lst, out strError));
            Assert.Equal("PIN код невірний", strError);

            byte[] rawContent = Encoding.UTF8.GetBytes("Платіжне доручення №16");
            // Unlike the call in ElveRelTests, this overload takes the certificate, PIN and device
            // directly, with no earlier Init.
            byte[] rawSign = CryptoServicePFX.SignData(cert, Pin, dev, rawContent, out strError, false);
            Assert.Equal(string.Empty, strError);
            byte[] rawData = null;
            Assert.True(CryptoService.SignVerify(rawSign, ref rawData, out strError), strError);
            Assert.Equal(rawContent, rawData);
        }

        /// <summary>
        /// Copies without an extension leave the factory only the content to decide by; the store
        /// type name must match the original extension, for example "KeyStoreJKS".
        /// </summary>
        [Fact]
        public void FactoryProbesTheFormatOfAFileWithoutExtension()
        {
            foreach (string ext in new[] { "dat", "jks", "zs2" })
            {
                string path = Path.Combine(folder, "key-" + ext);
                // The copies go into the per-test folder, so Dispose removes them.
                File.Copy(Path.Combine(folder, "key." + ext), path);
                Assert.Equal("KeyStore" + ext.ToUpper(), Open(path).GetType().Name);
            }
            List<Certificate> lst;
            string strError;
            // A device built by hand with only a path and slot 0 still lists the certificate from
            // the file with no extension.
            Assert.Equal(0, CryptoServicePFX.GetCertificateList(new CDevice { DevicePath = Path.Combine(folder, "key-dat"), UsbSlot = 0 }, Pin, out lst, out strError));
            Assert.True(Assert.Single(lst).isEqualTo(cert));
        }

        [Fact]
        public void OversizeOrUnreadableFileIsNotFound()
        {
            string big = Path.Combine(folder, "big.jks"), junk = Path.Combine(folder, "junk.dat");
            // A sparse file of 5120001 bytes stands for one too large to read, while the junk file
            // is small but matches no format.
            using (FileStream fs = File.Create(big))
                fs.SetLength(5120001);
            File.WriteAllBytes(junk, Encoding.ASCII.GetBytes("0 not a key container"));
            // The two refusals share one exception type and differ only by message.
            Assert.Equal("oversize", Assert.Throws<KeyStoreNotFoundException>(() => Open(big)).Message);
            Assert.Equal("unrecognized", Assert.Throws<KeyStoreNotFoundException>(() => Open(junk)).Message);
        }

        /// <summary>
        /// Each store type, built directly with a wildcard mask, loads the matching file and names
        /// the slot after it.
        /// </summary>
        [Theory]
        [InlineData("dat")]
        [InlineData("jks")]
        [InlineData("zs2")]
        public void BareMaskLoadsTheMatchingFilesOfTheCurrentFolder(string ext)
        {
            // The name is unique, so files left in the current directory by other runs can't match
            // the mask.
            string name = "keyformats-" + Guid.NewGuid().ToString("N");
            // A relative path, so the copy goes into the process's current directory, which is
            // where a bare mask is resolved.
            File.Copy(Path.Combine(folder, "key." + ext), name + "." + ext);
            try
            {
                Type t = typeof(CDevice).Assembly.GetType("BridaVia.KeyStores.KeyStore" + ext.ToUpper());
                // The mask "name*.ext" is passed where a path would be, together with the
                // algorithm factory.
                KeyStore store = (KeyStore)Activator.CreateInstance(t, name + "*." + ext, new InternationalAlgFactory());
                Assert.Single(store.enumSlots(false));
                // The slot description is the file name without its extension.
                Assert.Equal(name, store.getSlotInfo(0).description);
            }
            finally
            {
                // Removed in finally because the current directory outlives the per-test folder.
                File.Delete(name + "." + ext);
            }
        }

        /// <summary>
        /// A password change must rewrite the .dat and .zs2 files, so that the carriers reading
        /// from disk need the new PIN.
        /// </summary>
        [Theory]
        [InlineData("key.dat")]
        [InlineData("key.zs2")]
        public void ChangedPasswordOpensTheRewrittenContainer(string name)
        {
            string path = Path.Combine(folder, name);
            KeyStore store = Open(path);
            // The old password is checked before anything changes; a wrong one throws and leaves
            // the container as it was.
            Assert.Throws<KeyStoreInvalidPasswordException>(() => store.changePassword(0, "87654321", "new-pin-1"));
            store.changePassword(0, Pin, "new-pin-1");
            store.login(0, "new-pin-1");
            store.getPrivateKey(0, cert);
            store.logout(0);
            // updateSlot is called through reflection because it isn't declared on the KeyStore
            // type used here. After it, the login below must work against the rewritten slot.
            store.GetType().GetMethod("updateSlot").Invoke(store, new object[] { 0 });
            store.login(0, "new-pin-1");
            // The key opened with the new password still matches the certificate's public key.
            Assert.Equal(cert.getPublicKeyInfo(), store.getPrivateKey(0, cert).getPublicKeyInfo());
            store.logout(0);

            CDevice dev = Device(name);
            List<Certificate> lst;
            string strError;
            // A fresh listing from disk refuses the old PIN and accepts the new one.
            Assert.Equal(2, CryptoServicePFX.GetCertificateList(dev, Pin, out lst, out strError));
            Assert.Equal(0, CryptoServicePFX.GetCertificateList(dev, "new-pin-1", out lst, out strError));
            Assert.True(Assert.Single(lst).isEqualTo(cert));
        }
    }
}
