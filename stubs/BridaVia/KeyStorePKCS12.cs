// Stand-in for the outside BridaVia library: BridaVia.KeyStores.KeyStorePKCS12, a PKCS#12 (.pfx/.p12) key
// container holding DSTU 4145 keys, read and written with the BouncyCastle Asn1.Pkcs classes. Keys are PBES2
// shrouded (GOST 28147 / HMAC GOST 34.311 when written here), the whole file MAC'ed with the password.
using System;
using System.Collections.Generic;
using System.IO;
using BridaVia.Algorithms;
using BridaVia.PrivateKeys;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace BridaVia.KeyStores
{
    /// <summary>A PKCS#12 container as a key store of one slot (slot 0, described by the file name).</summary>
    public class KeyStorePKCS12 : KeyStore
    {
        internal class Item
        {
            public string label;
            public byte[] localKeyId;
            public Certificate cert;
            public EncryptedPrivateKeyInfo shrouded;
            public byte[] pkcs8;
            public byte[] publicKey;
        }

        private const int ITERATIONS = 256;
        private static readonly DerObjectIdentifier FriendlyName = PkcsObjectIdentifiers.Pkcs9AtFriendlyName;
        private static readonly DerObjectIdentifier LocalKeyId = PkcsObjectIdentifiers.Pkcs9AtLocalKeyID;

        private readonly CryptoAlgorithmFactory algs;
        private readonly string description = "default";
        private Pfx pfx;
        private List<Item> certs = new List<Item>();
        private List<Item> keys = new List<Item>();
        private readonly List<Org.BouncyCastle.Asn1.Pkcs.EncryptedData> sealedParts = new List<Org.BouncyCastle.Asn1.Pkcs.EncryptedData>();

        public KeyStorePKCS12(string fileName, CryptoAlgorithmFactory algs) : this(File.ReadAllBytes(fileName), algs)
        {
            description = Path.GetFileNameWithoutExtension(fileName);
        }

        public KeyStorePKCS12(byte[] blob, CryptoAlgorithmFactory algs)
        {
            this.algs = algs;
            try
            {
                pfx = Pfx.GetInstance(Asn1Object.FromByteArray(blob));
                foreach (ContentInfo ci in AuthSafe(pfx).GetContentInfo())
                {
                    if (ci.ContentType.Equals(PkcsObjectIdentifiers.Data))
                        ReadBags(Asn1OctetString.GetInstance(ci.Content).GetOctets());
                    else if (ci.ContentType.Equals(PkcsObjectIdentifiers.EncryptedData))
                        sealedParts.Add(Org.BouncyCastle.Asn1.Pkcs.EncryptedData.GetInstance(ci.Content));
                }
            }
            catch (Exception) { throw new DsDataCorruptedException(); }
            if (keys.Count == 0 && certs.Count == 0 && sealedParts.Count == 0) throw new DsDataCorruptedException();
        }

        private static AuthenticatedSafe AuthSafe(Pfx pfx)
        {
            if (!pfx.AuthSafe.ContentType.Equals(PkcsObjectIdentifiers.Data)) throw new DsDataCorruptedException();
            return AuthenticatedSafe.GetInstance(Asn1Object.FromByteArray(Asn1OctetString.GetInstance(pfx.AuthSafe.Content).GetOctets()));
        }

        private void ReadBags(byte[] safeContents)
        {
            foreach (Asn1Encodable e in Asn1Sequence.GetInstance(Asn1Object.FromByteArray(safeContents)))
            {
                SafeBag bag = SafeBag.GetInstance(e);
                Item it = new Item();
                if (bag.BagAttributes != null)
                    foreach (Asn1Encodable a in bag.BagAttributes)
                    {
                        Org.BouncyCastle.Asn1.Pkcs.AttributePkcs attr = Org.BouncyCastle.Asn1.Pkcs.AttributePkcs.GetInstance(a);
                        if (attr.AttrType.Equals(FriendlyName)) it.label = ((IAsn1String)attr.AttrValues[0]).GetString();
                        else if (attr.AttrType.Equals(LocalKeyId)) it.localKeyId = Asn1OctetString.GetInstance(attr.AttrValues[0]).GetOctets();
                    }
                if (bag.BagID.Equals(PkcsObjectIdentifiers.CertBag))
                {
                    CertBag cb = CertBag.GetInstance(bag.BagValue);
                    if (!cb.CertID.Equals(PkcsObjectIdentifiers.X509Certificate)) continue;
                    it.cert = new Certificate(Asn1OctetString.GetInstance(cb.CertValue).GetOctets());
                    certs.Add(it);
                }
                else if (bag.BagID.Equals(PkcsObjectIdentifiers.Pkcs8ShroudedKeyBag))
                {
                    it.shrouded = EncryptedPrivateKeyInfo.GetInstance(bag.BagValue);
                    keys.Add(it);
                }
                else if (bag.BagID.Equals(PkcsObjectIdentifiers.KeyBag))
                {
                    it.pkcs8 = bag.BagValue.GetEncoded();
                    keys.Add(it);
                }
            }
        }

        private static byte[] Decrypt(AlgorithmIdentifier alg, byte[] data, string password)
        {
            if (alg.Algorithm.Id == PasswordBasedAlg.OID_PBES2)
            {
                ContentEncryptionAlg dec = new PasswordBasedAlg(password, PbeS2Parameters.GetInstance(alg.Parameters)).getEncryptor();
                byte[] buf = (byte[])data.Clone();
                int n;
                dec.decryptFinal(buf, 0, buf.Length, out n);
                Array.Resize(ref buf, n);
                return buf;
            }
            IBufferedCipher c = (IBufferedCipher)PbeUtilities.CreateEngine(alg);
            c.Init(false, PbeUtilities.GenerateCipherParameters(alg, password.ToCharArray()));
            return c.DoFinal(data);
        }

        private static IDigest MacDigest(AlgorithmIdentifier alg)
        {
            return Dstu.NewDigest(alg.Algorithm.Id);
        }

        private static byte[] Mac(AlgorithmIdentifier alg, string password, byte[] salt, int iterations, byte[] data)
        {
            IDigest digest = MacDigest(alg);
            Pkcs12ParametersGenerator gen = new Pkcs12ParametersGenerator(MacDigest(alg));
            gen.Init(PbeParametersGenerator.Pkcs12PasswordToBytes(password.ToCharArray()), salt, iterations);
            HMac hmac = new HMac(digest);
            hmac.Init(gen.GenerateDerivedMacParameters(digest.GetDigestSize() * 8));
            hmac.BlockUpdate(data, 0, data.Length);
            byte[] res = new byte[hmac.GetMacSize()];
            hmac.DoFinal(res, 0);
            return res;
        }

        private void ensureSlot(int slot)
        {
            if (slot != 0) throw new DsInvalidParamException();
        }

        public override int[] enumSlots(bool rescan) { return new int[] { 0 }; }

        public override SlotInfo getSlotInfo(int slot)
        {
            ensureSlot(slot);
            SlotInfo info = new SlotInfo();
            info.description = description;
            info.label = string.Empty;
            info.serial = string.Empty;
            info.flags = 73u;
            if (keys.Count > 0) info.flags |= 16512u;
            info.minPasswordLength = 1;
            info.maxPasswordLength = 64;
            info.hardware = false;
            info.pinpad = false;
            return info;
        }

        public override int findSlot(Certificate cert)
        {
            if (KeyFor(cert) >= 0 || certs.Exists(c => c.cert.isEqualTo(cert))) return 0;
            throw new KeyStoreNotFoundException();
        }

        /// <summary>Checks the password against the MAC, then opens the shrouded keys and sealed parts.</summary>
        public override void login(int slot, string password)
        {
            ensureSlot(slot);
            password = password ?? string.Empty;
            if (pfx.MacData != null)
            {
                MacData md = pfx.MacData;
                byte[] data = Asn1OctetString.GetInstance(pfx.AuthSafe.Content).GetOctets();
                byte[] mac;
                try { mac = Mac(md.Mac.AlgorithmID, password, md.GetSalt(), md.IterationCount.IntValue, data); }
                catch (DsException) { throw; }
                catch (Exception) { throw new DsAlgorithmException(); }
                if (!Org.BouncyCastle.Utilities.Arrays.FixedTimeEquals(mac, md.Mac.GetDigest()))
                    throw new KeyStoreInvalidPasswordException();
            }
            try
            {
                foreach (Org.BouncyCastle.Asn1.Pkcs.EncryptedData ed in sealedParts)
                    ReadBags(Decrypt(ed.EncryptionAlgorithm, ed.Content.GetOctets(), password));
                sealedParts.Clear();
                foreach (Item k in keys)
                {
                    if (k.shrouded != null)
                        k.pkcs8 = Decrypt(k.shrouded.EncryptionAlgorithm, k.shrouded.GetEncryptedData(), password);
                    PrivateKey pk = algs.getSignerAlg(k.pkcs8, null, -1, null);
                    if (pk != null) k.publicKey = SubjectPublicKeyInfo.GetInstance(Asn1Object.FromByteArray(pk.getPublicKeyInfo())).PublicKey.GetOctets();
                }
            }
            catch (Exception)
            {
                logout(slot);
                throw new KeyStoreInvalidPasswordException();
            }
        }

        public override void logout(int slot)
        {
            ensureSlot(slot);
            foreach (Item k in keys)
                if (k.shrouded != null && k.pkcs8 != null)
                {
                    Array.Clear(k.pkcs8, 0, k.pkcs8.Length);
                    k.pkcs8 = null;
                }
        }

        private int KeyFor(Certificate cert)
        {
            Item ci = certs.Find(c => c.cert.isEqualTo(cert));
            if (ci != null && ci.localKeyId != null)
            {
                int i = keys.FindIndex(k => Org.BouncyCastle.Utilities.Arrays.AreEqual(k.localKeyId, ci.localKeyId));
                if (i >= 0) return i;
            }
            byte[] pub = cert.getPublicKey();
            return keys.FindIndex(k => k.publicKey != null && Org.BouncyCastle.Utilities.Arrays.AreEqual(k.publicKey, pub));
        }

        private PrivateKey MakeKey(int ix)
        {
            if (ix < 0) throw new KeyStoreNotFoundException();
            if (keys[ix].pkcs8 == null) throw new KeyStoreLoginRequiredException();
            PrivateKey key = algs.getSignerAlg(keys[ix].pkcs8, null, -1, null);
            if (key == null) throw new DsAlgorithmException();
            return key;
        }

        public override PrivateKey getPrivateKey(int slot, Certificate cert)
        {
            ensureSlot(slot);
            return MakeKey(KeyFor(cert));
        }

        public override Certificate[] getCertificates(int nslot, bool withKeyOnly, uint usageFlags, string algOidPrefix)
        {
            if (nslot > 0) throw new DsInvalidParamException();
            List<Certificate> res = new List<Certificate>();
            foreach (Item it in certs)
            {
                byte ku = it.cert.getKu();
                if ((usageFlags & 4u) != 0 && (ku & 6) == 0
                    || (usageFlags & 1u) != 0 && (ku & 192) == 0
                    || (usageFlags & 2u) != 0 && (ku & 56) == 0
                    || algOidPrefix != null && !it.cert.getPublicKeyAlgOid().StartsWith(algOidPrefix))
                    continue;
                if (withKeyOnly && KeyFor(it.cert) < 0) continue;
                res.Add(it.cert);
            }
            return res.ToArray();
        }

        private static Asn1Set Attrs(Item it)
        {
            Asn1EncodableVector v = new Asn1EncodableVector();
            if (it.label != null) v.Add(new Org.BouncyCastle.Asn1.Pkcs.AttributePkcs(FriendlyName, new DerSet(new DerBmpString(it.label))));
            if (it.localKeyId != null) v.Add(new Org.BouncyCastle.Asn1.Pkcs.AttributePkcs(LocalKeyId, new DerSet(new DerOctetString(it.localKeyId))));
            return v.Count == 0 ? null : new DerSet(v);
        }

        /// <summary>A PKCS#12 file: certificates in the clear, keys shrouded by PBES2 (PBKDF2 with HMAC GOST 34.311, GOST 28147 CFB),
        /// MAC by HMAC GOST 34.311.</summary>
        internal static byte[] Encode(string password, IList<Item> keys, IList<Item> certs, CryptoAlgorithmFactory algs)
        {
            Asn1EncodableVector certBags = new Asn1EncodableVector(), keyBags = new Asn1EncodableVector();
            foreach (Item c in certs)
                certBags.Add(new SafeBag(PkcsObjectIdentifiers.CertBag,
                    new CertBag(PkcsObjectIdentifiers.X509Certificate, new DerOctetString(c.cert.getEncoded())), Attrs(c)));
            foreach (Item k in keys)
            {
                byte[] salt = new byte[16];
                algs.generateRandom(salt);
                PasswordBasedAlg pbe = algs.getPasswordBasedAlg(password, PasswordBasedAlg.OID_PBES2, salt, ITERATIONS, Dstu.OID_HMAC_GOST34311, Dstu.OID_GOST28147_CFB);
                byte[] enc = new byte[k.pkcs8.Length + 32];
                int n = pbe.getEncryptor().encryptFinal(k.pkcs8, 0, k.pkcs8.Length, enc, 0);
                Array.Resize(ref enc, n);
                EncryptedPrivateKeyInfo epki = new EncryptedPrivateKeyInfo(
                    Dstu.AlgId(PasswordBasedAlg.OID_PBES2, Asn1Object.FromByteArray(pbe.getParams())), enc);
                keyBags.Add(new SafeBag(PkcsObjectIdentifiers.Pkcs8ShroudedKeyBag, epki, Attrs(k)));
            }
            ContentInfo[] parts = {
                new ContentInfo(PkcsObjectIdentifiers.Data, new DerOctetString(new DerSequence(certBags).GetEncoded())),
                new ContentInfo(PkcsObjectIdentifiers.Data, new DerOctetString(new DerSequence(keyBags).GetEncoded()))
            };
            byte[] authSafe = new AuthenticatedSafe(parts).GetEncoded(Asn1Encodable.Der);
            byte[] macSalt = new byte[16];
            algs.generateRandom(macSalt);
            AlgorithmIdentifier macAlg = Dstu.AlgId(Dstu.OID_GOST34311, DerNull.Instance);
            MacData macData = new MacData(new DigestInfo(macAlg, Mac(macAlg, password, macSalt, ITERATIONS, authSafe)), macSalt, ITERATIONS);
            return new Pfx(new ContentInfo(PkcsObjectIdentifiers.Data, new DerOctetString(authSafe)), macData).GetEncoded(Asn1Encodable.Der);
        }
    }
}
