/*
 * Checks the key-folder carrier against a PKCS#12 container made by the shared fixture. It covers
 * listing the device, PIN checks, signing and verifying, recovering a session key, key-usage
 * rules, enveloping and choosing the key-exchange schema. Several tests first call InitPfx.
 * CryptoServicePFX keeps the device and certificate chosen there, and the later calls that take no
 * device (SignData, GenerateSessionKeyB) depend on that state. The class shares the "KeyFolder"
 * collection with the other test classes, so they never change Support.PFXFolderPath at the same
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BridaVia;
using BridaVia.StandIn;
using ElveRel;
using ElveRel.TokenCommon;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The collection hands every test the same KeyFolderFixture instance and runs these tests one
    /// after another with the other classes in the collection.
    /// </summary>
    [Collection("KeyFolder")]
    public class ElveRelTests
    {
        private readonly KeyFolderFixture fx;

        /// <summary>
        /// xUnit passes in the collection's single fixture, so the container on disk is built once
        /// for all the tests here.
        /// </summary>
        public ElveRelTests(KeyFolderFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>The key folder's carrier as the program lists it, set up as the login dialog does.</summary>
        internal static CDevice InitPfx(KeyFolderFixture fx)
        {
            // The carriers read the folder from this static, so it has to be set before the device
            // list is built.
            Support.PFXFolderPath = fx.Folder;
            string strError;
            // The fixture's folder holds exactly one container, so element 0 is user.pfx.
            CDevice dev = CDevice.GetDevicesListPFX(out strError)[0];
            // Init is what later calls without a device (SignData, GenerateSessionKeyB) rely on; a
            // failure reports the carrier's own error text.
            Assert.True(CryptoServicePFX.Init(dev, fx.Cert, fx.Pin, out strError), strError);
            return dev;
        }

        /// <summary>
        /// Plain first-match search. It returns the start offset of part in data, or -1 if part is
        /// absent. For data {1,2,3,4} and part {3,4}, the loop stops at i = 2. An empty part
        /// matches at 0.
        /// </summary>
        private static int IndexOf(byte[] data, byte[] part)
        {
            for (int i = 0; i + part.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < part.Length && data[i + j] == part[j])
                    j++;
                if (j == part.Length)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// GetDevicesList must add the key-folder container to the device list, and a missing
        /// folder must give an empty list together with the folder-missing message.
        /// </summary>
        [Fact]
        public void CarrierListGivesOneKeyFolderDevicePerSlot()
        {
            Support.PFXFolderPath = fx.Folder;
            string strError;
            List<CDevice> lst = CDevice.GetDevicesList(out strError);
            Assert.Equal(string.Empty, strError);
            CDevice dev = Assert.Single(lst);
            Assert.Equal(TokenMediaType.PFXprog, dev.DeviceType);
            Assert.Equal(fx.FilePath, dev.DevicePath);
            Assert.Equal("user.pfx", dev.DeviceName);

            // A subfolder that doesn't exist stands for a key folder that is gone.
            Support.PFXFolderPath = Path.Combine(fx.Folder, "none");
            Assert.Empty(CDevice.GetDevicesList(out strError));
            Assert.Equal("Каталог ключів та сертифікатів - відсутній", strError);
        }

        [Fact]
        public void KeyFolderCertificateListNeedsTheRightPin()
        {
            Support.PFXFolderPath = fx.Folder;
            string strError;
            CDevice dev = CDevice.GetDevicesListPFX(out strError)[0];
            List<Certificate> lst;
            Assert.Equal(0, CryptoServicePFX.GetCertificateList(dev, fx.Pin, out lst, out strError));
            Assert.True(Assert.Single(lst).isEqualTo(fx.Cert));
            // Return code 2 covers both a wrong PIN and an empty PIN; the message tells them
            // apart.
            Assert.Equal(2, CryptoServicePFX.GetCertificateList(dev, "87654321", out lst, out strError));
            Assert.Equal("PIN код невірний", strError);
            Assert.Equal(2, CryptoServicePFX.GetCertificateList(dev, "", out lst, out strError));
            Assert.Equal("Не вказано PIN-код", strError);
            // A device whose file doesn't exist gives code 1 and an empty list, not an exception.
            CDevice devMissing = new CDevice(0, TokenMediaType.PFXprog, "lost.pfx") { DevicePath = Path.Combine(fx.Folder, "lost.pfx") };
            Assert.Equal(1, CryptoServicePFX.GetCertificateList(devMissing, fx.Pin, out lst, out strError));
            Assert.Empty(lst);

            // Init reports a wrong PIN with its own wording, different from GetCertificateList.
            Assert.False(CryptoServicePFX.Init(dev, fx.Cert, "87654321", out strError));
            Assert.Equal("Невірний PIN", strError);
        }

        [Fact]
        public void KeyFolderSignatureVerifiesAndNamesItsSigner()
        {
            // SignData below takes no device or PIN, so it signs with the container opened here.
            InitPfx(fx);
            byte[] rawContent = Encoding.UTF8.GetBytes("Платіжне доручення №15");
            string strError;
            byte[] rawSign = CryptoServicePFX.SignData(rawContent, out strError);
            Assert.Equal(string.Empty, strError);

            // rawData starts as null and is filled by SignVerify with the content held inside the
            // signature.
            byte[] rawData = null;
            string strResult;
            // On success strResult names the signer as OU, then CN; Trim drops surrounding spaces.
            Assert.True(CryptoService.SignVerify(rawSign, ref rawData, out strResult), strResult);
            Assert.Equal(rawContent, rawData);
            Assert.Equal(KeyFolderFixture.OU + " " + KeyFolderFixture.CN, strResult.Trim());

            // The signature carries the content, so flipping one bit of it inside rawSign must
            // break verification. IndexOf returning -1 would make this line throw.
            rawSign[IndexOf(rawSign, rawContent)] ^= 1;
            Assert.False(CryptoService.SignVerify(rawSign, ref rawData, out strResult));
            Assert.Contains("VFS_INVALID " + KeyFolderFixture.OU + " " + KeyFolderFixture.CN, strResult);
        }

        [Fact]
        public void SessionKeyOfTheSenderIsRecoveredByTheKeyFolder()
        {
            InitPfx(fx);
            byte[] rawMsg;
            // The sender side makes a key for the certificate and a message that only its private
            // key can open.
            byte[] rawKeyA = CryptoService.GenerateSessionKeyA(fx.Cert, out rawMsg);
            Assert.Equal(32, rawKeyA.Length);
            Assert.Equal(rawKeyA, CryptoServicePFX.GenerateSessionKeyB(rawMsg));
        }

        [Fact]
        public void TokenCarrierWithoutDeviceFailsWithItsMessage()
        {
            string strError;
            // Slot 0 with the key-folder type is refused as an unsupported device type.
            Assert.False(CryptoService.CheckPin(TokenMediaType.PFXprog, fx.Pin, 0, out strError));
            Assert.Equal("Тип пристрою не підтримується", strError);
            // A token type on slot 1 with nothing attached fails before any PIN is tried.
            Assert.False(CryptoService.CheckPin(TokenMediaType.Avtor318, fx.Pin, 1, out strError));
            Assert.Equal("Засіб КЗІ не підключено", strError);
            Assert.False(CryptoService.CheckPin(TokenMediaType.Avtor337chip, fx.Pin, 1, out strError));
            Assert.NotEqual(string.Empty, strError);
        }

        [Fact]
        public void CheckUsageAppliesOnlyTheAskedRules()
        {
            // the fixture's certificate: digital signature and key agreement
            Assert.True(CryptoServicePFX.CheckUsage(fx.Cert, 0x01, "1.2.804.2.1.1.1.1.3.1.1"));
            // With no OID given, only the usage mask is checked; 0x03 passes for the fixture's
            // certificate.
            Assert.True(CryptoServicePFX.CheckUsage(fx.Cert, 0x03, null));
            Assert.False(CryptoServicePFX.CheckUsage(fx.Cert, 0x04, null));
            Assert.False(CryptoServicePFX.CheckUsage(fx.Cert, 0x01, "1.2.840.10045"));
            // The CA certificate gets the CA usage set, so the mask results change: 0x05 passes
            // and 0x02 fails.
            KeyPair key = KeyMaker.NewKeyPair();
            Certificate certCa = new Certificate(KeyMaker.NewCertificate(key, "CA", "ЦСК", 2, DateTime.Now, DateTime.Now.AddYears(1), keyUsage: KeyMaker.KU_CA));
            Assert.True(CryptoServicePFX.CheckUsage(certCa, 0x05, null));
            Assert.False(CryptoServicePFX.CheckUsage(certCa, 0x02, null));
        }

        [Fact]
        public void EnvelopeIsAddressedToTheCertificate()
        {
            byte[] rawEnv = CryptoService.EncryptData(fx.Cert, Encoding.UTF8.GetBytes("таємно"));
            Assert.True(new CmsEnveloped(rawEnv).getRecipientIndex(fx.Cert.getEncoded()) >= 0);
        }

        [Fact]
        public void KeyExchangeSchemaFollowsMediaIssuerAndCurve()
        {
            const int ktri = (int)QRStruct.RecipientInfoType.RecipientInfo_ktri, kari = (int)QRStruct.RecipientInfoType.RecipientInfo_kari;
            // The Avtor318 media type chooses kari whatever the certificate's curve.
            Assert.Equal(kari, CryptoService.ChoiceSchemaByTargetCert(fx.Cert, TokenMediaType.Avtor318));
            // the fixture's key is on curve 6: its parameters match none of the kari patterns
            Assert.Equal(ktri, CryptoService.ChoiceSchemaByTargetCert(fx.Cert));
            // Both certificates use the same key on curve 4 and differ only in issuer name. The
            // issuer alone switches the result between kari and ktri.
            KeyPair key = KeyMaker.NewKeyPair(4);
            Assert.Equal(kari, CryptoService.ChoiceSchemaByTargetCert(new Certificate(KeyMaker.NewCertificate(key, "ARM", "Банк", 3, DateTime.Now, DateTime.Now.AddYears(1)))));
            Assert.Equal(ktri, CryptoService.ChoiceSchemaByTargetCert(new Certificate(KeyMaker.NewCertificate(key, "ARM", "ЦСК ПАТ \"Розрахунковий центр\"", 4, DateTime.Now, DateTime.Now.AddYears(1)))));
        }

        [Fact]
        public void PublicKeyIsReadFromCertificateOrNull()
        {
            // The key read from the DER certificate equals the one the Certificate object exposes.
            Assert.Equal(fx.Cert.getPublicKey(), CryptoService.GetPublicKeyFromCertificate(fx.Cert.getEncoded()));
            // A well-formed but tiny DER sequence that is not a certificate yields null instead of
            // an exception.
            Assert.Null(CryptoService.GetPublicKeyFromCertificate(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 }));
        }
    }
}
