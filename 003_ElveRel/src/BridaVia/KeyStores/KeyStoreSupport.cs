/*
 * Reads values out of DER-encoded certificate data through Ddec templates and builds cache file
 * names for certificates. The TryGetElement overloads take either a byte array or a Pointer, and
 * turn Ddec failures into null or zero. makeCachingFilename joins an issuer-derived prefix with
 * the text from getSerialAsText. The prefix comes from getIssuerName, which resolves attribute
 * short names through the X500KeysOids table before asking Ddec for the string.
 */
using System;
using BridaVia;
using BridaVia.Certificates;
using BridaVia.PrivateKeys;
using BridaVia.Transport;

namespace BridaVia.KeyStores
{
	internal class ST_X509KeyOidts	// Named pairs
	{
		public string key;
		public string oid;

		public ST_X509KeyOidts(string _key, string _oid) { key = _key; oid = _oid; }
	}
	
	internal static class KeyStoreSupport
	{
		/// <summary>
		/// Maps short attribute names, matched case-sensitively, to the dotted OIDs that
		/// getRdnAttributeStr puts into its lookup template.
		/// </summary>
		private static readonly ST_X509KeyOidts[] X500KeysOids = new ST_X509KeyOidts[] {
			new ST_X509KeyOidts("CN", "2.5.4.3"),
			new ST_X509KeyOidts("SN", "2.5.4.4"),
			new ST_X509KeyOidts("C", "2.5.4.6"),
			new ST_X509KeyOidts("L", "2.5.4.7"),
			new ST_X509KeyOidts("ST", "2.5.4.8"),
			new ST_X509KeyOidts("O", "2.5.4.10"),
			new ST_X509KeyOidts("OU", "2.5.4.11"),
			new ST_X509KeyOidts("T", "2.5.4.12"),
			new ST_X509KeyOidts("G", "2.5.4.42"),
			new ST_X509KeyOidts("I", "2.5.4.43"),
			new ST_X509KeyOidts("DC", "0.9.2342.19200300.100.1.25"),
			new ST_X509KeyOidts("E", "1.2.840.113549.1.9.1"),
			new ST_X509KeyOidts("STREET", "2.5.4.9"),
			new ST_X509KeyOidts("SERIALNUMBER", "2.5.4.5"),
		};

		public static byte[] TryGetElementBuf(byte[] Der, string tplin)
		{
			byte[] elementBuf;
			Ddec.DerGetElementBuf(new Pointer(Der), tplin, out elementBuf);
			// The Ddec status is ignored, so after a failed lookup the caller gets whatever the
			// out value holds.
			return elementBuf;
		}
		public static byte[] TryGetElementBuf(Pointer Der, string tplin)
		{
			byte[] elementBuf;
			Ddec.DerGetElementBuf(Der, tplin, out elementBuf);
			return elementBuf;
		}

		/*
		** Returns null on any error
		**
		** Parameters:
		**	 - der buffer.
		**	 - template item.
		**
		** Return value: null or the string of the oid
		**
		** Notes: In this case the element contains the oid in the der-coded form
		**	 
		*/
		public static string TryGetElementOid(byte[] Der, string tpl)
		{
			string s;
			if (Ddec.DerGetElementOid(new Pointer(Der), tpl, out s) != 0)
				s = null;
			return s;
		}
		public static string TryGetElementOid(Pointer Der, string tpl)
		{
			string s;
			if (Ddec.DerGetElementOid(Der, tpl, out s) != 0)
				s = null;
			return s;
		}

		public static int TryGetElementInt(byte[] Der, string tpl)
		{
			int val;
			// In both overloads a failed lookup yields 0, which callers cannot tell apart from an
			// encoded zero.
			if (Ddec.DerGetElementInt(new Pointer(Der), tpl, out val) != 0)
				val = 0;
			return val;
		}
		public static int TryGetElementInt(Pointer Der, string tpl)
		{
			int val;
			if (Ddec.DerGetElementInt(Der, tpl, out val) != 0)
				val = 0;
			return val;
		}

		public static string makeCachingFilename(Certificate cert)
		{
			string hash = getIssuerName(cert, "SERIALNUMBER");
			if (hash == null)
			{
				byte[] issuer = cert.getIssuerDN();

				// Hash of the issuer name
				UInt32 h4 = 1;
				// h4 stays below 8955043, so adding 1000000 always gives seven digits. For issuer
				// bytes 0x30, 0x00: (1*167+48*5)%8955043 = 407, then 407*167 = 67969, giving
				// R1067969.
				for (int i = 0; i < issuer.Length; i++)
					h4 = (UInt32)((h4 * 167 + issuer[i] * 5) % 8955043);
				hash = "R" + Convert.ToString(h4 + 1000000);
			}
			else
			{
				// Replace illegal chars
				var sb = new System.Text.StringBuilder(hash);
				for (int i = 0; i < sb.Length; i++)
				{
					// Any character outside letters, digits, '-' and '_' becomes a lowercase
					// letter chosen by its code modulo 26, so '.' (46) becomes 'u' and a space
					// (32) becomes 'g'.
					if ((sb[i] < '0' || sb[i] > '9') &&
						(sb[i] < 'A' || sb[i] > 'Z') &&
						(sb[i] < 'a' || sb[i] > 'z') &&
						sb[i] != '-' &&
						sb[i] != '_')
						sb[i] = (char)(sb[i] % 26 + 'a');
				}
				if (sb.Length > 20)
					sb.Length = 20;
				hash = sb.ToString();
			}
			return hash + "-" + getSerialAsText(cert) + ".cer";
		}

		public static string getIssuerName(Certificate cert, string nameKey)
		{
			string attrValue;
			return getRdnAttributeStr(cert, cert.getIssuerDN(), nameKey, out attrValue) ? attrValue : null;
		}

		// Private methods
		private static bool getRdnAttributeStr(Certificate cert, byte[] der, string nameKey, out string bufUtf8)
		{
			bufUtf8 = String.Empty;
			string oid = nameKey;

			// A first character at or above 'A' marks a short name to look up in the table.
			// Anything else, such as a leading digit, is used as a dotted OID as given.
			if (nameKey[0] >= 'A')
			{
				oid = string.Empty;
				for (int i = 0; i < X500KeysOids.Length; i++)
				{
					if (nameKey == X500KeysOids[i].key)
					{
						oid = X500KeysOids[i].oid;
						break;
					}
				}
				if (oid == string.Empty)
				{
					return false;
				}
			}
			
			var tpl = "F" + oid + "C";
			if (Ddec.DerGetElementStr(der, tpl, out bufUtf8) != 0)
				return false;

			return true;
		}

		public static string getSerialAsText(Certificate cert)
		{
			Pointer pSerial;
			int len;
			if (Ddec.DerGetElementPtr(cert.getEncoded(), "SSoe0I", out pSerial, out len) != 0)
				throw new CertificateException(0xfffffff7);
			// Only the last 20 bytes of a longer serial are printed, so the text is at most 40
			// characters.
			if (len > 20)
			{
				pSerial.Next(len - 20);
				len = 20;
			}
			var ds = new System.Text.StringBuilder();
			ds.Length = len * 2;
			for (int i = 0; i < len * 2; i++)
			{
				// Even i takes the high nibble and odd i the low one. Adding 7 past 9 lands on
				// 'A'-'F', so byte 0x3C gives "3C".
				int d = pSerial.Get(i >> 1) >> (4 - (i & 1) * 4) & 15;
				if (d > 9)
					d += 7;
				ds[i] = (char)(d + 48);
			}
			return ds.ToString();
		}
	}
}
