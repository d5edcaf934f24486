/*
 * Holds one key-store slot. It parses the slot's binary record (magic bytes, encrypted private
 * key, hex key identifier text and an optional subject text) and decrypts the key on login. When
 * the slot is modified it re-encrypts the key on getEncoded. Two key formats are handled: a PBES2
 * EncryptedPrivateKeyInfo, and a legacy form encrypted with GOST 28147 under a password-derived
 * key, with an 8-byte MAC at its start. login caches the password and the decrypted key, which
 * getEncoded, changePassword and pkcs8data rely on, and logout encodes pending changes before
 * wiping that state. Key data and the external certificate exist only for bag index 0.
 */
using System;
using System.IO;

using ArCryptolib;
using BridaVia;
using BridaVia.Algorithms;
using BridaVia.Certificates;

namespace BridaVia.KeyStores
{
    /// <summary>
    /// <p>Writable key store slot representation</p>.
    /// 
    /// <p>Can be read/written from/to binary stream</p>
    /// </summary>
    internal class Zs2Slot
    {
        public String description;
        /// <summary>
        /// True when the constructor got null data; such a slot has no key, and login succeeds only
        /// with a password set earlier through changePassword.
        /// </summary>
        public Boolean empty;
        /// <summary>
        /// Set by changePassword; getEncoded then re-encrypts decryptedKey under cachedPsw and
        /// clears the flag.
        /// </summary>
        public Boolean modified;
        private CryptoAlgorithmFactory algs;
        public String fileName;
        private Certificate externalCert;
        /// <summary>
        /// textKid holds the key identifier as ASCII hex digits exactly as stored, and kid holds
        /// its decoded bytes. textSubj is empty when the record has no third field.
        /// </summary>
        private byte[] textKid, textSubj;
        /// <summary>
        /// encryptedKey is the stored form, decryptedKey the plaintext filled by login, and pubkey
        /// a cached public-key element computed on demand by keyByPublic.
        /// </summary>
        private byte[] encryptedKey, decryptedKey, pubkey;
        /// <summary>
        /// PKCS#8 form built lazily by pkcs8data; logout wipes and drops it.
        /// </summary>
        private byte[] pkcs8key;
        private byte[] kid;
        /// <summary>
        /// The password last accepted by login or set by changePassword; getEncoded encrypts with
        /// it, and logout clears it.
        /// </summary>
        private String cachedPsw = null;
        private Boolean loggedIn;
        /// <summary>
        /// Decided once at parse time by isPkcs5Format and used to pick the encryption path in
        /// login, getEncoded and pkcs8data.
        /// </summary>
        private Boolean pkcs5format;

		private static bool isPkcs5Format(byte[] eKey)
		{
			// The data must be a DER SEQUENCE whose second byte is 0x80 to 0x83, and its DER total
			// size must equal the whole array. Only then is the OID compared with the PBES2
			// identifier.
			if (eKey[0] != 0x30 || (eKey[1] & 0xFC) != 0x80 || Ddec.DerGetTotalSize(eKey) != eKey.Length)
				return false;
			string oid = KeyStoreSupport.TryGetElementOid(eKey, "SSD");
			return oid != null && "1.2.840.113549.1.5.13".Equals(oid);
		}

        /// <summary>
        /// Number of bag labels that keyByLabel and keyIdByLabel check; 1 by default.
        /// </summary>
        public Int32 bagsLength = 1;

        /// <summary>
        /// <p>Transforms slot from in-stream format into memory structure</p>.
        /// 
        /// <p>Note that key deciphering is supposed to be done in login()
        /// method</p>.
        /// 
        /// <p>Modifies THIS instance</p>.
        /// </summary>
        /// <param name="data">input data to parse - inSlot(n)</param>
        /// <param name="description">initial slot description (typically user name)</param>
        /// <param name="algs">cryptoalgorithms factory (CryptolibAlgFactory - normally)</param>
        /// <exception cref="DsDataCorruptedException">if data integrity cannot be hold (invalid slot structure)</exception>
        public Zs2Slot(byte[] data, String description, CryptoAlgorithmFactory algs)
        {
            this.algs = algs;
            this.description = description;
            this.loggedIn = false;
            this.empty = (data == null);
            // A null record leaves every key field null, so getEncoded throws "empty slot" until
            // something else fills it.
            if (data == null) return;
            // The record starts with 0x51 0x4C. Byte 5, the high byte of the key length field,
            // must be zero, and at least 10 bytes are required.
            if (data.Length < 10 || data[0] != 0x51 || data[1] != 0x4c || data[5] != 0)
                throw new DsDataCorruptedException();
            Int32 z = 2;
            // Each length field is 4 bytes little-endian, but only the low three are read. For
            // example, bytes 2C 01 00 00 give 0x2C + 0x01 * 0x100 = 300.
            Int32 keyLen = data[z + 0] + data[z + 1] * 0x100 + data[z + 2] * 0x10000; z += 4;
            if (z + keyLen > data.Length) throw new DsDataCorruptedException();
            encryptedKey = new Byte[keyLen];
            Array.Copy(data, z, encryptedKey, 0, keyLen);
            z += keyLen;
            if (z + 4 > data.Length) throw new DsDataCorruptedException();
            Int32 kidTextLen = data[z + 0] + data[z + 1] * 0x100 + data[z + 2] * 0x10000; z += 4;
            if (z + kidTextLen > data.Length) throw new DsDataCorruptedException();
            textKid = new Byte[kidTextLen];
            Array.Copy(data, z, textKid, 0, kidTextLen);
            z += kidTextLen;
            textSubj = new Byte[0];
            // The subject field is optional: it is read only when at least 4 bytes remain, and any
            // bytes after it are ignored.
            if (z + 4 <= data.Length) {
                Int32 subjTextSize = data[z + 0] + data[z + 1] * 0x100 + data[z + 2] * 0x10000; z += 4;
                if (z + subjTextSize > data.Length) throw new DsDataCorruptedException();
                textSubj = new Byte[subjTextSize];
                Array.Copy(data, z, textSubj, 0, subjTextSize);
                z += subjTextSize;
            }
            pkcs5format = isPkcs5Format(encryptedKey);

            // Each pair of ASCII hex digits becomes one byte, with the even position as the high
            // nibble. For letters bit 0x40 is set, so 9 is added: 'F' (0x46) becomes 0x4F with low
            // nibble F, while '1' keeps nibble 1, so "1F" decodes to 0x1F. An odd trailing digit
            // is dropped, and a text shorter than 2 leaves kid null.
            if (textKid.Length > 1)
            {
                kid = new byte[textKid.Length / 2];
                for (int y = 0; y < kid.Length * 2; y++)
                {
                    int c = textKid[y];
                    int v = c + ((c & 0x40) >> 6) * 9;
                    kid[y / 2] |= (byte)((v & 0x0f) << (4 - (y & 1) * 4));
                }
            }
        }

        /// <summary>
        /// Returns the element that Ddec finds at the template path, so callers get it as a value
        /// rather than through an out parameter.
        /// </summary>
        private byte[] DerGetBytes(Pointer der, string tpl)
        {
            byte[] res;
            Ddec.DerGetElementBuf(der, tpl, out res);
            return res;
        }

        private static byte[] DerGetBytes(byte[] der, string tpl)
        {
            byte[] res;
            Ddec.DerGetElementBuf(der, tpl, out res);
            return res;
        }

        /**
         * <p>Returns true iff two byte arrays are equal (not null,
         * equal length and their elements are pairwised equal).</p>
         * 
         * @param a1 1st array
         * @param a2 2nd array
         * @return equality result in sense above
         */

        internal static bool ArraysEquals(byte[] a1, byte[] a2)
        {
            if (a1 == null || a2 == null || a1.Length != a2.Length) return false;
            for (int i = 0; i < a1.Length; i++)
                if (a1[i] != a2[i]) return false;
            return true;
        }

        /// <summary>
        /// The same password always gives the same key and IV, which lets login decrypt what
        /// getEncoded produced. The password bytes come from the platform's default encoding, and
        /// the cipher uses a fixed substitution table given as hex.
        /// </summary>
        private ArCryptolib.Gost28147 getEncryptor(String password)
        {
            Byte[] psw = System.Text.Encoding.Default.GetBytes(password);
            MessageDigestAlg hashAlg = algs.getDigestAlg(
                "1.2.804.2.1.1.1.1.2.1", null, null
                );
            hashAlg.update(psw);
            // The plain password bytes are wiped as soon as they have been hashed.
            Array.Clear(psw, 0, psw.Length);
            byte[] hash = hashAlg.getDigest();
            Byte[] IV = new byte[8];
            // The IV is the first 8 bytes of the first digest. The key is that digest hashed five
            // more times, each round hashing the previous result.
            Array.Copy(hash, IV, 8);
            for (int i = 0; i < 5; i++)
            {
                hashAlg.update(hash);
                hash = hashAlg.getDigest();
            }
            ArCryptolib.Gost28147 enc = new ArCryptolib.Gost28147(
                    Gost28147.getVector("400D9F7957C1ACF28ABED466E53B28134A6334ABE5D116CCBD00F257799E882F7D11E942A7C3502C04FABB6E98D5863FD2A8E057FC13312FB5746B9E46CD098A")
                    , 
                    hash
                    , false);
            enc.SetSync(IV);
            return enc;
        }

        /// <summary>
        /// <p>Encrypts the key by PBES2 (PBKDF2 with HMAC GOST 34.311, GOST 28147 CFB) under the
        /// password into a DER EncryptedPrivateKeyInfo</p>.
        /// </summary>
        internal static byte[] encryptPkcs5(CryptoAlgorithmFactory algs, String password, byte[] key)
        {
            // Builds SEQUENCE { SEQUENCE { scheme OID, scheme params }, OCTET STRING ciphertext }.
            // This is the layout decryptPkcs5 and isPkcs5Format read back.
            DerEncoder ssd = new DerEncoder();
            byte[] salt = new byte[16];
            // A new 16-byte random salt is drawn on every call, so re-encoding with the same
            // password still gives different bytes.
            algs.generateRandom(salt);
            PasswordBasedAlg valg = algs.getPasswordBasedAlg(password,
                    "1.2.840.113549.1.5.13", salt, 1000,
                    "1.2.804.2.1.1.1.1.1.2", "1.2.804.2.1.1.1.1.1.1.3");
            ssd.SeqBegin();
            ssd.SeqBegin();
            ssd.addOid(valg.getOid());
            ssd.addDerParams(valg.getParams());
            ssd.SeqEnd();
            ContentEncryptionAlg enc = valg.getEncryptor();
            if (enc == null) throw new DsAlgorithmException();
            // The buffer leaves 64 spare bytes for cipher overhead and is then trimmed to the
            // length encryptFinal reports.
            Byte[] ench = new byte[key.Length + 64];
            Int32 x = enc.encryptFinal(key, 0, key.Length, ench, 0);
            Array.Resize(ref ench, x);
            ssd.addOctets(ench);
            ssd.SeqEnd();
            return ssd.getEncoded();
        }

        /// <summary>
        /// <p>Decrypts a DER EncryptedPrivateKeyInfo (PBES2) with the password; a wrong password gives
        /// bytes that are no PKCS#8 key</p>.
        /// </summary>
        internal static byte[] decryptPkcs5(CryptoAlgorithmFactory algs, String password, byte[] encryptedKey)
        {
            // The scheme OID and salt are read from the structure, so the parameters stored with
            // the key drive decryption.
            string oid = KeyStoreSupport.TryGetElementOid(encryptedKey, "SSD");
            byte[] salt = DerGetBytes(encryptedKey, "SSds");
            ContentEncryptionAlg valg = algs.getPasswordBasedAlg(password, oid, salt).getEncryptor();
            if (valg == null) throw new DsAlgorithmException();
            byte[] encData = DerGetBytes(encryptedKey, "SsQ");
            int decLen;
            // Decryption works in place on the extracted ciphertext, which is trimmed to decLen. A
            // wrong password is not detected here; login checks the structure of the result.
            valg.decryptFinal(encData, 0, encData.Length, out decLen);
            Array.Resize(ref encData, decLen);
            return encData;
        }

        /// <summary>
        /// <p>Returns output byte representation of this slot contents as array</p>.
        /// 
        /// <p>Note that user MUST be logged in to GET ENCODED SLOT</p>.
        /// </summary>
        /// <returns>outSlot array</returns>
        /// <exception cref="DsInvalidOperationException">if there is empty slot or user is not logged in</exception>
        public byte[] getEncoded()
        {
			// Re-encryption happens only when modified, and it requires login because it needs
			// cachedPsw and decryptedKey.
			if (modified)
            {
                if (!loggedIn)
                    throw new DsInvalidOperationException("not logged in");
                if (pkcs5format)
                {
                    encryptedKey = encryptPkcs5(algs, cachedPsw, decryptedKey);
                }
                else
                {
                    // Legacy path, the mirror of login: a MAC over bytes 8 to the end is written
                    // into bytes 0 to 7, and then the whole buffer is encrypted. A second fresh
                    // encryptor is used so encryption starts from the same IV that login's
                    // decryption starts from.
                    encryptedKey = (byte[])decryptedKey.Clone();
                    Gost28147 ge = getEncryptor(cachedPsw);
                    ge.ClearSync();
                    ge.MAC(encryptedKey, 8, encryptedKey.Length - 8);
                    ge.GetMAC8(encryptedKey, 0);
                    ge.Cleanup();
                    Gost28147 ge2 = getEncryptor(cachedPsw);
                    ge2.M3Enc(encryptedKey, 0, encryptedKey.Length);
                    ge2.Cleanup();
                }
                modified = false;
            }
            // A slot that was never loaded and never re-encoded has no key to write.
            if (encryptedKey == null) throw new DsInvalidOperationException("empty slot");
            // The layout is 2 magic bytes, then three blocks each made of a 4-byte length and its
            // bytes. The subject block is always written, even when it is empty.
            Byte[] data = new Byte[6 + encryptedKey.Length + 4 + textKid.Length + 4 + textSubj.Length];
            data[0] = 0x51; data[1] = 0x4c;
            Int32 keyLenPos, keyPos, kidLenPos, kidPos, subjLenPos, subjPos;
            Int32 headerLen = 2;
            // Only the low two length bytes are written and the other two stay zero, which
            // satisfies the constructor's zero check at byte 5. For example, 300 is written as 2C
            // 01 00 00.
            keyLenPos = headerLen; data[keyLenPos + 0] = Convert.ToByte( encryptedKey.Length & 0xff); data[keyLenPos + 1] = (byte)(encryptedKey.Length >> 8);
            keyPos = headerLen + 4; Array.Copy(encryptedKey, 0, data, keyPos, encryptedKey.Length);
            kidLenPos = keyPos + encryptedKey.Length; data[kidLenPos + 0] = Convert.ToByte(textKid.Length & 0xff); data[kidLenPos + 1] = (byte)(textKid.Length >> 8);
            kidPos = kidLenPos + 4; Array.Copy(textKid, 0, data, kidPos, textKid.Length);
            subjLenPos = kidPos + textKid.Length; data[subjLenPos + 0] = Convert.ToByte( textSubj.Length & 0xff); data[subjLenPos + 1] = (byte)(textSubj.Length >> 8);
            subjPos = subjLenPos + 4; Array.Copy(textSubj, 0, data, subjPos, textSubj.Length);
            return data;
        }

        /// <summary>
        /// <p>Populates slot with user credentials.</p>
        /// 
        /// <p>Decrypts key for signing to memory for further operaions and
        /// changes this instance state to 'logged in'</p>.
        /// 
        /// <p>Modifies THIS instance</p>.
        /// </summary>
        /// <param name="password">password string to login user</param>
        /// <returns>true, if password is correct, false otherwise</returns>
        /// <exception cref="KeyStoreException">if the slot is already logged in</exception>
        public bool login(String password)
        {
            // A second login on the same instance throws rather than returning false.
            if (loggedIn) throw new KeyStoreException("already loggedIn", null);
            if (empty)
            {
                // An empty slot has nothing to decrypt, so the only check is against a password
                // remembered from changePassword.
                if (cachedPsw != null && cachedPsw.Equals(password))
                {
                    loggedIn = true;
                    return true;
                }
                return false;
            }
            if (pkcs5format)
            {
                decryptedKey = decryptPkcs5(algs, password, encryptedKey);
                // A wrong PKCS#5 password shows up as output that is not one complete DER SEQUENCE
                // with the expected inner element.
                if (decryptedKey[0] != 0x30 || Ddec.DerGetTotalSize(decryptedKey) != decryptedKey.Length
                        || DerGetBytes(decryptedKey, "SiSdx") == null)
                    return false;
            }
            else
            {
                Gost28147 enc = getEncryptor(password);
                decryptedKey = (byte[])encryptedKey.Clone();
                // The whole buffer is decrypted first. The sync is then reset so the MAC over
                // bytes 8 onward can be compared with the first 8 bytes. Finally, the DER value at
                // offset 8 must fill the rest exactly.
                enc.M3Dec(decryptedKey, 0, decryptedKey.Length);
                enc.ClearSync();
                enc.MAC(decryptedKey, 8, decryptedKey.Length - 8);
                Boolean ok = enc.CheckMAC8(decryptedKey, 0);
                enc.Cleanup();
                if (!ok || decryptedKey[8] != 0x30 
                    || Ddec.DerGetTotalSize(new Pointer(decryptedKey, 8)) != decryptedKey.Length - 8)
                   return false;
            }
            // The password is cached only after the key checks pass; on failure loggedIn stays
            // false.
            cachedPsw = password;
            loggedIn = true;
            return true;
        }

        /// <summary>
        /// <p>Destroys slot credentials after use.</p>
        /// 
        /// <p>Re-encodes the slot on logout if it was modified</p>.
        /// 
        /// <p>Modifies THIS instance</p>.
        /// </summary>
        public void logout()
        {
			// Pending changes are encoded first, while the password and login state that
			// getEncoded needs are still present.
			if (modified) getEncoded();
            // decryptedKey is zeroed but not released; pkcs8key is zeroed and dropped. pubkey
            // stays cached.
            if (decryptedKey != null) Array.Clear(decryptedKey, 0, decryptedKey.Length);
            if (pkcs8key != null) Array.Clear(pkcs8key, 0, pkcs8key.Length);
            pkcs8key = null;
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
            // When logged in, the new password takes effect through the modified flag at the next
            // getEncoded or logout.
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
                // For an empty slot the password is only remembered, which lets a later login on
                // this instance succeed.
                cachedPsw = newPassword;
            }
            else
            {
                // When logged out, this logs in with the old password and sets the new one. Logout
                // then re-encrypts encryptedKey in memory; nothing is written to a file here.
                if (!login(oldPassword)) return false;
                cachedPsw = newPassword;
                modified = true;
                logout();
            }
            return true;
        }

        public String getBagLabel(int bagIx)
        {
            // For example, bag 0 is labelled "##0".
            return "##" + Convert.ToString(bagIx);
        }

        public byte[] pkcs8data(int bagIx)
        {
            // Only bag 0 exists. Without a login there is no decrypted key, so null is returned.
            if (bagIx != 0 || !loggedIn) return null;
            if (pkcs8key != null) return pkcs8key;
            if (pkcs5format)
            {
                // In the PKCS#5 format the decrypted bytes are already the PKCS#8 structure.
                pkcs8key = (byte[])decryptedKey.Clone();
            }
            else
            {
                DerEncoder der = new DerEncoder();
                byte[] level2 = DerGetBytes(new Pointer(decryptedKey, 8), "Sis");
                byte[] level1 = DerGetBytes(new Pointer(decryptedKey, 8), "SisQI");
                // Legacy keys are rebuilt as SEQUENCE { INTEGER 0, the element read at "Sis", the
                // "SisQI" element added through addOctetsReverse }. Both elements are read from
                // the DER that starts at offset 8.
                der.SeqBegin(); der.addInteger(0); der.addObject(level2); der.addOctetsReverse(level1); der.SeqEnd();
                pkcs8key = der.getEncoded();
            }
            return pkcs8key;
        }

        public int keyByKeyIdentifier(byte[] skid)
        {
            // A slot without a decoded kid never matches, since ArraysEquals treats null as
            // unequal.
            return ArraysEquals(kid, skid) ? 0 : -1;
        }

        public int keyByCertId(byte[] derCertIdentifier)
        {
            // A leading 0x30 (SEQUENCE) is handed to the external certificate as an issuer-serial
            // identifier. A leading 0x04 (OCTET STRING) has its 2-byte header skipped and its
            // content compared with kid, which assumes a short-form length.
            if (derCertIdentifier == null || derCertIdentifier.Length < 3) return -1;
			if (derCertIdentifier[0] != 0x30) // not issuer-serial
            {
				if (derCertIdentifier[0] != 0x04) return -1; // not key identifier
                byte[] kid = new byte[derCertIdentifier.Length - 2];
                Array.Copy(derCertIdentifier, 2, kid, 0, kid.Length);
                return keyByKeyIdentifier(kid);
            }
			return (externalCert != null && externalCert.isMyIdentifier(derCertIdentifier)) ? 0 : -1;
        }

        public int keyByPublic(byte[] pubKeyInfo)
        {
            byte[] test;
            // The same element is extracted from the caller's public key info and from the slot's
            // own key, so equality means the same public key.
            Ddec.DerGetElementBuf(pubKeyInfo, "SsG", out test);
			// The slot's public key is derived from the PKCS#8 key only while logged in, then
			// cached. Logged out with nothing cached, this always returns -1.
			if (pubkey == null && loggedIn)
			{
				PrivateKeys.PrivateKey nkey = algs.getSignerAlg(pkcs8data(0), null, 0, null);
				if (nkey != null)
				{
					Ddec.DerGetElementBuf(nkey.getPublicKeyInfo(), "SsG", out pubkey);
					nkey.cleanup();
				}
			}
			return ArraysEquals(test, pubkey) ? 0 : -1;
        }

        public int keyByLabel(String label)
        {
            // Returns the index whose label "##n" equals the given label, for n below bagsLength.
            for (int x = 0; x < bagsLength; x++)
            {
                if (label.Equals(getBagLabel(x))) return x;
            }
            return -1;
        }

        /// <summary>
		/// <p>Returns key identifier by bag label.</p>.
        /// </summary>
        /// <param name="label">bag label</param>
        /// <returns>Bytes with "key identifier" or <code>null</code></returns>
        public byte[] keyIdByLabel(String label)
        {
            for (int x = 0; x < bagsLength; x++)
            {
                // The same kid is returned for any matching label, whatever its index.
                if (label.Equals(getBagLabel(x)))
                    return kid;
            }
            return null;
        }

        public int certByPublic(byte[] pubKeyInfo)
        {
			if (pubKeyInfo == null) return -1;
            byte[] test;
            Ddec.DerGetElementBuf(pubKeyInfo, "SsG", out test);
			// Only the attached external certificate can match, so without one the result is -1.
			if (externalCert != null)
			{
				byte[] ecert = externalCert.getPublicKey();
				if (ArraysEquals(test, ecert)) return 0;
            }
            return -1;
        }

        public Certificate getCert(int bagIx)
        {
            return bagIx == 0 ? externalCert : null;
        }

        public bool trySuitableCertificate(int bagIx, Certificate cert)
        {
            // An existing non-self-signed certificate is never replaced; a self-signed one, or
            // none, is.
            if (bagIx != 0) return false;
            if (this.externalCert != null)
            {
                if (!this.externalCert.isSelfSigned()) return false;
            }
            this.externalCert = cert;
            return true;
        }

        public int findExternalCertificates(string pathList)
        {
            if (pathList != null && pathList.Length > 0)
            {
                // Entries are separated by ';'. An entry starting with '*' is taken relative to
                // the key file's directory: for fileName "C:\keys\a.dat" and entry "*\certs" the
                // directory is "C:\keys\certs". Without a fileName such an entry is skipped.
                foreach (string entry in pathList.Split(new char[] { ';' }))
                {
                    string currDir = entry;
                    if (currDir.StartsWith("*")) currDir = (fileName != null) ?
                                        Path.GetDirectoryName(fileName) + currDir.Substring(1) : null;
                    if (currDir != null && currDir.Length > 0)
                    {
                        // Each directory is searched by the slot's kid. Later finds can only
                        // replace a missing or self-signed certificate.
                        byte[] found = ((CertificateFinder)new CertstoreDir(currDir)).findCertificate(1, kid);
                        if (found != null)
                        {
                            Certificate fcert = new Certificate(found);
                            if (this.externalCert == null || this.externalCert.isSelfSigned())
                                this.externalCert = fcert;
                        }
                    }
                }
            }
            // The result is 1 whenever a certificate is attached, including one that was set
            // before this call.
            return (externalCert != null) ? 1 : 0;
        }

        public int findExternalCertificatesCMP(Transport.UriTransport transport, string urlList)
        {
            if (urlList != null && urlList.Length > 0)
            {
                foreach (string entry in urlList.Split(new char[] { ';' }))
                {
                    if (entry != null)
                    {
                        if (entry.Length > 0)
                        {
                            CertificateFinder fd;
                            try
                            {
                                // A failing server is treated as giving no result, and the loop
                                // moves on to the next URL.
                                fd = DatSlot.RequestCmpServer(transport, entry, kid, null, 0);
                            }
                            catch { fd = null; }
                            Boolean found = false;
                            if (fd != null)
                            {
                                byte[] item = fd.findCertificate(1, kid);
                                if (item != null)
                                {
                                    Certificate cer = new Certificate(item);
                                    if (this.externalCert == null || this.externalCert.isSelfSigned())
                                        this.externalCert = cer;
                                    found = true;
                                }

                            }
                            // The search stops at the first URL that returned a certificate.
                            if (found && externalCert != null) { break; }
                        }
                    }
                }
            }
            return (externalCert != null) ? 1 : 0;
        }
    }
}
