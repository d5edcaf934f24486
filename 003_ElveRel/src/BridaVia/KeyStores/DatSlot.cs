using System;
using System.IO;

using BridaVia;
using BridaVia.Algorithms;
using BridaVia.Certificates;
using BridaVia.Transport;

namespace BridaVia.KeyStores
{
    /// <summary>
    /// <p>Key store slot of a DAT key container pair (key6.dat with its companion key11.dat)</p>.
    /// 
    /// <p>Each part is a DER EncryptedPrivateKeyInfo: the PKCS#8 key encrypted by PBES2 (PBKDF2 with
    /// HMAC GOST 34.311, GOST 28147 CFB) under the slot password. The main part holds bag 0, the
    /// companion (when present) bag 1. Certificates are external: found beside the file, by CMP or
    /// offered by the key store</p>.
    /// </summary>
    internal class DatSlot
    {
        public String description;
        public Boolean empty;
        public Boolean modified;
        private CryptoAlgorithmFactory algs;
        public String fileName;
        private Certificate[] externalCerts;
        private byte[][] encryptedKeys, pkcs8keys, pubkeys, kids;
        private String cachedPsw = null;
        private Boolean loggedIn;

        public Int32 bagsLength;

        private static bool isEncryptedKey(byte[] eKey)
        {
            if (eKey.Length < 16 || eKey[0] != 0x30 || Ddec.DerGetTotalSize(eKey) != eKey.Length)
                return false;
            string oid = KeyStoreSupport.TryGetElementOid(eKey, "SSD");
            return "1.2.840.113549.1.5.13".Equals(oid) && KeyStoreSupport.TryGetElementBuf(eKey, "SsQ") != null;
        }

        /// <summary>
        /// <p>Transforms the key container pair into memory structure</p>.
        /// 
        /// <p>Note that key deciphering is supposed to be done in login() method</p>.
        /// </summary>
        /// <param name="data">main part (key6); it may hold the companion part after its own element</param>
        /// <param name="exdata">companion part (key11) or null</param>
        /// <param name="description">initial slot description (typically file name)</param>
        /// <param name="algs">cryptoalgorithms factory</param>
        /// <exception cref="DsDataCorruptedException">if a part is not an encrypted key</exception>
        public DatSlot(byte[] data, byte[] exdata, String description, CryptoAlgorithmFactory algs)
        {
            this.algs = algs;
            this.description = description;
            this.loggedIn = false;
            this.empty = (data == null);
            encryptedKeys = new byte[0][];
            if (data != null)
            {
                // A blob longer than its first element carries the companion part after it (as getEncoded writes it)
                Int32 size = Ddec.DerGetTotalSize(data);
                if (size > 0 && size < data.Length)
                {
                    exdata = new byte[data.Length - size];
                    Array.Copy(data, size, exdata, 0, exdata.Length);
                    Array.Resize(ref data, size);
                }
                encryptedKeys = (exdata != null) ? new byte[][] { data, exdata } : new byte[][] { data };
                foreach (byte[] eKey in encryptedKeys)
                    if (!isEncryptedKey(eKey)) throw new DsDataCorruptedException();
            }
            bagsLength = encryptedKeys.Length;
            pkcs8keys = new byte[bagsLength][];
            pubkeys = new byte[bagsLength][];
            kids = new byte[bagsLength][];
            externalCerts = new Certificate[bagsLength];
        }

        /// <summary>
        /// <p>Returns output byte representation of this slot: the main part followed by the companion
        /// part, if any (KeyStoreFactory.openKeyData splits them again)</p>.
        /// 
        /// <p>Note that user MUST be logged in to get a modified slot encoded</p>.
        /// </summary>
        /// <exception cref="DsInvalidOperationException">if there is empty slot or user is not logged in</exception>
        public byte[] getEncoded()
        {
            if (modified)
            {
                if (!loggedIn)
                    throw new DsInvalidOperationException("not logged in");
                for (int i = 0; i < bagsLength; i++)
                    encryptedKeys[i] = Zs2Slot.encryptPkcs5(algs, cachedPsw, pkcs8keys[i]);
                modified = false;
            }
            if (empty) throw new DsInvalidOperationException("empty slot");
            MemoryStream ms = new MemoryStream();
            foreach (byte[] eKey in encryptedKeys)
                ms.Write(eKey, 0, eKey.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// <p>Decrypts the keys with the password, learns their public keys and key identifiers
        /// (GOST 34.311 of the public key) and changes this instance state to 'logged in'</p>.
        /// </summary>
        /// <returns>true, if password is correct, false otherwise</returns>
        /// <exception cref="KeyStoreException">if the slot is already logged in</exception>
        public bool login(String password)
        {
            if (loggedIn) throw new KeyStoreException("already loggedIn", null);
            if (empty)
            {
                if (cachedPsw != null && cachedPsw.Equals(password))
                {
                    loggedIn = true;
                    return true;
                }
                return false;
            }
            byte[][] keys = new byte[bagsLength][];
            for (int i = 0; i < bagsLength; i++)
            {
                byte[] decryptedKey = Zs2Slot.decryptPkcs5(algs, password, encryptedKeys[i]);
                if (decryptedKey.Length == 0 || decryptedKey[0] != 0x30 || Ddec.DerGetTotalSize(decryptedKey) != decryptedKey.Length
                        || KeyStoreSupport.TryGetElementBuf(decryptedKey, "SiSdx") == null)
                {
                    Array.Clear(decryptedKey, 0, decryptedKey.Length);
                    return false;
                }
                keys[i] = decryptedKey;
            }
            for (int i = 0; i < bagsLength; i++)
            {
                PrivateKeys.PrivateKey nkey = algs.getSignerAlg(keys[i], null, 0, null);
                if (nkey != null)
                {
                    pubkeys[i] = KeyStoreSupport.TryGetElementBuf(nkey.getPublicKeyInfo(), "SsG");
                    nkey.cleanup();
                    MessageDigestAlg hashAlg = algs.getDigestAlg("1.2.804.2.1.1.1.1.2.1", null, null);
                    hashAlg.update(pubkeys[i]);
                    kids[i] = hashAlg.getDigest();
                }
            }
            pkcs8keys = keys;
            cachedPsw = password;
            loggedIn = true;
            return true;
        }

        /// <summary>
        /// <p>Destroys slot credentials after use; re-encodes the slot on logout if it was modified</p>.
        /// </summary>
        public void logout()
        {
            if (modified) getEncoded();
            foreach (byte[] key in pkcs8keys)
                if (key != null) Array.Clear(key, 0, key.Length);
            pkcs8keys = new byte[bagsLength][];
            cachedPsw = null;
            loggedIn = false;
        }

        public bool isLoggedIn()
        {
            return loggedIn;
        }

        /// <summary>
        /// <p>Changes password of this slot.</p>
        /// 
        /// <p>Note that this method MUST NOT remove any slot data on disk</p>.
        /// </summary>
        public bool changePassword(String oldPassword, String newPassword)
        {
            if (loggedIn)
            {
                if (oldPassword.Equals(cachedPsw))
                {
                    cachedPsw = newPassword;
                    modified = true;
                }
                else return false;
            }
            else if (empty) /* nowhere to write real slot */
            {
                cachedPsw = newPassword;
            }
            else
            {
                if (!login(oldPassword)) return false;
                cachedPsw = newPassword;
                modified = true;
                logout();
            }
            return true;
        }

        public String getBagLabel(int bagIx)
        {
            return "##" + Convert.ToString(bagIx);
        }

        public byte[] pkcs8data(int bagIx)
        {
            if (bagIx < 0 || bagIx >= bagsLength || !loggedIn) return null;
            return pkcs8keys[bagIx];
        }

        public int keyByKeyIdentifier(byte[] skid)
        {
            for (int x = 0; x < bagsLength; x++)
                if (Zs2Slot.ArraysEquals(kids[x], skid)) return x;
            return -1;
        }

        public int keyByCertId(byte[] derCertIdentifier)
        {
            if (derCertIdentifier == null || derCertIdentifier.Length < 3) return -1;
            if (derCertIdentifier[0] != 0x30) // not issuer-serial
            {
                if (derCertIdentifier[0] != 0x04) return -1; // not key identifier
                byte[] kid = new byte[derCertIdentifier.Length - 2];
                Array.Copy(derCertIdentifier, 2, kid, 0, kid.Length);
                return keyByKeyIdentifier(kid);
            }
            for (int x = 0; x < bagsLength; x++)
                if (externalCerts[x] != null && externalCerts[x].isMyIdentifier(derCertIdentifier)) return x;
            return -1;
        }

        /// <summary>
        /// <p>Returns the bag whose key has this public key (known once the slot was logged in)</p>.
        /// </summary>
        public int keyByPublic(byte[] pubKeyInfo)
        {
            byte[] test = KeyStoreSupport.TryGetElementBuf(pubKeyInfo, "SsG");
            for (int x = 0; x < bagsLength; x++)
                if (Zs2Slot.ArraysEquals(test, pubkeys[x])) return x;
            return -1;
        }

        public int keyByLabel(String label)
        {
            for (int x = 0; x < bagsLength; x++)
            {
                if (label.Equals(getBagLabel(x))) return x;
            }
            return -1;
        }

        /// <summary>
        /// <p>Returns key identifier by bag label.</p>.
        /// </summary>
        /// <returns>Bytes with "key identifier" or <code>null</code></returns>
        public byte[] keyIdByLabel(String label)
        {
            int x = keyByLabel(label);
            return (x >= 0) ? kids[x] : null;
        }

        public int certByPublic(byte[] pubKeyInfo)
        {
            if (pubKeyInfo == null) return -1;
            byte[] test = KeyStoreSupport.TryGetElementBuf(pubKeyInfo, "SsG");
            for (int x = 0; x < bagsLength; x++)
                if (externalCerts[x] != null && Zs2Slot.ArraysEquals(test, externalCerts[x].getPublicKey())) return x;
            return -1;
        }

        public Certificate getCert(int bagIx)
        {
            return (bagIx >= 0 && bagIx < bagsLength) ? externalCerts[bagIx] : null;
        }

        public bool trySuitableCertificate(int bagIx, Certificate cert)
        {
            if (bagIx < 0 || bagIx >= bagsLength) return false;
            if (externalCerts[bagIx] != null && !externalCerts[bagIx].isSelfSigned()) return false;
            externalCerts[bagIx] = cert;
            return true;
        }

        /// <summary>
        /// <p>Looks for the bags' certificates (by key identifier) in the folders of the list, separated
        /// by ';'; a leading '*' stands for the folder of the key file</p>.
        /// </summary>
        /// <returns>number of bags having a certificate</returns>
        public int findExternalCertificates(string pathList)
        {
            if (pathList != null && pathList.Length > 0)
            {
                foreach (string entry in pathList.Split(new char[] { ';' }))
                {
                    string currDir = entry;
                    if (currDir.StartsWith("*")) currDir = (fileName != null) ?
                                        Path.GetDirectoryName(fileName) + currDir.Substring(1) : null;
                    if (currDir != null && currDir.Length > 0)
                        takeCertificates(new CertstoreDir(currDir));
                }
            }
            return countCertificates();
        }

        public int findExternalCertificatesCMP(UriTransport transport, string urlList)
        {
            if (urlList != null && urlList.Length > 0)
            {
                foreach (string entry in urlList.Split(new char[] { ';' }))
                {
                    if (entry.Length == 0) continue;
                    for (int x = 0; x < bagsLength; x++)
                    {
                        if (kids[x] == null || (externalCerts[x] != null && !externalCerts[x].isSelfSigned())) continue;
                        CertificateFinder fd;
                        try
                        {
                            fd = RequestCmpServer(transport, entry, kids[x], null, 0);
                        }
                        catch { fd = null; }
                        if (fd != null) takeCertificates(fd);
                    }
                    if (countCertificates() == bagsLength) break;
                }
            }
            return countCertificates();
        }

        private void takeCertificates(CertificateFinder fd)
        {
            for (int x = 0; x < bagsLength; x++)
            {
                byte[] found = (kids[x] != null) ? fd.findCertificate(1, kids[x]) : null;
                if (found != null && (externalCerts[x] == null || externalCerts[x].isSelfSigned()))
                    externalCerts[x] = new Certificate(found);
            }
        }

        private int countCertificates()
        {
            int cnt = 0;
            foreach (Certificate cert in externalCerts)
                if (cert != null) cnt++;
            return cnt;
        }

        /// <summary>
        /// <p>Asks a certificate (CMP) server for the certificates of a key identifier: POSTs
        /// SEQUENCE { INTEGER requestType, OCTET STRING keyIdentifier } and reads the CMS SignedData
        /// that carries them. Request type 0 asks for the key's own certificate, 1 for its chain,
        /// 2 for the extended set</p>.
        /// </summary>
        public static CertstoreCms RequestCmpServer(UriTransport transport, string url, byte[] keyIdentifier, object reserved, int requestType)
        {
            DerEncoder req = new DerEncoder();
            req.SeqBegin();
            req.addInteger(requestType);
            req.addOctets(keyIdentifier);
            req.SeqEnd();
            byte[] answer = transport.post(url, req.getEncoded(), "application/octet-stream", null);
            return new CertstoreCms(answer);
        }
    }
}
