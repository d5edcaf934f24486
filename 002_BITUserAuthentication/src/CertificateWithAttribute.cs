using System;
using System.Collections.Generic;

namespace BITUserAuthentication
{
	/// <summary>
	/// Клас для формування списку сертифікатів з інформацією у відповідному форматі
	/// Розширює інформацію про сертифікат власними атрибутами
	/// </summary>
	public class CertificateWithAttribute
	{
		private string sCN = string.Empty;
		private string sOU = string.Empty;
		private string sO = string.Empty;
		private BridaVia.Certificate cert = null;

		/// <summary>
		/// Значення поля CN сертифіката
		/// </summary>
		public string CN { get { return sCN; } set { sCN = value; } }

		/// <summary>
		/// Значення поля OU сертифіката
		/// </summary>
		public string OU { get { return sOU; } set { sOU = value; } }

		/// <summary>
		/// Значення поля O сертифіката
		/// </summary>
		public string O { get { return sO; } set { sO = value; } }

		/// <summary>
		/// Значення поля OU або O сертифіката
		/// </summary>
		public string OUO { get { return string.IsNullOrEmpty(sOU) ? sO : sOU; } }

		/// <summary>
		/// Значення поля Дійсний по сертифікату
		/// </summary>
		public DateTime NotAfter { get; set; }

		/// <summary>
		/// Сертифікат
		/// </summary>
		public BridaVia.Certificate Cert { get { return cert; } set { cert = value; } }

		public CertificateWithAttribute(BridaVia.Certificate certif)
		{
			if (certif != null)
			{
				cert = certif;
				// The out parameters write straight into the backing fields, so CN, OU and O
				// reflect the certificate subject without going through the setters.
				cert.getSubjectName("CN",out sCN);
				cert.getSubjectName("OU",out sOU);
				cert.getSubjectName("O",out sO);
                NotAfter = cert.getNotAfter();
				// CN is overwritten with the display text, holder name plus expiry, e.g. "Name до
				// 31.12.2025"; the raw subject CN is not kept.
				CN = (CN??string.Empty).Trim() + " до " + NotAfter.ToString("dd.MM.yyyy");
			}
			else
				throw new Exception("Сертифікат відсутній (NULL)");
		}

		/// <summary>
		/// Порівняння об'єктів сертифікатів між собою по даті закінчення строку (перший більше другого)
		/// </summary>
		private static int CompareCertDesc(BridaVia.Certificate x, BridaVia.Certificate y)
		{
			if (x == null && y == null) return 0;
			else if (x == null) return 1;
			else if (y == null) return -1;
			// Arguments are reversed so the latest expiry sorts first; null certificates go to the
			// end.
			return y.getNotAfter().CompareTo(x.getNotAfter());
			
		}

		/// <summary>
		/// Повертає список сертифікатів у форматі CertificateWithAttribute
		/// </summary>
		public static List<CertificateWithAttribute> GetCertWithAttribList(List<BridaVia.Certificate> lstSert)
		{
			List<CertificateWithAttribute> lstRes = null;
			// A null or empty input yields null, not an empty list, so callers must check for
			// null.
			if ((lstSert == null) ||(!(lstSert.Count > 0))) return lstRes;

			lstRes = new List<CertificateWithAttribute>();
			// Sorts the caller's list in place, so the caller sees the new order as well.
			lstSert.Sort(CompareCertDesc);
			foreach (BridaVia.Certificate cert in lstSert)
			{
				// A null entry in the list makes the constructor throw, which aborts the whole
				// conversion.
				lstRes.Add(new CertificateWithAttribute(cert));
			}
			return lstRes;
		}
	}
}
