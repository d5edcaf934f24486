/*
 * Drives the FrmLogin dialog in-process. The tests set control values by name, click its buttons,
 * and read back the device and certificate lists and what it hands to its handlers. Show gives a
 * dialog the PIN and key folder as the session form would. The device list comes from that folder,
 * and choosing a device fills the certificate list. Two tests read the user's settings or swap a
 * static card object through reflection, and they restore or reread that state themselves.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using BITUserAuthentication;
using BridaVia;
using BridaVia.StandIn;
using ElveRel;
using ElveRel.TokenCommon;
using ElveRel.Token318;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The login dialog shown under Xvfb as FrmRfsSession opens it (uk-UA, PIN, handlers, key folder). Paths that
    /// open frmPIN are modal and are left to a run by hand; message boxes are closed by a timer.
    /// </summary>
    [Collection("KeyFolder")]
    public class LoginTests
    {
        /// <summary>
        /// The shared key-folder fixture; the collection keeps these tests from running alongside
        /// other classes that change the carriers' static folder.
        /// </summary>
        private readonly KeyFolderFixture fx;

        public LoginTests(KeyFolderFixture fixture) { fx = fixture; }

        /// <summary>
        /// Looks only among the form's direct child controls by name; a missing name gives null.
        /// </summary>
        private static T Ctl<T>(Form f, string strName) where T : Control { return (T)f.Controls[strName]; }

        /// <summary>
        /// The device combo holds CDevice objects; their names are what the tests compare.
        /// </summary>
        private static string[] Devices(Form f)
        {
            return Ctl<ComboBox>(f, "cmbNKICards").Items.Cast<CDevice>().Select(d => d.DeviceName).ToArray();
        }

        /// <summary>
        /// The text the certificate combo shows: CN, then " до ", then the expiry date as
        /// dd.MM.yyyy.
        /// </summary>
        private static string CertText(byte[] rawCert)
        {
            return KeyFolderFixture.CN + " до " + new Certificate(rawCert).getNotAfter().ToString("dd.MM.yyyy");
        }

        /// <summary>
        /// Sets the PIN and folder and calls SetPFXFolder before the form is shown, so the device
        /// and certificate lists are filled by the time a test reads them.
        /// </summary>
        private FrmLogin Show(FrmLogin f, string strFolder)
        {
            f.CardPin = fx.Pin;
            f.PFXFolderPath = strFolder;
            f.SetPFXFolder(strFolder);
            f.Show();
            return f;
        }

        /// <summary>
        /// The login handler receives the chosen slot, media type, certificate, device name, PIN
        /// and the typed credentials. Its result decides how the dialog closes.
        /// </summary>
        [Fact]
        public void OkWithKeyFolderCertificateCallsLoginHandler()
        {
            bool bLoginOk = false;
            object[] args = null;
            Certificate certPassed = null;
            // The lambda records the arguments, so the test can compare them after OK; bLoginOk is
            // read on each call, so flipping it changes the next click's result.
            LoginDelegate dltLogin = (int nSlot, TokenMediaType type, Certificate cert, string strDev, string strPin,
                string strLogin, string strPwd, out string strMsg) =>
            {
                args = new object[] { nSlot, type, strDev, strPin, strLogin, strPwd };
                certPassed = cert;
                strMsg = string.Empty;
                return bLoginOk;
            };
            FrmLogin frm = new FrmLogin("uk-UA");
            // The login handler is the fifth argument; the others stay null because this test
            // needs none of them.
            frm.LoginEventsInit(null, null, null, null, dltLogin, null);
            using (FrmLogin f = Show(frm, fx.Folder))
            {
                Assert.Equal("Скасувати", Ctl<Button>(f, "btnCancel").Text);
                Assert.Equal(new[] { "user.pfx" }, Devices(f));
                Assert.Equal(CertText(fx.Cert.getEncoded()), Ctl<ComboBox>(f, "cmbCert").Text);
                Ctl<TextBox>(f, "txtLogin").Text = "petro";
                Ctl<TextBox>(f, "txtPwd").Text = "secret";

                // A handler that fails without text closes the dialog with Cancel.
                Ctl<Button>(f, "btnOK").PerformClick();
                // With bLoginOk still false and an empty message, the dialog ends with Cancel.
                Assert.Equal(DialogResult.Cancel, f.DialogResult);

                bLoginOk = true;
                Ctl<Button>(f, "btnOK").PerformClick();
                Assert.Equal(DialogResult.OK, f.DialogResult);
                CDevice dev = (CDevice)Ctl<ComboBox>(f, "cmbNKICards").SelectedItem;
                // The handler receives TokenMediaType.PFX even though the carrier lists the device
                // as PFXprog.
                Assert.Equal(new object[] { dev.UsbSlot, TokenMediaType.PFX, "user.pfx", fx.Pin, "petro", "secret" }, args);
                Assert.Equal(fx.Cert.getEncoded(), certPassed.getEncoded());
                Assert.Equal("petro", f.strLoginName);
            }
        }

        /// <summary>
        /// Closing the dialog must write the typed login to the user's settings, and a new dialog
        /// must show it.
        /// </summary>
        [Fact]
        public void LoginNameIsRememberedForNextTime()
        {
            // A random name, so a value left by an earlier run can't make the test pass.
            string strName = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (FrmLogin f = Show(new FrmLogin("uk-UA"), fx.Folder))
            {
                Ctl<TextBox>(f, "txtLogin").Text = strName;
                // Close is what saves the name; the form is disposed only after that.
                f.Close();
            }
            // Read back from the user's settings file, so the name must have been saved there.
            ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(FrmLogin).Assembly
                .GetType("BITUserAuthentication.Properties.Settings").GetProperty("Default").GetValue(null);
            // Reload drops the values held in memory, so the assertion reads what was written to
            // the file.
            settings.Reload();
            Assert.Equal(strName, settings["LoginName"]);
            using (FrmLogin f = Show(new FrmLogin("uk-UA"), fx.Folder))
                Assert.Equal(strName, Ctl<TextBox>(f, "txtLogin").Text);
        }

        /// <summary>
        /// A default device and serial number pick b.pfx and its second certificate ahead of the
        /// first listed entry. Changing the folder lists the other folder's devices.
        /// </summary>
        [Fact]
        public void DefaultDeviceAndCertificateArePreselectedAndOtherFolderRefreshesDevices()
        {
            // a.pfx: the fixture's container; b.pfx: one key with two certificates, the later-expiring listed first.
            string strFolder = Path.Combine(Path.GetTempPath(), "keys-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            File.Copy(fx.FilePath, Path.Combine(strFolder, "a.pfx"));
            KeyPair key = KeyMaker.NewKeyPair();
            byte[] rawLater = KeyMaker.NewCertificate(key, KeyFolderFixture.OU, KeyFolderFixture.CN, 7, DateTime.Now.AddDays(-1), DateTime.Now.AddYears(2));
            byte[] rawDefault = KeyMaker.NewCertificate(key, KeyFolderFixture.OU, KeyFolderFixture.CN, 8, DateTime.Now.AddDays(-1), DateTime.Now.AddYears(1));
            // Both certificates go into one container for the same key, with rawLater listed
            // first.
            KeyMaker.WritePkcs12(Path.Combine(strFolder, "b.pfx"), fx.Pin, key, rawLater, "key", rawDefault);

            FrmLogin frm = new FrmLogin("uk-UA");
            // The default device is matched by name within the listed PFX devices; the slot number
            // given is 0.
            frm.DefaultDev = new CDevice(0, TokenMediaType.PFX, "b.pfx");
            // The serial number, not the position, chooses rawDefault in the certificate combo.
            frm.DefaultCertSN = new X509Certificate(rawDefault).GetSerialNumberString();
            using (FrmLogin f = Show(frm, strFolder))
            {
                Assert.Equal(new[] { "a.pfx", "b.pfx" }, Devices(f));
                Assert.Equal("b.pfx", Ctl<ComboBox>(f, "cmbNKICards").Text);
                Assert.Equal(2, Ctl<ComboBox>(f, "cmbCert").Items.Count);
                Assert.Equal(CertText(rawDefault), Ctl<ComboBox>(f, "cmbCert").Text);

                // Switching folders replaces the device list and selects the new folder's
                // certificate.
                f.SetPFXFolder(fx.Folder);
                Assert.Equal(new[] { "user.pfx" }, Devices(f));
                Assert.Equal(CertText(fx.Cert.getEncoded()), Ctl<ComboBox>(f, "cmbCert").Text);
            }
            // Not inside a finally, so a failed assertion above leaves this temporary folder
            // behind.
            Directory.Delete(strFolder, true);
        }

        /// <summary>
        /// A card object that yields no certificate is put in place while the device list
        /// refreshes. Choosing its reader must empty the certificate list.
        /// </summary>
        [Fact]
        public void CardWithoutCertificateLeavesCertificateListEmpty()
        {
            // The project's demo 318 card (NKICadrDemo), a reader whose card yields no certificate, during the refresh.
            FieldInfo fiCard = typeof(NKICard).GetField("cNKICard", BindingFlags.Static | BindingFlags.NonPublic);
            // The static card field is saved so that the finally below can put it back for other
            // tests.
            object cardOld = fiCard.GetValue(NKICard.Instance);
            using (FrmLogin f = Show(new FrmLogin("uk-UA"), fx.Folder))
            {
                ComboBox cmbDev = Ctl<ComboBox>(f, "cmbNKICards");
                // The field is static, so SetValue takes null as the target.
                fiCard.SetValue(null, new NKICadrDemo(string.Empty, string.Empty));
                // The refresh may show message boxes; the helper closes them so the click can
                // return.
                try { MileRoTests.ClosingMessageBoxes(f, () => Ctl<Button>(f, "btnRefreshDeviceList").PerformClick()); }
                finally { fiCard.SetValue(null, cardOld); }
                // The card's reader is listed first, ahead of the key-folder device.
                Assert.Equal(new[] { "ISC Reader 378 0", "user.pfx" }, Devices(f));

                cmbDev.SelectedIndex = 1;
                Assert.Equal(CertText(fx.Cert.getEncoded()), Ctl<ComboBox>(f, "cmbCert").Text);
                // Choosing the reader can show a message box, so the selection change runs under
                // the closing helper too.
                MileRoTests.ClosingMessageBoxes(f, () => cmbDev.SelectedIndex = 0);
                Assert.Empty(Ctl<ComboBox>(f, "cmbCert").Items);
            }
        }

        /// <summary>
        /// A dialog given a certificate at construction lists only the demo device and that
        /// certificate. Its RM button passes the certificate's OU to the fourth handler.
        /// </summary>
        [Fact]
        public void DemoModeListsDemoDeviceAndRmPassesCertificateOU()
        {
            string strIdent = null;
            // Show is bypassed, so no PIN or key folder is set; the lists come from the
            // certificate alone.
            FrmLogin frm = new FrmLogin("uk-UA", fx.Cert);
            // The fourth handler receives the OU as a string when RM is clicked.
            frm.LoginEventsInit(null, null, null, ou => strIdent = ou, null, null);
            frm.Show();
            using (FrmLogin f = frm)
            {
                Assert.Equal(new[] { "Demo Token 1" }, Devices(f));
                Assert.Equal(new[] { CertText(fx.Cert.getEncoded()) },
                    Ctl<ComboBox>(f, "cmbCert").Items.Cast<CertificateWithAttribute>().Select(c => c.CN).ToArray());
                Assert.Equal(KeyFolderFixture.OU, Ctl<TextBox>(f, "txtBxRM").Text);
                // Clicking RM passes the text that the RM box shows, which is the certificate's
                // OU.
                Ctl<Button>(f, "btnRM").PerformClick();
                Assert.Equal(KeyFolderFixture.OU, strIdent);
            }
        }
    }
}
