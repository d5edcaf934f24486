/*
 * Tests CSecure's packing of objects into encrypted, compressed and optionally signed byte arrays,
 * and the cCryptor cipher beneath it. PackMsg and PackSignMsg are checked against their Extract
 * counterparts using both Key and WrongKey. Failing paths are observed through the static
 * evtProcessError event, which CatchErrors subscribes to for the length of one action only. The
 * signing test needs the PFX key of the shared KeyFolder fixture, which is why the class joins
 * that collection.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using ElveRel;
using ElveRel.TokenCommon;
using Secure;
using Xunit;

namespace Security.Tests
{
    [Collection("KeyFolder")]
    public class SecureTests
    {
        /// <summary>
        /// Key holds the bytes 1 to 32 and WrongKey holds 2 to 33, so both are 32 bytes long and
        /// differ at every position.
        /// </summary>
        private static readonly byte[] Key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        private static readonly byte[] WrongKey = Enumerable.Range(2, 32).Select(i => (byte)i).ToArray();
        /// <summary>
        /// A mix of string, decimal and DateTime, which Assert.Equal compares element by element
        /// after unpacking.
        /// </summary>
        private static readonly object[] Obj = { "Гарантія №7", 1500.25m, new DateTime(2026, 12, 1) };

        private readonly KeyFolderFixture fx;

        public SecureTests(KeyFolderFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>Runs the action and gives back the texts that CSecure.evtProcessError raised meanwhile.</summary>
        private static string CatchErrors(Action action)
        {
            StringBuilder sb = new StringBuilder();
            // Each raised text becomes one line. The handler is removed in finally, so an action
            // that throws does not leave it subscribed to the static event.
            Secure.ProcessErrorDelegate handler = s => sb.AppendLine(s);
            CSecure.evtProcessError += handler;
            try { action(); }
            finally { CSecure.evtProcessError -= handler; }
            return sb.ToString();
        }

        [Fact]
        public void PackedMessageOpensOnlyWithItsKey()
        {
            byte[] rawPack = CSecure.PackMsg(Obj, Key);
            Assert.Equal(Obj, (object[])CSecure.ExtractMsg(rawPack, Key));
            // Preset to 1 so that Assert.Null proves the call ran and returned null.
            object objWrong = 1;
            Assert.NotEqual(string.Empty, CatchErrors(() => objWrong = CSecure.ExtractMsg(rawPack, WrongKey)));
            Assert.Null(objWrong);
            // a type that no message carries is not deserialised
            objWrong = 1;
            // The same items inside an ArrayList are refused on extraction with an "is not
            // allowed" error, while the object[] above passes.
            Assert.Contains("is not allowed", CatchErrors(() => objWrong = CSecure.ExtractMsg(CSecure.PackMsg(new System.Collections.ArrayList(Obj), Key), Key)));
            Assert.Null(objWrong);
        }

        [Fact]
        public void SignedPackGivesBackObjectSignatureAndSigner()
        {
            ElveRelTests.InitPfx(fx);
            // Selects the PFX token media for signing, after InitPfx has loaded the fixture's key.
            CSecure.tMediaType = TokenMediaType.ePFX;
            string strError;
            byte[] rawPack = CSecure.PackSignMsg(Obj, Key, out strError);
            Assert.Equal(string.Empty, strError);

            byte[] rawSign, rawMsg, rawData = null;
            // Every extraction overload must return the same object. rawSign receives the
            // signature and rawMsg the signed bytes, which SignVerify must give back from the
            // signature.
            Assert.Equal(Obj, (object[])CSecure.ExtractSignMsg(rawPack, out rawSign, out rawMsg, Key));
            Assert.Equal(rawMsg, CryptoService.SignVerify(rawSign));
            Assert.Equal(Obj, (object[])CSecure.ExtractSignMsg(rawPack, out rawSign, out rawData, Key, out strError));
            BridaVia.Certificate certSigner;
            Assert.Equal(Obj, (object[])CSecure.ExtractSignMsgWithSignerCert(rawPack, out rawSign, out rawMsg, Key, out certSigner, out strError));
            // The signer certificate taken from the pack must be the fixture's certificate.
            Assert.True(certSigner.isEqualTo(fx.Cert));

            // a signature that fails verification is refused before anything is deserialised
            rawSign[rawSign.Length - 10] ^= 1;
            object objBad = 1;
            // The altered signature is wrapped again with Key, so decryption succeeds and the
            // failure comes from verification, reported through the event with the method's
            // prefix.
            string strErrors = CatchErrors(() => objBad = CSecure.ExtractSignMsg(CSecure.objEncryptAndCompress(rawSign, Key), out rawSign, out rawMsg, Key));
            Assert.Null(objBad);
            Assert.Contains("Secure.ExtractSignMsg : ", strErrors);
        }

        [Fact]
        public void CompressionAndSerializationRoundTrip()
        {
            BinaryFormatter bf = new BinaryFormatter();
            Assert.Equal(Obj, (object[])CSecure.Decompress(bf, CSecure.Compress(bf, Obj)));
            // A null object gives null instead of a compressed array, and the last assert expects
            // three arbitrary bytes to deserialize to null as well.
            Assert.Null(CSecure.Compress(bf, null));
            Assert.Equal(Obj, (object[])CSecure.DeserializeObj(CSecure.SerializeObj(Obj)));
            Assert.Null(CSecure.DeserializeObj(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void EncryptAndCompressIsUndoneByDecryptAndGunzip()
        {
            // Fifty repeats of one phrase make input that gzip can shrink.
            byte[] rawInput = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("рядок виписки;", 50)));
            string strError;
            // Decrypting the output yields a gzip stream, which shows the order of steps:
            // compression first, then encryption.
            byte[] rawGz = cCryptor.Decrypt(CSecure.EncryptAndCompress(rawInput, Key), Key, out strError);
            using (GZipStream gz = new GZipStream(new MemoryStream(rawGz), CompressionMode.Decompress))
            using (MemoryStream ms = new MemoryStream())
            {
                gz.CopyTo(ms);
                Assert.Equal(rawInput, ms.ToArray());
            }
        }

        [Fact]
        public void CompareHashMatchesOnlyEqualBytes()
        {
            Assert.True(CSecure.CompareHash(new byte[] { 1, 2, 3 }, new byte[] { 1, 2, 3 }));
            Assert.False(CSecure.CompareHash(new byte[] { 1, 2, 3 }, new byte[] { 1, 2, 4 }));
            // Arrays of different length do not match, and neither does a null array.
            Assert.False(CSecure.CompareHash(new byte[] { 1, 2, 3 }, new byte[] { 1, 2 }));
            Assert.False(CSecure.CompareHash(null, new byte[] { 1 }));
        }

        [Fact]
        public void CryptorRoundTripKeepsLength()
        {
            byte[] rawPlain = Encoding.UTF8.GetBytes("сесійний пакет 123");
            string strError;
            byte[] rawEnc = cCryptor.Encrypt(rawPlain, Key, out strError);
            // The ciphertext has exactly the plaintext's length, so no padding, header or IV is
            // added to the bytes.
            Assert.Equal(rawPlain.Length, rawEnc.Length);
            Assert.NotEqual(rawPlain, rawEnc);
            Assert.Equal(rawPlain, cCryptor.Decrypt(rawEnc, Key, out strError));
            // A wrong key yields different bytes rather than an error.
            Assert.NotEqual(rawPlain, cCryptor.Decrypt(rawEnc, WrongKey, out strError));
            // A five-byte key is rejected: Encrypt returns null and fills strError.
            Assert.Null(cCryptor.Encrypt(rawPlain, new byte[5], out strError));
            Assert.NotEqual(string.Empty, strError);
        }
    }
}
