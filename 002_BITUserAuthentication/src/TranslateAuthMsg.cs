/*
 * Supplies the text of authentication messages in Russian or Ukrainian, chosen by one process-wide
 * language value that every property reads on each call. The language is set once through
 * FormLanguage, and each message property then switches on the stored value, returning the
 * matching constant. Changing the language later changes what every property returns from then on,
 * with no other state to reset.
 */
using System;


using System.Resources;

namespace BITUserAuthentication
{
	public static class TranslateAuthMsg
	{
		/// <summary>
		/// These two culture codes are the only values the language setter accepts and the only
		/// cases the message switches recognise.
		/// </summary>
		public const string LanguageRU = "ru-RU";
		public const string LanguageUA = "uk-UA";

		/// <summary>
		/// Shared by all properties and starts as Russian. Being public, it can also be assigned
		/// directly, skipping the setter's check, so it may hold a value the switches do not match.
		/// </summary>
		public static string strFormLanguage = LanguageRU;

		/// <summary>
		/// Устанавливает или возвращает текущее языковое значение
		/// </summary>
		public static string FormLanguage
		{
			get { return strFormLanguage; }
			set
			{
				// Returns early when the value is unchanged. A null value is not accepted, because
				// Equals is called on it and throws.
				if (value.Equals(strFormLanguage)) return;
				// Any code other than the two constants falls through without a matching case, so
				// the current language stays as it was; for example, setting "en-US" leaves
				// "ru-RU" in place.
				switch (value)
				{
					case LanguageRU:
					case LanguageUA:
						strFormLanguage = value;
						break;
				}
			}
		}

		private const string strFormTitleRU = "BIT Аутентификация";
		private const string strFormTitleUA = "BIT Аутентифікація";

		public static string FormTitle
		{
			get
			{
				switch (strFormLanguage)
				{
					case LanguageRU:
						return TranslateAuthMsg.strFormTitleRU;
					case LanguageUA:
						return TranslateAuthMsg.strFormTitleUA;
				}
				// Reached only when the stored language matches neither constant, such as after a
				// direct write to the public field, and it falls back to Russian. The other
				// properties follow the same pattern.
				return TranslateAuthMsg.strFormTitleRU;
			}
		}

		//
		// Нет соединения с сервером.
		//
		private const string strNotConnectMessageRU = "Нет соединения с сервером.";
		private const string strNotConnectMessageUA = "З`єднання з сервером відсутне.";

		public static string NotConnection
		{
			get
			{
				switch (strFormLanguage)
				{
					case LanguageRU:
						return strNotConnectMessageRU;
					case LanguageUA:
						return strNotConnectMessageUA;
				}
				return strNotConnectMessageRU;
			}
		}
		//
		// Тип устройства не определен
		//
		private const string strDeviceUnknownRU = "Тип устройства не определен";
		private const string strDeviceUnknownUA = "Тип устройства не определен";

		public static string DeviceUnknown
		{
			get
			{
				switch (strFormLanguage)
				{
					case LanguageRU:
						return strDeviceUnknownRU;
					case LanguageUA:
						return strDeviceUnknownUA;
				}
				return strDeviceUnknownRU;
			}
		}

		//
		// Операция невозможна.
		//
		private const string strOperationNotPossibleRU = "Операция невозможна.";
		private const string strOperationNotPossibleUA = "Операція неможлива.";
		public static string OperationNotPossible
		{
			get
			{
				switch (strFormLanguage)
				{
					case LanguageRU:
						return strOperationNotPossibleRU;
					case LanguageUA:
						return strOperationNotPossibleUA;
				}
				return strOperationNotPossibleRU;
			}
		}

		private const string strNotTokenRU = "Токен отсутствует.";
		private const string strNotTokenUA = "Токен відсутній.";
		public static string NotToken
		{
			get
			{
				switch (strFormLanguage)
				{
					case LanguageRU:
						return strNotTokenRU;
					case LanguageUA:
						return strNotTokenUA;
				}
				return strNotTokenRU;
			}
		}

		private const string strNotCertificateRU = "Сертификат отсутствует.";
		private const string strNotCertificateUA = "Сертифікат відсутній.";
		public static string NotCertificate
		{
			get
			{
				switch (strFormLanguage)
				{
					case LanguageRU:
						return strNotCertificateRU;
					case LanguageUA:
						return strNotCertificateUA;
				}
				return strNotCertificateRU;
			}
		}

		private const string strNotCertIdentRU = "Идентификатор ЭЦП  отсутствует.";
		private const string strNotCertIdentUA = "Ідентифікатор ЕЦП  відсутній.";

		public static string NotCertIdent
		{
			get
			{
				switch (strFormLanguage)
				{
					case LanguageRU:
						return strNotCertIdentRU;
					case LanguageUA:
						return strNotCertIdentUA;
				}
				return strNotCertIdentRU;
			}
		}

		private const string strOperationToBeContinueRU = "Продолжить операцию ?.";
		private const string strOperationToBeContinueUA = "Продовжити операцію ?";

		public static string OperationToBeContinue
		{
			get
			{
				switch (strFormLanguage)
				{
					case LanguageRU:
						return strOperationToBeContinueRU;
					case LanguageUA:
						return strOperationToBeContinueUA;
				}
				return strOperationToBeContinueRU;
			}
		}

		private const string strDataErrorRU = "Ошибка";
		private const string strDataErrorUA = "Помилка";
		public static string DataError
		{
			get
			{
				switch (strFormLanguage)
				{
					case LanguageRU:
						return strDataErrorRU;
					case LanguageUA:
						return strDataErrorUA;
					
				}
				return strDataErrorRU;
			}
		}

		private const string strProxyAuthNeededRU = "прокси использует авторизацию.";
		private const string strProxyAuthNeededUA = "проксі використовує авторизацію.";

		private const string strProxySettingRU = "Укажите параметры авторизации в настройках.";
		private const string strProxySettingUA = "Налаштуйте параметри авторізації проксі.";

		/// <summary>
		/// Joins two constants into a two-line message: the notice that the proxy uses
		/// authorization, then the instruction about its settings.
		/// </summary>
		public static string ProxyAuthNeeded
		{
			get
			{
				switch (strFormLanguage)
				{
					case LanguageRU:
						// Environment.NewLine gives the platform's line break, such as "\r\n" on
						// Windows, between the two parts.
						return strProxyAuthNeededRU + Environment.NewLine + strProxySettingRU;
					case LanguageUA:
						return strProxyAuthNeededUA + Environment.NewLine + strProxySettingUA;

				}
				// Falls back to the Russian pair when the language is unrecognised, as the other
				// properties do.
				return strProxyAuthNeededRU + Environment.NewLine + strProxySettingRU;
			}
		}

	}
}
