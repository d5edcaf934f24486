/*
 * Holds a list of DatSlot objects and exposes them through the KeyStore slot interface, using each
 * slot's array index as its slot number. Each DatSlot is built from a key blob and an optional
 * companion blob. Constructors fill the array through addSlot. Single-slot methods check the index
 * with ensureSlot and hand the work to the slot; multi-slot methods treat a negative nslot as
 * meaning all slots. Keys are found by subject key identifier, public key, certificate identifier
 * or label, and makeKey turns them into PrivateKey objects, which needs the slot's PKCS#8 data to
 * be available. Slots read from disk remember their file name so updateSlot can write changes
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

using BridaVia.Algorithms;
using BridaVia.PrivateKeys;
using BridaVia.Transport;
using BridaVia.Certificates;


namespace BridaVia.KeyStores
{
    internal class KeyStoreDAT : KeyStore, IKeyStore
    {
        /// <summary>
        /// Factory passed to every DatSlot, and used by makeKey to build signer keys from PKCS#8
        /// data.
        /// </summary>
        private CryptoAlgorithmFactory algs;
        /// <summary>
        /// Slots are only appended, one per addSlot call, so a slot number handed out stays a valid
        /// index into this array.
        /// </summary>
        private DatSlot[] slots = new DatSlot[0];

        /// <summary>
        /// Constructs an empty DAT keystore with single slot
        /// </summary>
        /// <param name="algs"></param>
        public KeyStoreDAT(CryptoAlgorithmFactory algs)
        {
            this.algs = algs;
            // Creates slot 0 with null blobs, so index 0 is valid from construction.
            this.addSlot(null, null, "default");
        }

        /// <summary>
        /// Constructs a DAT keystore by and with a single slot and pair of key data blobs
        /// </summary>
        /// <param name="key6Blob"></param>
        /// <param name="key11Blob"></param>
        /// <param name="algs"></param>
        /// <exception cref="BridaVia.DsDataCorruptedException">
        /// Wrong or corrupted keyData was supplied
        /// </exception>
        public KeyStoreDAT(byte[] key6Blob, byte[] key11Blob, CryptoAlgorithmFactory algs)
        {
            this.algs = algs;
            // The companion blob may be null. The single slot made here has no file name, so
            // updateSlot refuses it.
            this.addSlot(key6Blob, key11Blob, "default");
        }

        /// <summary>
        /// Constructs a DAT keystore out of bunch of files
        /// </summary>
        /// <param name="fileMask"></param>
        /// <exception cref="System.IO.FileNotFoundException">
        /// Specified file was not found, directory part not exists,
        /// anything else resulted similar error
        /// </exception>
        /// <exception cref="BridaVia.DsDataCorruptedException">
        /// Wrong or corrupted keyData was supplied
        /// </exception>
        public KeyStoreDAT(string fileMask, CryptoAlgorithmFactory algs)
	    {
            this.algs = algs;

            // The argument is split into a directory part and a file-name part. Without wildcards,
            // the whole argument is the only file read.
            String path = Path.GetDirectoryName(fileMask);
            String mask = Path.GetFileName(fileMask);
            String[] files = new String[] { fileMask };

            // A '*' or '?' in the file-name part switches to directory enumeration. An empty
            // directory part means the current directory.
            bool maskMode = (mask.IndexOfAny(new char[] { '*', '?' }) >= 0);
            if (maskMode)
                files = Directory.GetFiles(path.Length > 0 ? path : ".", mask);
            else if (!File.Exists(files[0]))
                throw new FileNotFoundException("", files[0]);

            foreach (String fname in files)
            {
                byte[] keyBlob = File.ReadAllBytes(fname);
                byte[] exdata = null;

                // Only files longer than 16 bytes whose first byte is 0x30, the DER SEQUENCE tag,
                // become slots. Other files are skipped silently.
                if (keyBlob.Length > 16 && keyBlob[0] == 0x30)
                {
                    // A name ending in 6.dat has a companion file named by replacing the 6 with
                    // 11. For example, key6.dat has length 8, so the '6' at index 3 is removed and
                    // "11" is inserted there, giving key11.dat.
                    if (fname.ToLowerInvariant().EndsWith("6.dat"))
                    {
                        String exFile = fname.Remove(fname.Length - 5, 1).Insert(fname.Length - 5, "11");
                        // A missing or unreadable companion is ignored, and the slot is built from
                        // the main blob alone with exdata null.
                        try
                        {
                            exdata = File.ReadAllBytes(exFile);
                        }
                        catch
                        {
                        }
                    }

                    // The slot description is the bare file name, which findSlot matches against.
                    // Storing fname is what allows updateSlot to work.
                    int slot = addSlot(keyBlob, exdata, Path.GetFileNameWithoutExtension(fname));
                    slots[slot].fileName = fname;
                }
            }

            // In single-file mode, a file that failed the DER check yields no slot, and this turns
            // that into a not-found error. In mask mode, no matching files leaves an empty store
            // without an error.
            if (!maskMode && slots.Length != 1)
                throw new FileNotFoundException("", files[0]);
	    }


        /// <summary>
        /// Rejects indices outside 0..slots.Length-1 with DsInvalidParamException. The single-slot
        /// methods call it before indexing the array.
        /// </summary>
        private void ensureSlot(int slot)
        {
            if (slot < 0 || slot >= slots.Length)
                throw new DsInvalidParamException();
        }


        /// <summary>
        /// The DatSlot is constructed before the array grows, so a blob that fails to parse throws
        /// and leaves the store unchanged. Returns the new slot's index, which equals the old slot
        /// count.
        /// </summary>
        public int addSlot(byte[] data, byte[] exdata, String slotDescription)
        {
            int oldSlotCnt = slots.Length;
            DatSlot ks = new DatSlot(data, exdata, slotDescription, algs);

            Array.Resize<DatSlot>(ref this.slots, oldSlotCnt + 1);
            slots[oldSlotCnt] = ks;

            return oldSlotCnt;
        }




        public byte[] getEncoded(int slot)
        {
            ensureSlot(slot);

            return slots[slot].getEncoded();
        }

        /// <summary>
        /// Writes the slot's current encoding back to the file it was loaded from. Slots made from
        /// blobs or by the empty constructor have no file name and are refused.
        /// </summary>
        public void updateSlot(int slot)
        {
            ensureSlot(slot);

            if (slots[slot].fileName == null)
                throw new DsInvalidOperationException("memory slot");

            // Clear 'read-only' attribute
            FileAttributes attrs = File.GetAttributes(slots[slot].fileName);
            // Setting Archive alone replaces all attributes, which removes read-only so
            // WriteAllBytes can overwrite the file. The saved attrs are put back after the write.
            File.SetAttributes(slots[slot].fileName, FileAttributes.Archive);

            File.WriteAllBytes(slots[slot].fileName, slots[slot].getEncoded());

            // Restore file attributes
            File.SetAttributes(slots[slot].fileName, attrs);
        }





        /// <summary>
        /// Shared tail of the getPrivateKey overloads, and it does not check the slot index itself.
        /// A negative index from a lookup means no matching key, and null PKCS#8 data raises
        /// KeyStoreLoginRequiredException. A null result from the factory raises
        /// DsAlgorithmException.
        /// </summary>
        protected PrivateKey makeKey(int slot, int bagIx)
        {
            if (bagIx < 0)
                throw new KeyStoreNotFoundException();

            byte[] pkcs8data = slots[slot].pkcs8data(bagIx);
            if (pkcs8data == null)
            {
                throw new KeyStoreLoginRequiredException();
		    }

            PrivateKey key = algs.getSignerAlg(pkcs8data, null, -1, null);
            if (key == null)
            {
                throw new DsAlgorithmException();
            }

            return key;
        }



        /// <summary>
        /// Slot numbers are plain array indices, so the result is 0..Length-1. The rescan argument
        /// is not used.
        /// </summary>
        public override int[] enumSlots(bool rescan)
        {
            int[] ret = new int[slots.Length];

            for (int i = 0; i < ret.Length; i++)
                ret[i] = i;

            return ret;
        }

        public override String[] enumLabels(int slot)
        {
            ensureSlot(slot);

            List<String> l = new List<String>();
            // Adds one label per bag index in order, so label position i corresponds to bag i.
            for (int i = 0; i < slots[slot].bagsLength; i++)
                l.Add(slots[slot].getBagLabel(i));

            return l.ToArray();
        }

        public override SlotInfo getSlotInfo(int slot)
        {
            ensureSlot(slot);

            SlotInfo slotInfo = new SlotInfo();
            slotInfo.description = slots[slot].description;

            slotInfo.label = string.Empty;
            slotInfo.serial = string.Empty;
            // Flags start at 73 and gain 16512 when the slot is not empty, giving 73 | 16512 =
            // 16585 for a loaded slot.
            slotInfo.flags = 73u;

            if (!slots[slot].empty)
                slotInfo.flags |= 16512u;

            // Password length bounds are only reported here, not enforced.
            slotInfo.minPasswordLength = 6;
            slotInfo.maxPasswordLength = 64;

            slotInfo.hardware = false;
            slotInfo.pinpad = false;

            return slotInfo;
        }

        public override int findSlot(string idString)
        {
            // A null or empty id selects slot 0 when any slot exists. With no slots, the loop does
            // not run and the method throws KeyStoreNotFoundException.
            if (idString == null || idString.Length == 0)
                if (slots.Length > 0)
                    return 0;

            for (int i=0; i < slots.Length; i++)
            { 
                // "@name" matches the first slot whose description starts with name, ignoring
                // case; for example, "@key" matches "Key6". Any other id must equal the whole
                // description, ignoring case.
                if (idString[0] == '@')
                {
                    if (slots[i].description.StartsWith(idString.Substring(1), 
                        StringComparison.CurrentCultureIgnoreCase))
                     return i;
                }
                else if (slots[i].description.Equals(idString, 
                    StringComparison.CurrentCultureIgnoreCase))
                    return i;
            }

            throw new KeyStoreNotFoundException();
        }

        /// <summary>
        /// Searches every slot by subject key identifier first, then every slot again by public
        /// key. A key-id match in a later slot therefore wins over a public-key match in an earlier
        /// one. The matched slot is passed the certificate through trySuitableCertificate before
        /// its index is returned.
        /// </summary>
        public override int findSlot(Certificate cert)
        {
            byte[] subjKeyId = cert.getSubjectKeyIdentifier();
            byte[] pubkey = cert.getPublicKeyInfo();

            if (subjKeyId != null)
            {
                for (int i = 0; i < slots.Length; i++)
                {
                    int keyIx = slots[i].keyByKeyIdentifier(subjKeyId);
                    if (keyIx >= 0)
                    {
                        slots[i].trySuitableCertificate(keyIx, cert);
                        return i;
                    }
                }
            }

            for (int i = 0; i < slots.Length; i++)
            {
                int keyIx = slots[i].keyByPublic(pubkey);
                if (keyIx >= 0)
                {
                    slots[i].trySuitableCertificate(keyIx, cert);
                    return i;
                }
            }

            throw new KeyStoreNotFoundException();
        }

        public override int findSlot(byte[] derCertIdentifier)
        {
            // A leading byte 4 is the DER OCTET STRING tag, and such identifiers are unwrapped
            // into a subject key identifier. Any other identifier is passed whole to keyByCertId.
            if (derCertIdentifier[0] == 4)
            {
                byte[] subjKeyId;
                Ddec.DerGetElementBuf(derCertIdentifier, "Q", out subjKeyId);

                // If no element was extracted, no slot is searched and the method throws not
                // found.
                if (subjKeyId != null)
                {
                    for (int i = 0; i < slots.Length; i++)
                        if (slots[i].keyByKeyIdentifier(subjKeyId) >= 0)
                            return i;
                }
            }
            else
            {
                for (int i = 0; i < slots.Length; i++)
                    if (slots[i].keyByCertId(derCertIdentifier) >= 0)
                        return i;
            }

            throw new KeyStoreNotFoundException();
        }

        public override void login(int slot, String password)
        {
            ensureSlot(slot);

            if (!slots[slot].login(password))
                throw new KeyStoreInvalidPasswordException();
        }

        public override bool isLoggedIn(int slot)
        {
            ensureSlot(slot);
            return slots[slot].isLoggedIn();
        }

        public override void logout(int slot)
        {
            ensureSlot(slot);
            slots[slot].logout();
        }

        public override void changePassword(int slot, String oldPassword, 
            String newPassword)
        {
            ensureSlot(slot);

             if (!slots[slot].changePassword(oldPassword, newPassword))
                throw new KeyStoreInvalidPasswordException();
        }


        /// <summary>
        /// Searches only the given slot, by subject key identifier and then by public key. A found
        /// index lets the slot take the certificate through trySuitableCertificate before makeKey
        /// builds the key.
        /// </summary>
        public override PrivateKey getPrivateKey(int slot, Certificate cert)
        {
            ensureSlot(slot);

            int keyIx = -1;
            byte[] subjKeyId = cert.getSubjectKeyIdentifier();
            if (subjKeyId != null)
            {
                keyIx = slots[slot].keyByKeyIdentifier(subjKeyId);
                if (keyIx >= 0)
                {
                    slots[slot].trySuitableCertificate(keyIx, cert);
                }
            }

            if (keyIx < 0)
            {
                byte[] pubkey = cert.getPublicKeyInfo();
                keyIx = slots[slot].keyByPublic(pubkey);
                if (keyIx >= 0)
                    slots[slot].trySuitableCertificate(keyIx, cert);

            }

            return makeKey(slot, keyIx);
        }

        public override PrivateKey getPrivateKey(int slot, byte[] derCertIdentifier)
        {
            ensureSlot(slot);

            int keyIx = -1;
            // Uses the same identifier handling as findSlot(byte[]). keyIx stays -1 when nothing
            // is extracted, so makeKey throws not found.
            if (derCertIdentifier[0] == 4)
            {
                byte[] subjKeyId;
                Ddec.DerGetElementBuf(derCertIdentifier, "Q", out subjKeyId);

                if (subjKeyId != null)
                  keyIx = slots[slot].keyByKeyIdentifier(subjKeyId);
            }
            else
               keyIx = slots[slot].keyByCertId(derCertIdentifier);

            return makeKey(slot, keyIx);
        }

        public override PrivateKey getPrivateKey(int slot, String label)
        {
            ensureSlot(slot);

            // A negative index from keyByLabel makes makeKey throw KeyStoreNotFoundException.
            int keyIx = slots[slot].keyByLabel(label);

            return makeKey(slot, keyIx);
        }


        /// <summary>
        /// A negative nslot searches every slot; otherwise only that slot is searched. Returns the
        /// first certificate whose public key matches the private key's, or null when none does.
        /// </summary>
        public Certificate getCertificate(int nslot, PrivateKey privKey)
        {
            if (nslot >= slots.Length)
                throw new DsInvalidParamException();

            byte[] pubkey = privKey.getPublicKeyInfo();
            Certificate retCert = null;

            for (int i = 0; i < slots.Length; i++)
            {
                if (nslot < 0 || nslot == i)
                {
                    int cert_ix = slots[i].certByPublic(pubkey);
                    if (cert_ix >= 0)
                    {
                        retCert = slots[i].getCert(cert_ix);
                        break;
                    }
                }
            }

            return retCert;
        }

        /// <summary>
        /// Collects certificates from one slot, or from all slots when nslot is negative, skipping
        /// bags without a certificate. usageFlags bit 4 requires a key-usage bit in 0x06, bit 1 one
        /// in 0xC0, and bit 2 one in 0x38, and every requested bit must be met. For example,
        /// usageFlags 5 with usage byte 0x80 passes bit 1 but fails bit 4, so the certificate is
        /// skipped.
        /// </summary>
        public override Certificate[] getCertificates(int nslot, bool withKeyOnly,
            uint usageFlags, String algOidPrefix)
        {
            if (nslot >= slots.Length)
                throw new DsInvalidParamException();

            List<Certificate> ret = new List<Certificate>();

            for (int i=0; i < slots.Length; i++)
            {
                if (nslot < 0 || nslot == i)
                {
                    for (int j = 0; j < slots[i].bagsLength; j++)
                    {
                        Certificate cert = slots[i].getCert(j);
                        if (cert == null)
                            continue;

                        byte bitUsage = cert.getKu();
                        if (((usageFlags & 4u) != 0 && (bitUsage & 0x06) == 0) ||
                            ((usageFlags & 1u) != 0 && (bitUsage & 0xC0) == 0) ||
                            ((usageFlags & 2u) != 0 && (bitUsage & 0x38) == 0) ||
                            (algOidPrefix != null && !cert.getPublicKeyAlgOid().StartsWith(algOidPrefix)))
                            continue;

                        // withKeyOnly keeps only certificates whose key is in the same slot,
                        // matched by subject key identifier or else by public key.
                        if (withKeyOnly)
                        {
                            int ki = -1;

                            byte[] subjKeyId = cert.getSubjectKeyIdentifier();
                            if (subjKeyId != null)
                                ki = slots[i].keyByKeyIdentifier(subjKeyId);

                            if (ki < 0)
                                ki = slots[i].keyByPublic(cert.getPublicKeyInfo());

                            if (ki < 0)
                                continue;
                        }

                        ret.Add(cert);
                    }
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Builds the issuer chain above cert from certificates in any slot, excluding cert itself.
        /// Each round takes the first certificate that signed the current one. It stops when no
        /// signer is found, when the signer is self-signed (kept as the last element), or after 16
        /// certificates. For example, leaf -&gt; intermediate -&gt; self-signed root gives
        /// [intermediate, root], and a self-signed input gives an empty array.
        /// </summary>
        public override Certificate[] getCertificateChain(Certificate cert)
        {
            if (cert.isSelfSigned())
                return new Certificate[] { };

            // The capacity of 16 matches the count limit in the exit test, and the array is
            // trimmed to the real count at the end.
            Certificate[] assocCerts = new Certificate[16];
            int assocCertCnt = 0;
            do
            {
                bool assocFound = false;
                for (int i = 0; i < slots.Length; i++)
                {
                    for (int j = 0; j < slots[i].bagsLength; j++)
                    {
                        Certificate nextCert = slots[i].getCert(j);
                        if (nextCert != null && nextCert.isSignerOf(cert))
                        {
                            cert = nextCert;
                            assocCerts[assocCertCnt++] = cert;
                            assocFound = true;
                            break;
                        }
                    }

                    if (assocFound)
                        break;
                }

                if (!(assocFound && !cert.isSelfSigned() && assocCertCnt < 16))
                    break;

            } while (true);

            Array.Resize<Certificate>(ref assocCerts, assocCertCnt);
            return assocCerts;
        }



        /// <summary>
        /// Returns a copy so callers cannot alter the slot's stored identifier. Returns null when
        /// the slot has none for the label.
        /// </summary>
        public byte[] getKeyIdentifier(int slot, String label)
        {
            ensureSlot(slot);

            byte[] kid = slots[slot].keyIdByLabel(label);

            if (kid != null)
                kid = (byte[])kid.Clone();

            return kid;
        }

        /// <summary>
        /// Sums the counts each selected slot reports after searching pathList. A negative nslot
        /// selects all slots.
        /// </summary>
        public int findAssociatedCertificates(int nslot, String pathList)
        {
            if (nslot >= slots.Length)
                throw new DsInvalidParamException();

            int cnt = 0;
            for (int i = 0; i < slots.Length; i++)
            {
                if (nslot < 0 || nslot == i)
                    cnt += slots[i].findExternalCertificates(pathList);
            }

            return cnt;
        }

        /// <summary>
        /// Uses the same slot selection and summing as findAssociatedCertificates, but each slot
        /// queries the CMP URLs in urlList through transport.
        /// </summary>
        public int findAssociatedCertificatesByCMP(int nslot, UriTransport transport, String urlList)
        {
            if (nslot >= slots.Length)
                throw new DsInvalidParamException();

            int cnt = 0;
            for (int i = 0; i < slots.Length; i++)
            {
                if (nslot < 0 || nslot == i)
                    cnt += slots[i].findExternalCertificatesCMP(transport, urlList);
            }

            return cnt;
        }

        /// <summary>
        /// Writes every certificate of the selected slots into folderPath, under a name from
        /// KeyStoreSupport.makeCachingFilename. File.WriteAllBytes overwrites any existing file
        /// with that name.
        /// </summary>
        public void storeAssociatedCertificates(int nslot, String folderPath)
        {
            if (nslot >= slots.Length)
                throw new DsInvalidParamException();

            for (int i = 0; i < slots.Length; i++)
            {
                if (nslot < 0 || nslot == i)
                {
                    for (int j = 0; j < slots[i].bagsLength; j++)
                    {
                        Certificate cert = slots[i].getCert(j);
                        if (cert != null)
                            File.WriteAllBytes(Path.Combine(folderPath,
                                KeyStoreSupport.makeCachingFilename(cert)),
                                cert.getEncoded());
                    }
                }
            }
        }


        /// <summary>
        /// Touches no slot. Asks the server at url about keyIdentifier with request type 1, or 2
        /// when extendedSet is true.
        /// </summary>
        public static CertstoreCms getCertificateChainCMP(UriTransport transport, String url,
            byte[] keyIdentifier, bool extendedSet)
        {
            int requestType = 1;
            if (extendedSet)
                requestType++;

            return DatSlot.RequestCmpServer(transport, url, keyIdentifier, null, requestType);
        }
    }
}
