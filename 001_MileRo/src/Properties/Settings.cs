namespace MileRo.Properties
{
    using System.Configuration;

    /// <summary>
    /// Налаштування програми: користувацькі зберігаються між запусками, решта задаються в app.config
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// PIN носія ключа, який запам'ятовує вікно входу до кінця роботи програми (до файлу налаштувань не пишеться)
        /// </summary>
        public string CardPIN
        {
            get { return strCardPIN; }
            set { strCardPIN = value; }
        }
        private string strCardPIN = "";

        /// <summary>
        /// Каталог файлових ключів та сертифікатів програми (спочатку - каталог keys поточного каталогу)
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("keys")]
        public string PFXFolderPath
        {
            get { return ((string)(this["PFXFolderPath"])); }
            set { this["PFXFolderPath"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CheckConnection
        {
            get { return ((bool)(this["CheckConnection"])); }
            set { this["CheckConnection"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string BrokerID
        {
            get { return ((string)(this["BrokerID"])); }
            set { this["BrokerID"] = value; }
        }

        /// <summary>
        /// Носій та сертифікат останнього вдалого входу: тип|слот|назва|серійний номер сертифіката
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string DefaultDevice
        {
            get { return ((string)(this["DefaultDevice"])); }
            set { this["DefaultDevice"] = value; }
        }

        /// <summary>
        /// Адреса сервера РФС (net.tcp://.../RFS)
        /// </summary>
        [ApplicationScopedSetting]
        public string RfsServerAddress
        {
            get { return ((string)(this["RfsServerAddress"])); }
        }

        /// <summary>
        /// Каталог файлів вивантаження до 1С
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("1C")]
        public string DbfPath
        {
            get { return ((string)(this["DbfPath"])); }
        }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string OrgName
        {
            get { return ((string)(this["OrgName"])); }
        }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string OrgOKPO
        {
            get { return ((string)(this["OrgOKPO"])); }
        }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string MfoTo1C
        {
            get { return ((string)(this["MfoTo1C"])); }
        }
    }
}
