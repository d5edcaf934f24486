/*
 * Signs data and recovers session keys with a private key held in a file key store, using the
 * BridaVia library. Init stores the chosen device, signing certificate and PIN in static fields
 * after a trial login. The short SignData overload, CheckPin() and GenerateSessionKeyB then read
 * that shared state, so they need a successful Init first. Each operation opens the key file
 * afresh from CDevice.DevicePath, logs in to CDevice.UsbSlot and logs out again, so no session
 * stays open between calls. GetCertificateList works only from its own arguments and lists the
 * signing certificates a slot can use, falling back to certificate files in the key folder.
 */
using System;
using System.Collections.Generic;
using BridaVia;
using System.Security.Cryptography.X509Certificates;
using BridaVia.KeyStores;
using BridaVia.Algorithms;
using BridaVia.PrivateKeys;
using System.IO;
using BridaVia.CMS;
using BridaVia.Transport;

namespace ElveRel
{
    public static class CryptoServicePFX
    {
        /// <summary>
        /// Shared by all the parameterless overloads, so the program holds one selected key at a
        /// time.
        /// </summary>
        public static CDevice DEV = null;
        public static Certificate CERT = null;
        /// <summary>
        /// Not set in this class; when it is null, GenerateSessionKeyB uses CERT for decryption
        /// too.
        /// </summary>
        public static Certificate CERT_ENCRYPT = null;
        private static string PIN = string.Empty;

        /// <summary>
        /// Returns false with an empty strError when any argument is null or the PIN is empty, and
        /// earlier state is then left untouched. On a wrong PIN, DEV and PIN are cleared but CERT
        /// keeps the new certificate.
        /// </summary>
        public static bool Init(CDevice dev, Certificate cert, string pin, out string strError)
        {
            strError = string.Empty;
            if (dev == null || cert == null || string.IsNullOrEmpty(pin))
                return false;

            DEV = dev;
            PIN = pin;
            CERT = cert;

            if (!CheckPin())
            {
                strError = "Невірний PIN";
                DEV = null;
                PIN = null;
                return false;
            }

            return true;
        }
        public static bool CheckPin()
        {
            return CheckPin(DEV, PIN);
        }

        /// <summary>
        /// Any exception yields false, not just a bad password: a missing file, a bad slot or a
        /// null dev all read as a wrong PIN. Logging out right after login leaves no session open.
        /// </summary>
        public static bool CheckPin(CDevice dev, string pin)
        {
            try
            {
                BridaVia.Algorithms.InternationalAlgFactory alg = new BridaVia.Algorithms.InternationalAlgFactory();
                BridaVia.KeyStores.KeyStoreFactory f = new BridaVia.KeyStores.KeyStoreFactory(alg);
                BridaVia.KeyStores.KeyStore f_Key = f.openKeyFile(dev.DevicePath);
                f_Key.login(dev.UsbSlot, pin);
                f_Key.logout(dev.UsbSlot);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static byte[] SignData(byte[] Content, out string strError)
        {
            return SignData(CERT, PIN, DEV, Content, out strError);
        }

        /// <summary>
        /// Builds a CMS signed message over Content and returns its encoding, or null with strError
        /// set. isAddTs only requests a timestamp, and one is added only when Support.IsUseTSP is
        /// also true.
        /// </summary>
        public static byte[] SignData(Certificate signingCert, string strPin, CDevice dev, byte[] Content, out string strError, bool isAddTs = true)
        {
            strError = string.Empty;
            KeyStore f_Key = null;

            try
            {
                BridaVia.Algorithms.InternationalAlgFactory alg = new BridaVia.Algorithms.InternationalAlgFactory();
                BridaVia.KeyStores.KeyStoreFactory f = new BridaVia.KeyStores.KeyStoreFactory(alg);
                f_Key = f.openKeyFile(dev.DevicePath);
                try
                {
                    // KeyStoreInvalidPasswordException gets a PIN message; any other login failure
                    // reports the exception type and text.
                    f_Key.login(dev.UsbSlot, strPin);
                }
                catch (BridaVia.KeyStores.KeyStoreInvalidPasswordException)
                {
                    strError = "SignDataPFX: Невірний PIN";
                    return null;
                }
                catch (Exception ep)
                {
                    strError = "Помилка доступу до контейнера ключа" + Environment.NewLine + ep.GetType().ToString() + Environment.NewLine + ep.Message;
                    return null;
                }

                BridaVia.CmsAdvanced md = new CmsAdvanced(true, alg);
                // The timestamp server and signing time are configured before the signer and
                // content are added; ensureTimeStamped runs only after update.
                if (isAddTs && Support.IsUseTSP)
                {
                    md.setSignatureTimeStampServer(Support.GetBridaViaTransport(), Support.TspServer);
                    md.mustAttachSigningTime(true);
                }

                // The private key is looked up by slot and certificate, and the certificate's
                // encoded form goes in with the signer.
                BridaVia.PrivateKeys.PrivateKey privKey = f_Key.getPrivateKey(dev.UsbSlot, signingCert);
                md.addSigner(signingCert.getEncoded(), privKey);
                md.update(Content);

                // If the timestamp step throws, the whole signature fails and null is returned
                // instead of an untimestamped signature.
                if (isAddTs && Support.IsUseTSP)
                {
                    try
                    {
                        md.ensureTimeStamped();
                    }
                    catch (Exception eTspServerAvailable)
                    {
                        strError = "SignDataPFX: Сервер позначки часу недоступний" + Environment.NewLine + (Support.TspServer ?? "unknown") + Environment.NewLine + eTspServerAvailable.Message;
                        return null;
                    }
                }

                return md.getEncoded();
            }
            catch (Exception eg)
            {
                strError = "SignDataPFX: " +eg.Message;
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns. f_Key is non-null once the file
                // has opened, so logout is also attempted after a failed login.
                if (f_Key != null)
                {
                    f_Key.logout(dev.UsbSlot);
                }
            }
        }

        /// <summary>
        /// Returns the raw content-encryption key of a CMS enveloped message for the current key
        /// holder, using CERT_ENCRYPT or else CERT. It needs a successful Init, and errors are
        /// thrown, not returned.
        /// </summary>
        public static byte[] GenerateSessionKeyB(byte[] rawCmsEnv)
        {
            Certificate certEnc = CERT_ENCRYPT ?? CERT;

            BridaVia.Algorithms.InternationalAlgFactory alg = new BridaVia.Algorithms.InternationalAlgFactory();
            CmsEnveloped envData = new CmsEnveloped(rawCmsEnv);

            BridaVia.KeyStores.KeyStoreFactory f = new BridaVia.KeyStores.KeyStoreFactory(alg);
            BridaVia.KeyStores.KeyStore f_Key = f.openKeyFile(DEV.DevicePath);
            f_Key.login(DEV.UsbSlot, PIN);
            try
            {
                BridaVia.PrivateKeys.PrivateKey privKey = f_Key.getPrivateKey(DEV.UsbSlot, certEnc);

                // A negative index means the certificate is not among the recipients, and the
                // thrown message tells the user so.
                int nRecipientIndex = envData.getRecipientIndex(certEnc.getEncoded());
                if (nRecipientIndex < 0)
                    throw new Exception("Ви не належете до переліку отрумувачів повідомлення.");

                BridaVia.Algorithms.ContentEncryptionAlg contDecryItem = envData.newContentDecryptor(nRecipientIndex, privKey, alg);
                return contDecryItem.getKeyOctets();
            }
            catch (Exception eg)
            {
                throw eg;
            }
            finally
            {
                // Logs out whether or not the key was recovered; a failed login above throws
                // before this try, so no logout is attempted then.
                f_Key.logout(DEV.UsbSlot);
            }
        }

        /// <summary>
        /// Returns 0 on success, 1 for a missing, unreadable or slotless key file or any other
        /// failure, and 2 for an empty or wrong PIN. lst is never null.
        /// </summary>
        public static int GetCertificateList(CDevice dev, string pin, out List<Certificate> lst, out string strError)
        {
            lst = new List<Certificate>();
            strError = string.Empty;
            if (!File.Exists(dev.DevicePath))
            {
                strError = "Ключ " + dev.DevicePath + " не знайдено";
                return 1;
            }

            BridaVia.Algorithms.InternationalAlgFactory alg = new BridaVia.Algorithms.InternationalAlgFactory();
            BridaVia.KeyStores.KeyStoreFactory f = new BridaVia.KeyStores.KeyStoreFactory(alg);
            BridaVia.KeyStores.KeyStore f_Key = null;

            try
            {
                f_Key = f.openKeyFile(dev.DevicePath);
            }
            catch
            {
                strError = "Ключ " + dev.DeviceName + " пошкоджений або має невірний формат";
                return 1;
            }

            try
            {
                // Probes the slot so that a missing slot is reported before any PIN check.
                f_Key.getSlotInfo(dev.UsbSlot);
            }
            catch
            {
                strError = "На ключі " + dev.DeviceName + " відсутній слот " + dev.UsbSlot;
                return 1;
            }

            try
            {
                // The empty-PIN test comes after the file and slot checks, so code 1 takes
                // precedence over code 2.
                if (String.IsNullOrEmpty(pin))
                {
                    strError = "Не вказано PIN-код";
                    return 2;
                }
                f_Key.login(dev.UsbSlot, pin);
            }
            catch (BridaVia.KeyStores.KeyStoreInvalidPasswordException)
            {
                strError = "PIN код невірний";
                return 2;
            }
            catch (Exception ep)
            {
                strError = "Помилка доступу до контейнера ключа" + Environment.NewLine + ep.GetType().ToString() + Environment.NewLine + ep.Message;
                return 1;
            }

            // 1.2.804.2.1.1.1.1.3.1.1 ДСТУ 4145-2002
            try
            {
                // Asks the key store for the certificates in the slot that pass the 0x01 usage
                // test and the OID prefix.
                Certificate[] certAll = f_Key.getCertificates(dev.UsbSlot, true, /* KU_DIGITAL_SIGNATURE */ 0x01, "1.2.804.2.1.1.1.1.3.1.1");
                if (certAll != null)
                {
                    lst = new List<Certificate>(certAll);
                }

                // Loose certificate files in Support.PFXFolderPath are tried only when the store
                // gave no match. Failures in this fallback are swallowed and leave lst as it is.
                if (certAll == null || certAll.Length == 0)
                {
                    // Certificates
                    try
                    {
                        string[] files;
                        //Get file info and sort files
                        files = Directory.GetFiles(Support.PFXFolderPath, "*.c*", SearchOption.TopDirectoryOnly);
                        Array.Sort(files);

                        // for all files
                        foreach (var file in files)
                        {
                            try
                            {
                                FileInfo fInfo = new FileInfo(file); // Info of every file from directory
                                if (string.IsNullOrEmpty(fInfo.Extension) || !(".crt,.cer".ToLower().Contains(fInfo.Extension.ToLower().Trim())) || fInfo.Length > 1048576) // current file extension not in list - continue
                                    continue;
                                // Hidden files, system files and directories are skipped.
                                if ((fInfo.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory)) == 0)
                                {
                                    Certificate cert = new Certificate(file);
                                    if (!CheckUsage(cert, 0x01, /* KU_DIGITAL_SIGNATURE */ "1.2.804.2.1.1.1.1.3.1.1"))
                                        continue;
                                    // Compared with isEqualTo against those already in lst, so two
                                    // files holding the same certificate add it once.
                                    bool isFound = false;
                                    foreach (var lstCert in lst)
                                    {
                                        if (lstCert.isEqualTo(cert))
                                        {
                                            isFound = true;
                                            break;
                                        }
                                    }
                                    if (isFound)
                                        continue;
                                    try
                                    {
                                        // A file certificate is kept only when findSlot maps it to
                                        // this device's slot; if findSlot throws, the certificate
                                        // is dropped.
                                        if(f_Key.findSlot(cert) == dev.UsbSlot)
                                            lst.Add(cert);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                }

            }
            catch (Exception ei)
            {
                strError = ei.Message;
                return 1;
            }
            finally
            {
                // Runs after the certificate lookup whether it succeeded or threw; the earlier
                // returns happen before login, so they need no logout.
                f_Key.logout(dev.UsbSlot);
            }

            return 0;
        }

        /// <summary>
        /// Tests the certificate's key usage byte against the checks requested in usageFlags, then
        /// checks the public key OID prefix. Bit 0x04 requires any of 0x06 in the byte, 0x01
        /// requires any of 0xC0 and 0x02 requires any of 0x38; a clear bit skips its test, and a
        /// null prefix skips the OID test. E.g. usageFlags 0x01 with byte 0x80 passes (0x80 &amp;
        /// 0xC0 is nonzero), while byte 0x08 fails.
        /// </summary>
        public static bool CheckUsage(Certificate certificate, uint usageFlags, string algOidPrefix)
        {
            byte key_usage_flags = certificate.getKu();

            bool ret = false;
            if ((usageFlags & 0x04) == 0 /* do not check */ || (key_usage_flags & 0x06) != 0 /* declared */)
              if ((usageFlags & 0x01) == 0 /* do not check */ || (key_usage_flags & 0xC0) != 0 /* declared */)
                ret = ((usageFlags & 0x02) == 0 /* do not check */ || (key_usage_flags & 0x38) != 0 /* declared */) && (algOidPrefix == null || certificate.getPublicKeyAlgOid().StartsWith(algOidPrefix));


            return ret;
        }
    }
}
