/*
 * Wraps JksSlot objects, each parsed from a whole JKS file or blob, behind the KeyStore slot
 * interface, using array indices as slot numbers. Constructors append slots through addSlot.
 * Single-slot public methods check the index with ensureSlot and hand the work to the slot.
 * makeKey turns a located key entry into a PrivateKey once its PKCS#8 data is available.
 * Certificates are parsed from entries' raw blobs, and any that fail to parse are skipped. The
 * associated-certificate operations throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using BridaVia.Algorithms;
using BridaVia.PrivateKeys;
using System.IO;
using System.Security.Cryptography;


namespace BridaVia.KeyStores
{
    internal class KeystoreJksKey
    {
        public String label = null;
        public int entryIx;
        public int certSubIx;
        public int keySubIx;
    }



    internal class KeyStoreJKS : KeyStore, IKeyStore
    {
        private CryptoAlgorithmFactory algs;
        /// <summary>
        /// Only addSlot appends to this array, and slot numbers are indices into it.
        /// </summary>
        private JksSlot[] slots = new JksSlot[0];

        /// <summary>
        /// Constructs an empty JKS keystore with single slot
        /// </summary>
        /// <param name="algs"></param>
        public KeyStoreJKS(CryptoAlgorithmFactory algs)
        {
            this.algs = algs;
            // Slot 0 is created with null data, so index 0 is valid from construction.
            this.addSlot(null, "default");
        }

        /// <summary>
        /// Constructs a JKS keystore by and with slot based on PKCS#12 blob
        /// </summary>
        /// <param name="pfxBlob"></param>
        /// <param name="algs"></param>
        /// <exception cref="BridaVia.DsDataCorruptedException">
        /// Wrong or corrupted keyData was supplied
        /// </exception>
        public KeyStoreJKS(byte[] pfxBlob, CryptoAlgorithmFactory algs)
        {
            this.algs = algs;
            this.addSlot(pfxBlob, "default");
        }

        /// <summary>
        /// Constructs a JKS keystore out of bunch of files
        /// </summary>
        /// <param name="fileMask"></param>
        /// <exception cref="System.IO.FileNotFoundException">
        /// Specified file was not found, directory part not exists,
        /// anything else resulted similar error
        /// </exception>
        /// <exception cref="BridaVia.DsDataCorruptedException">
        /// Wrong or corrupted keyData was supplied
        /// </exception>
        public KeyStoreJKS(string fileMask, CryptoAlgorithmFactory algs)
	    {
            this.algs = algs;

            String path = Path.GetDirectoryName(fileMask);
            String mask = Path.GetFileName(fileMask);
            String[] files = new String[] { fileMask };

            // Wildcards in the file-name part enumerate the directory, using the current directory
            // when the path has no directory part. Otherwise the single file must exist.
            if (mask.IndexOfAny(new char[] { '*', '?' }) >= 0)
                files = Directory.GetFiles(path.Length > 0 ? path : ".", mask);
            else if (!File.Exists(files[0]))
                throw new FileNotFoundException("", files[0]);

            // Every matched file becomes a slot with no content check here, and anything JksSlot
            // throws ends the constructor. An empty match leaves zero slots without an error.
            foreach (String fname in files)
            {
                byte[] fileData = File.ReadAllBytes(fname);
                int slot = addSlot(fileData, Path.GetFileNameWithoutExtension(fname));
                slots[slot].fileName = fname;
            }
	    }


        private void ensureSlot(int slot)
        {
            if (slot < 0 || slot >= slots.Length)
                throw new DsInvalidParamException();
        }


        /// <summary>
        /// The slot is built before the array grows, so a throwing JksSlot leaves the store
        /// unchanged. Returns the new slot's index.
        /// </summary>
        public int addSlot(byte[] data, String slotDescription)
        {
            int oldSlotCnt = slots.Length;
            JksSlot ks = new JksSlot(data, slotDescription, algs);

            Array.Resize<JksSlot>(ref this.slots, oldSlotCnt + 1);
            slots[oldSlotCnt] = ks;

            return oldSlotCnt;
        }




        public byte[] getEncoded(int slot)
        {
            ensureSlot(slot);

            return slots[slot].getEncoded();
        }

        /// <summary>
        /// Writes the slot's encoding straight over its source file. Slots without a file name,
        /// such as those made from a blob, are refused.
        /// </summary>
        public void updateSlot(int slot)
        {
            ensureSlot(slot);

            if (slots[slot].fileName == null)
                throw new DsInvalidOperationException("memory slot");

            File.WriteAllBytes(slots[slot].fileName, slots[slot].getEncoded());
        }





        /// <summary>
        /// A negative index means not found, and null PKCS#8 data means login is required. A null
        /// signer from the factory raises DsAlgorithmException. The slot index must already have
        /// been checked by the caller.
        /// </summary>
        private PrivateKey makeKey(int slot, int bagIx)
        {
            if (bagIx < 0)
                throw new KeyStoreNotFoundException();

            byte[] pkcs8data = slots[slot].getPkcs8Key(bagIx);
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



        public override int[] enumSlots(bool rescan)
        {
            int[] ret = new int[slots.Length];

            for (int i = 0; i < ret.Length; i++)
                ret[i] = i;

            return ret;
        }

        /// <summary>
        /// Only entries of type 1 add labels, so label positions do not line up with entry indices
        /// when other entry types are present.
        /// </summary>
        public override String[] enumLabels(int slot)
        {
            ensureSlot(slot);

            List<String> l = new List<String>();
            for (int i = 0; i < slots[slot].getEntriesCount(); i++)
            {
                if (slots[slot].getEntryType(i) == 1)
                    l.Add(slots[slot].getEntryLabel(i));
            }

            return l.ToArray();
        }

        public override SlotInfo getSlotInfo(int slot)
        {
            ensureSlot(slot);

            SlotInfo slotInfo = new SlotInfo();
            slotInfo.description = slots[slot].description;

            slotInfo.label = string.Empty;
            slotInfo.serial = string.Empty;
            // Flags start at 65 and gain 16512 for a non-empty slot, giving 65 | 16512 = 16577.
            slotInfo.flags = 65u;

            if (!slots[slot].empty)
                slotInfo.flags |= 16512u;

            slotInfo.minPasswordLength = 8;
            slotInfo.maxPasswordLength = 64;

            slotInfo.hardware = false;
            slotInfo.pinpad = false;

            return slotInfo;
        }

        public override int findSlot(String idString)
        {
            // A null or empty id returns slot 0 if any slot exists. "@prefix" matches a
            // description prefix, and any other id must match the full description, both ignoring
            // case.
            if (idString == null || idString.Length == 0)
                if (slots.Length > 0)
                    return 0;

            for (int i = 0; i < slots.Length; i++)
            {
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
        /// Checks every slot by subject key identifier first, then every slot by public key. The
        /// matched slot is not given the certificate.
        /// </summary>
        public override int findSlot(Certificate cert)
        {
            byte[] keyID = cert.getSubjectKeyIdentifier();
            byte[] pubkey = cert.getPublicKeyInfo();

            if (keyID != null)
            {
                for (int i = 0; i < slots.Length; i++)
                {
                    if (slots[i].keyByKeyIdentifier(keyID) >= 0)
                        return i;
                }
            }

            {
                for (int i = 0; i < slots.Length; i++)
                {
                    if (slots[i].keyByPublic(pubkey) >= 0)
                        return i;
                }

                throw new KeyStoreNotFoundException();
            }
        }

        public override int findSlot(byte[] derCertIdentifier)
        {
            // A leading 4 (DER OCTET STRING) is unwrapped to a subject key identifier. Any other
            // identifier is passed whole to keyByCertId.
            if (derCertIdentifier[0] == 4)
            {
                byte[] subjKeyId;
                Ddec.DerGetElementBuf(derCertIdentifier, "Q", out subjKeyId);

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


        /// <summary>
        /// Matches the key only by the certificate's public key, within this slot.
        /// </summary>
        public override PrivateKey getPrivateKey(int slot, Certificate cert)
        {
            ensureSlot(slot);

            byte[] pubkey = cert.getPublicKeyInfo();
            int keyIx = slots[slot].keyByPublic(pubkey);

            return makeKey(slot, keyIx);
        }

        public override PrivateKey getPrivateKey(int slot, byte[] derCertIdentifier)
        {
            ensureSlot(slot);

            // The identifier goes to keyByCertId as is, without the OCTET STRING unwrapping done
            // in findSlot(byte[]).
            int keyIx = slots[slot].keyByCertId(derCertIdentifier);

            return makeKey(slot, keyIx);
        }

        public override PrivateKey getPrivateKey(int slot, String label)
        {
            ensureSlot(slot);

            int keyIx = slots[slot].keyByLabel(label);

            return makeKey(slot, keyIx);
        }


        /// <summary>
        /// A negative nslot searches all slots. The matching entry's first certificate is parsed,
        /// and a parse failure moves on to the next slot. Returns null when nothing matches.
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
                    int certIx = slots[i].certByPublic(pubkey);
                    if (certIx >= 0)
                    {
                        // Sub-index 0 selects the entry's first certificate.
                        byte[] certBlob = slots[i].getEntryCertificate(certIx, 0);
                        try
                        {
                            retCert = new Certificate(certBlob);
                        }
                        catch (CertificateException)
                        {
                            continue;
                        }
                        break;
                    }
                }
            }

            return retCert;
        }

        /// <summary>
        /// Considers only the first certificate of each type-1 entry in the selected slots,
        /// skipping blobs that fail to parse. The usage and algorithm filters use the same bit
        /// masks as the DAT store; for example, usageFlags 2 needs a usage bit in 0x38.
        /// </summary>
        public override Certificate[] getCertificates(int nslot, bool withKeyOnly,
            uint usageFlags, String algOidPrefix)
        {
            if (nslot >= slots.Length)
                throw new DsInvalidParamException();

            List<Certificate> ret = new List<Certificate>();

            for (int i = 0; i < slots.Length; i++)
            {
                if (nslot < 0 || nslot == i)
                {
                    for (int j = 0; j < slots[i].getEntriesCount(); j++)
                    {
                        if (slots[i].getEntryType(j) == 1)
                        {
                            int certIx = 0;
                            Certificate cert;

                            byte[] certBlob = slots[i].getEntryCertificate(j, certIx);
                            try
                            {
                                cert = new Certificate(certBlob);
                            }
                            catch (CertificateException)
                            {
                                continue;
                            }

                            byte bitUsage = cert.getKu();
                            if (((usageFlags & 4u) != 0 && (bitUsage & 0x06) == 0) ||
                                ((usageFlags & 1u) != 0 && (bitUsage & 0xC0) == 0) ||
                                ((usageFlags & 2u) != 0 && (bitUsage & 0x38) == 0) ||
                                (algOidPrefix != null && !cert.getPublicKeyAlgOid().StartsWith(algOidPrefix)))
                                continue;

                            if (withKeyOnly && certIx > 0)
                            {
                                continue;
                            }

                            ret.Add(cert);
                        }
                    }
                }
            }

            return ret.ToArray();
        }


        /// <summary>
        /// Returns a copy so callers cannot alter the slot's stored identifier. Returns null if the
        /// slot has none for the label.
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
        /// Storing or fetching associated certificates throws NotSupportedException for this store
        /// type.
        /// </summary>
        public void storeAssociatedCertificates(int nslot, String folderPath)
        {
            throw new NotSupportedException();
        }

        public int findAssociatedCertificatesByCMP(int nslot, Transport.UriTransport transport, String urlList)
        {
            throw new NotSupportedException();
        }

        public int findAssociatedCertificates(int nslot, string pathList)
        {
            throw new NotSupportedException();
        }
    }
}
