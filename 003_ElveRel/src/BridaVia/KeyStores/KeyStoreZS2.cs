/*
 * A software key store that keeps an ordered array of Zs2Slot objects, each built from an
 * in-memory blob or a file, and addresses them by index. Public calls check the index with
 * ensureSlot and then delegate to the slot. Key lookups first try the certificate's subject key
 * identifier, then its public key info, and on a hit let the slot try the certificate against that
 * bag. makeKey turns a found bag's PKCS#8 data into a PrivateKey through the
 * CryptoAlgorithmFactory. Certificate searches treat a negative slot number as every slot.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BridaVia;
using BridaVia.Algorithms;
using BridaVia.Certificates;
using BridaVia.PrivateKeys;
using BridaVia.Transport;


namespace BridaVia.KeyStores
{
	internal class KeyStoreZS2 : KeyStore, IKeyStore
	{
		/// <summary>
		/// Slot numbers are array positions and slots are only ever appended, so an index stays
		/// valid for the life of the store.
		/// </summary>
		private Zs2Slot[] slots = new Zs2Slot[0];
		private CryptoAlgorithmFactory algs;


		public KeyStoreZS2(CryptoAlgorithmFactory algs)
		{
			this.algs = algs;
			addSlot(null, "default");
		}

		public KeyStoreZS2(byte[] zsBlob, CryptoAlgorithmFactory algs)
		{
			this.algs = algs;
			addSlot(zsBlob, "default");
		}

		public KeyStoreZS2(string fileMask, CryptoAlgorithmFactory algs)
		{
			this.algs = algs;
			var directory = Path.GetDirectoryName(fileMask);
			var mask = Path.GetFileName(fileMask);
			var files = new string[] { fileMask };

			// A mask with * or ? is expanded in its directory, or in the current one when none is
			// given. Each match becomes a slot named after the file without its extension. A plain
			// name must exist, or FileNotFoundException is thrown.
			if (mask.IndexOfAny("*?".ToCharArray()) >= 0)
				files = Directory.GetFiles(directory.Length > 0 ? directory : ".", mask);
			else if (!File.Exists(files[0]))
				throw new FileNotFoundException("", files[0]);


			foreach (var fn in files)
			{
				var slotIx = addSlot(
					File.ReadAllBytes(fn),
					Path.GetFileNameWithoutExtension(fn)
					);
				// Recording the path is what lets updateSlot write this slot back later.
				slots[slotIx].fileName = fn;
			}
		}

		private void ensureSlot(int slot)
		{
			if (slot < 0 || slot >= slots.Length)
				throw new DsInvalidParamException();
		}


		public int addSlot(byte[] data, string slotDescription)
		{
			// The new slot is built before the array grows, so a constructor exception leaves
			// slots unchanged.
			var slotIx = slots.Length;
			var newSlot = new Zs2Slot(data, slotDescription, algs);
			Array.Resize(ref slots, slotIx + 1);
			slots[slotIx] = newSlot;
			return slotIx;
		}

		public byte[] getEncoded(int slot)
		{
			ensureSlot(slot);
			return slots[slot].getEncoded();
		}

		public void updateSlot(int slot)
		{
			ensureSlot(slot);
			// Slots from a blob or from the default constructor have no file name and cannot be
			// written back.
			if (slots[slot].fileName == null)
				throw new DsInvalidOperationException("memory slot");
			File.WriteAllBytes(slots[slot].fileName, slots[slot].getEncoded());
		}


		// protected methods

		protected PrivateKey makeKey(int slot, int bagIx)
		{
			// A negative index raises not-found, a null PKCS#8 blob raises login-required, and a
			// null signer raises DsAlgorithmException.
			if (bagIx < 0)
				throw new KeyStoreNotFoundException();
			var pkcs8data = slots[slot].pkcs8data(bagIx);
			if (pkcs8data == null)
			{
				throw new KeyStoreLoginRequiredException();
			}
			var key = algs.getSignerAlg(pkcs8data, null, -1, null);
			if (key == null)
			{
				throw new DsAlgorithmException();
			}
			return key;
		}


		// inherited methods

		public override int[] enumSlots(bool rescan)
		{
			var slotIx = new int[slots.Length];
			for (var i = 0; i < slotIx.Length; i++)
				slotIx[i] = i;
			return slotIx;
		}

		public override string[] enumLabels(int slot)
		{
			ensureSlot(slot);
			var ls = new List<string>();
			for (int i = 0; i < slots[slot].bagsLength; i++)
				ls.Add(slots[slot].getBagLabel(i));
			return ls.ToArray();
		}

		public override SlotInfo getSlotInfo(int slot)
		{
			ensureSlot(slot);

			var info = new SlotInfo();
			info.description = slots[slot].description;
			info.label = String.Empty;
			info.serial = String.Empty;
			// The capability flags are fixed, and extra bits are set only when the slot is not
			// empty. The password limits of 6 to 64 are constant.
			info.flags = 73u;
			if (!slots[slot].empty)
				info.flags |= 16512u;
			info.minPasswordLength = 6;
			info.maxPasswordLength = 64;
			info.hardware = false;
			info.pinpad = false;
			return info;
		}

		public override int findSlot(string idString)
		{
			// Null or empty picks slot 0. '@name' matches slot descriptions starting with name,
			// and other strings must match the whole description. Both ignore case, so "@my" finds
			// a slot described as "MyKeys".
			if (String.IsNullOrEmpty(idString) && slots.Length > 0)
				return 0;
			for (var k = 0; k < slots.Length; k++)
			{
				if (idString[0] == '@')
				{
					if (slots[k].description.StartsWith(idString.Substring(1), StringComparison.CurrentCultureIgnoreCase))
						return k;
				}
				else if (slots[k].description.Equals(idString, StringComparison.CurrentCultureIgnoreCase))
					return k;
			}
			throw new KeyStoreNotFoundException();
		}

		public override int findSlot(Certificate cert)
		{
			var keyId = cert.getSubjectKeyIdentifier();
			if (keyId != null)
			{
				// The subject key identifier is tried in every slot before any public key
				// comparison. An identifier match in a later slot therefore beats a public key
				// match in an earlier one.
				for (int i = 0; i < slots.Length; i++)
				{
					var bagIx = slots[i].keyByKeyIdentifier(keyId);
					if (bagIx >= 0)
					{
						slots[i].trySuitableCertificate(bagIx, cert);
						return i;
					}
				}
			}
			var derPub = cert.getPublicKeyInfo();
			for (int i = 0; i < slots.Length; i++)
			{
				var bagIx = slots[i].keyByPublic(derPub);
				if (bagIx >= 0)
				{
					slots[i].trySuitableCertificate(bagIx, cert);
					return i;
				}
			}
			throw new KeyStoreNotFoundException();
		}

		public override int findSlot(byte[] derCertIdentifier)
		{
			// A leading 0x04, the DER OCTET STRING tag, marks a bare key identifier to unwrap. Any
			// other identifier goes to the slot's certificate-ID match.
			if (derCertIdentifier[0] == 0x04)
			{
				Ddec.DerGetElementBuf(derCertIdentifier, "Q", out byte[] keyId);
				if (keyId != null)
				{
					for (int i = 0; i < slots.Length; i++)
					{
						if (slots[i].keyByKeyIdentifier(keyId) >= 0)
							return i;
					}
				}
			}
			else
			{
				for (int i = 0; i < slots.Length; i++)
				{
					if (slots[i].keyByCertId(derCertIdentifier) >= 0)
						return i;
				}
			}
			throw new KeyStoreNotFoundException();
		}

		public override void login(int slot, string password)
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

		public override void changePassword(int slot, string oldPassword, string newPassword)
		{
			ensureSlot(slot);
			if (!slots[slot].changePassword(oldPassword, newPassword))
				throw new KeyStoreInvalidPasswordException();
		}

		public override PrivateKey getPrivateKey(int slot, Certificate cert)
		{
			ensureSlot(slot);
			var bagIx = -1;
			var keyId = cert.getSubjectKeyIdentifier();
			if (keyId != null)
			{
				bagIx = slots[slot].keyByKeyIdentifier(keyId);
				if (bagIx >= 0)
					slots[slot].trySuitableCertificate(bagIx, cert);
			}
			if (bagIx < 0)
			{
				var derPub = cert.getPublicKeyInfo();
				bagIx = slots[slot].keyByPublic(derPub);

				if (bagIx >= 0)
					slots[slot].trySuitableCertificate(bagIx, cert);
			}
			return makeKey(slot, bagIx);
		}

		public override PrivateKey getPrivateKey(int slot, byte[] derCertIdentifier)
		{
			ensureSlot(slot);
			var bagIx = -1;
			if (derCertIdentifier[0] == 0x04)
			{
				Ddec.DerGetElementBuf(derCertIdentifier, "Q", out byte[] keyId);
				if (keyId != null)
					bagIx = slots[slot].keyByKeyIdentifier(keyId);
			}
			else
				bagIx = slots[slot].keyByCertId(derCertIdentifier);
			return makeKey(slot, bagIx);
		}

		public override PrivateKey getPrivateKey(int slot, string label)
		{
			ensureSlot(slot);
			var bagIx = slots[slot].keyByLabel(label);
			return makeKey(slot, bagIx);
		}

		public Certificate getCertificate(int nslot, PrivateKey privKey)
		{
			// A negative nslot searches all slots and the first match wins. Null comes back when
			// no certificate carries the key's public key.
			if (nslot >= slots.Length)
				throw new DsInvalidParamException();
			var pubKey = privKey.getPublicKeyInfo();
			Certificate cert = null;
			for (var j = 0; j < slots.Length; j++)
			{
				if (nslot < 0 || nslot == j)
				{
					var bagIx = slots[j].certByPublic(pubKey);
					if (bagIx >= 0)
					{
						cert = slots[j].getCert(bagIx);
						break;
					}
				}
			}
			return cert;
		}

		public override Certificate[] getCertificates(int nslot, bool withKeyOnly, uint usageFlags, string algOidPrefix)
		{
			if (nslot >= slots.Length)
				throw new DsInvalidParamException();
			var certificates = new List<Certificate>();
			for (int j = 0; j < slots.Length; j++)
			{
				if (nslot < 0 || nslot == j)
				{
					for (int k = 0; k < slots[j].bagsLength; k++)
					{
						var cert = slots[j].getCert(k);
						if (cert == null)
							continue;
						var ku = cert.getKu();
						// Each requested usage bit needs at least one matching key usage bit in
						// the certificate. An algorithm prefix must match the start of the public
						// key algorithm OID.
						if ((usageFlags & 4u) != 0 && (ku & 6) == 0
							|| (usageFlags & 1u) != 0 && (ku & 192) == 0
							|| (usageFlags & 2u) != 0 && (ku & 56) == 0
							|| algOidPrefix != null && !cert.getPublicKeyAlgOid().StartsWith(algOidPrefix)
						)
							continue;
						// withKeyOnly drops certificates whose private key is not in the same
						// slot. The key is looked up in the same identifier-then-public-key order.
						if (withKeyOnly)
						{
							var bagIx = -1;
							var keyId = cert.getSubjectKeyIdentifier();
							if (keyId != null)
							{
								bagIx = slots[j].keyByKeyIdentifier(keyId);
							}
							if (bagIx < 0)
								bagIx = slots[j].keyByPublic(cert.getPublicKeyInfo());

							if (bagIx < 0)
								continue;
						}
						certificates.Add(cert);
					}
				}
			}
			return certificates.ToArray();
		}

		public override Certificate[] getCertificateChain(Certificate cert)
		{
			// The result excludes the starting certificate and runs from its direct issuer upward.
			// It ends at a self-signed certificate or when no issuer is found, and holds at most
			// 16 entries.
			if (cert.isSelfSigned())
				return new Certificate[0];
			var chain = new Certificate[16];
			int chainLength = 0;
			bool issuerFound;
			do
			{
				issuerFound = false;
				for (int j = 0; j < slots.Length; j++)
				{
					for (int k = 0; k < slots[j].bagsLength; k++)
					{
						var issuer = slots[j].getCert(k);
						if (issuer != null && issuer.isSignerOf(cert))
						{
							cert = issuer;
							chain[chainLength++] = cert;
							issuerFound = true;
							break;
						}
					}
					if (issuerFound)
						break;
				}
			} while (issuerFound && !cert.isSelfSigned() && chainLength < chain.Length);
			Array.Resize(ref chain, chainLength);
			return chain;
		}

		// specific methods

		public byte[] getKeyIdentifier(int slot, string label)
		{
			ensureSlot(slot);
			var id = slots[slot].keyIdByLabel(label);
			// A copy is returned so callers cannot alter the slot's stored identifier.
			if (id != null)
				id = (byte[])id.Clone();
			return id;
		}

		public int findAssociatedCertificates(
			int nslot,
			string pathList
			)
		{
			if (nslot >= slots.Length)
				throw new DsInvalidParamException();
			// Returns the sum of the counts reported by the selected slots.
			var n = 0;
			for (int j = 0; j < slots.Length; j++)
			{
				if (nslot < 0 || nslot == j)
					n += slots[j].findExternalCertificates(pathList);
			}
			return n;
		}

		public int findAssociatedCertificatesByCMP(
			int nslot,
			UriTransport transport,
			string urlList
			)
		{
			if (nslot >= slots.Length)
				throw new DsInvalidParamException();
			var n = 0;
			for (int j = 0; j < slots.Length; j++)
			{
				if (nslot < 0 || nslot == j)
					n += slots[j].findExternalCertificatesCMP(transport, urlList);
			}
			return n;
		}

		public void storeAssociatedCertificates(
			int nslot,
			string folderPath
			)
		{
			if (nslot >= slots.Length)
				throw new DsInvalidParamException();
			for (var j = 0; j < slots.Length; j++)
			{
				if (nslot >= 0 && nslot != j)
					continue;

				for (int k = 0; k < slots[j].bagsLength; k++)
				{
					var cert = slots[j].getCert(k);
					// Files are named by makeCachingFilename, so two certificates that map to the
					// same name overwrite each other.
					if (cert != null)
						File.WriteAllBytes(Path.Combine(folderPath, KeyStoreSupport.makeCachingFilename(cert)), cert.getEncoded());
				}
			}
		}

		public static CertstoreCms getCertificateChainCMP(
			UriTransport transport,
			string url,
			byte[] keyIdentifier,
			bool extendedSet
			)
		{
			// extendedSet raises the request type from 1 to 2, and these are the only two values
			// sent.
			int type = 1;
			if (extendedSet)
				type++;
			return DatSlot.RequestCmpServer(transport, url, keyIdentifier, null, type);
		}
	}
}
