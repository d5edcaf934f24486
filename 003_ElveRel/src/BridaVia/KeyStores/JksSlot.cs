using System;
using System.Text;

using BridaVia;
using BridaVia.Algorithms;

namespace BridaVia.KeyStores
{
    /// <summary>
    /// <p>Key store slot of a Java key store file (JKS)</p>.
    /// 
    /// <p>Big-endian: magic 0xFEEDFEED, version (1 or 2), entry count, entries, then the SHA-1 of the
    /// password (UTF-16BE), "Mighty Aphrodite" and all the bytes before it. An entry is a private key
    /// (type 1: alias, date, protected key, certificate chain) or a trusted certificate (type 2: alias,
    /// date, certificate); version 2 writes a certificate type ("X.509") before each certificate. The
    /// key is an EncryptedPrivateKeyInfo of the JKS key protector (1.3.6.1.4.1.42.2.17.1.1): salt(20),
    /// the PKCS#8 key XOR a SHA-1 keystream, SHA-1 check(20)</p>.
    /// </summary>
    internal class JksSlot
    {
        private class Entry
        {
            public int type;
            public String alias;
            public byte[] protectedKey, pkcs8key;
            public byte[][] certs;
        }

        public String description;
        public Boolean empty;
        public String fileName;
        private CryptoAlgorithmFactory algs;
        private byte[] data;
        private Entry[] entries = new Entry[0];
        private Boolean loggedIn;

        /// <summary>
        /// <p>Transforms the key store file into memory structure</p>.
        /// 
        /// <p>Note that key deciphering is supposed to be done in login() method</p>.
        /// </summary>
        /// <exception cref="DsDataCorruptedException">if data is not a key store file</exception>
        public JksSlot(byte[] data, String description, CryptoAlgorithmFactory algs)
        {
            this.algs = algs;
            this.description = description;
            this.empty = (data == null);
            if (data == null) return;
            try
            {
                Int32 z = 0;
                if (readInt(data, ref z) != unchecked((int)0xFEEDFEED)) throw new DsDataCorruptedException();
                Int32 version = readInt(data, ref z);
                if (version != 1 && version != 2) throw new DsDataCorruptedException();
                entries = new Entry[readInt(data, ref z)];
                for (int i = 0; i < entries.Length; i++)
                {
                    Entry e = new Entry();
                    e.type = readInt(data, ref z);
                    e.alias = readUTF(data, ref z);
                    z += 8; // creation date
                    if (e.type == 1)
                    {
                        e.protectedKey = readBytes(data, ref z, readInt(data, ref z));
                        byte[] prot = KeyStoreSupport.TryGetElementBuf(e.protectedKey, "SsQ");
                        if (!"1.3.6.1.4.1.42.2.17.1.1".Equals(KeyStoreSupport.TryGetElementOid(e.protectedKey, "SSD"))
                                || prot == null || prot.Length < 40)
                            throw new DsDataCorruptedException();
                        e.certs = new byte[readInt(data, ref z)][];
                    }
                    else if (e.type == 2) e.certs = new byte[1][];
                    else throw new DsDataCorruptedException();
                    for (int c = 0; c < e.certs.Length; c++)
                    {
                        if (version == 2) readUTF(data, ref z);
                        e.certs[c] = readBytes(data, ref z, readInt(data, ref z));
                    }
                    entries[i] = e;
                }
                if (z + 20 != data.Length) throw new DsDataCorruptedException();
            }
            catch (DsDataCorruptedException) { throw; }
            catch (Exception) { throw new DsDataCorruptedException(); }
            this.data = data;
        }

        private static Int32 readInt(byte[] d, ref Int32 z)
        {
            if (z + 4 > d.Length) throw new DsDataCorruptedException();
            Int32 v = (d[z] << 24) | (d[z + 1] << 16) | (d[z + 2] << 8) | d[z + 3];
            z += 4;
            return v;
        }

        private static byte[] readBytes(byte[] d, ref Int32 z, Int32 len)
        {
            if (len < 0 || z + len > d.Length) throw new DsDataCorruptedException();
            byte[] res = new byte[len];
            Array.Copy(d, z, res, 0, len);
            z += len;
            return res;
        }

        private static String readUTF(byte[] d, ref Int32 z)
        {
            if (z + 2 > d.Length) throw new DsDataCorruptedException();
            Int32 len = (d[z] << 8) | d[z + 1];
            z += 2;
            return Encoding.UTF8.GetString(readBytes(d, ref z, len));
        }

        private byte[] sha1(params byte[][] parts)
        {
            MessageDigestAlg hashAlg = algs.getDigestAlg("1.3.14.3.2.26", null, null);
            foreach (byte[] part in parts)
                hashAlg.update(part);
            return hashAlg.getDigest();
        }

        /// <summary>
        /// <p>Returns output byte representation of the key store (the entries do not change here)</p>.
        /// </summary>
        /// <exception cref="DsInvalidOperationException">if there is empty slot</exception>
        public byte[] getEncoded()
        {
            if (data == null) throw new DsInvalidOperationException("empty slot");
            return (byte[])data.Clone();
        }

        /// <summary>
        /// <p>Checks the key store integrity with the password and recovers the private keys
        /// protected with it</p>.
        /// </summary>
        /// <returns>true, if password is correct, false otherwise</returns>
        /// <exception cref="KeyStoreException">if the slot is already logged in</exception>
        public bool login(String password)
        {
            if (loggedIn) throw new KeyStoreException("already loggedIn", null);
            if (empty) return false;
            byte[] psw = Encoding.BigEndianUnicode.GetBytes(password);
            byte[] body = new byte[data.Length - 20], digest = new byte[20];
            Array.Copy(data, body, body.Length);
            Array.Copy(data, body.Length, digest, 0, 20);
            if (!Zs2Slot.ArraysEquals(sha1(psw, Encoding.UTF8.GetBytes("Mighty Aphrodite"), body), digest))
                return false;
            foreach (Entry e in entries)
            {
                if (e.type != 1) continue;
                byte[] prot = KeyStoreSupport.TryGetElementBuf(e.protectedKey, "SsQ");
                byte[] key = new byte[prot.Length - 40];
                byte[] salt = new byte[20];
                Array.Copy(prot, salt, 20);
                byte[] stream = salt;
                for (int i = 0; i < key.Length; i++)
                {
                    if (i % 20 == 0) stream = sha1(psw, stream);
                    key[i] = (byte)(prot[20 + i] ^ stream[i % 20]);
                }
                byte[] check = new byte[20];
                Array.Copy(prot, prot.Length - 20, check, 0, 20);
                if (!Zs2Slot.ArraysEquals(sha1(psw, key), check))
                {
                    logout();
                    return false;
                }
                e.pkcs8key = key;
            }
            loggedIn = true;
            return true;
        }

        public void logout()
        {
            foreach (Entry e in entries)
            {
                if (e.pkcs8key != null) Array.Clear(e.pkcs8key, 0, e.pkcs8key.Length);
                e.pkcs8key = null;
            }
            loggedIn = false;
        }

        public bool isLoggedIn()
        {
            return loggedIn;
        }

        public byte[] getPkcs8Key(int bagIx)
        {
            if (bagIx < 0 || bagIx >= entries.Length || !loggedIn) return null;
            return entries[bagIx].pkcs8key;
        }

        public int getEntriesCount()
        {
            return entries.Length;
        }

        public int getEntryType(int entryIx)
        {
            return entries[entryIx].type;
        }

        public String getEntryLabel(int entryIx)
        {
            return entries[entryIx].alias;
        }

        public byte[] getEntryCertificate(int entryIx, int certIx)
        {
            if (entryIx < 0 || entryIx >= entries.Length || certIx < 0 || certIx >= entries[entryIx].certs.Length)
                return null;
            return entries[entryIx].certs[certIx];
        }

        /// <summary>The entry's own (first) certificate, or null when it has none or it does not parse.</summary>
        private Certificate entryCert(int entryIx)
        {
            byte[] der = getEntryCertificate(entryIx, 0);
            try
            {
                return (der != null) ? new Certificate(der) : null;
            }
            catch (Exception) { return null; }
        }

        public int keyByKeyIdentifier(byte[] skid)
        {
            for (int i = 0; i < entries.Length; i++)
            {
                Certificate cert = (entries[i].type == 1) ? entryCert(i) : null;
                if (cert != null && Zs2Slot.ArraysEquals(cert.getSubjectKeyIdentifier(), skid)) return i;
            }
            return -1;
        }

        public int keyByCertId(byte[] derCertIdentifier)
        {
            if (derCertIdentifier == null || derCertIdentifier.Length < 3) return -1;
            for (int i = 0; i < entries.Length; i++)
            {
                Certificate cert = (entries[i].type == 1) ? entryCert(i) : null;
                if (cert != null && cert.isMyIdentifier(derCertIdentifier)) return i;
            }
            return -1;
        }

        public int keyByPublic(byte[] pubKeyInfo)
        {
            return byPublic(pubKeyInfo, true);
        }

        /// <summary>Key entry by its alias (Java compares aliases ignoring case).</summary>
        public int keyByLabel(String label)
        {
            for (int i = 0; i < entries.Length; i++)
                if (entries[i].type == 1 && String.Equals(entries[i].alias, label, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        public byte[] keyIdByLabel(String label)
        {
            int i = keyByLabel(label);
            Certificate cert = (i >= 0) ? entryCert(i) : null;
            return (cert != null) ? cert.getSubjectKeyIdentifier() : null;
        }

        public int certByPublic(byte[] pubKeyInfo)
        {
            return byPublic(pubKeyInfo, false);
        }

        /// <summary>The (key) entry whose own certificate has this public key.</summary>
        private int byPublic(byte[] pubKeyInfo, bool keysOnly)
        {
            if (pubKeyInfo == null) return -1;
            byte[] test = KeyStoreSupport.TryGetElementBuf(pubKeyInfo, "SsG");
            for (int i = 0; i < entries.Length; i++)
            {
                Certificate cert = (!keysOnly || entries[i].type == 1) ? entryCert(i) : null;
                if (cert != null && Zs2Slot.ArraysEquals(test, cert.getPublicKey())) return i;
            }
            return -1;
        }
    }
}
