namespace ElveRel
{
    /// <summary>
    /// Загальні налаштування криптографії: каталог файлових ключів і сервер позначки часу (TSP)
    /// </summary>
    public static class Support
    {
        /// <summary>
        /// Каталог ключів та сертифікатів (.pfx, .p12, .dat, .zs2, .jks, .crt, .cer)
        /// </summary>
        public static string PFXFolderPath = string.Empty;

        /// <summary>
        /// Додавати до підпису позначку часу
        /// </summary>
        public static bool IsUseTSP = false;

        /// <summary>
        /// Адреса сервера позначки часу
        /// </summary>
        public static string TspServer = null;

        /// <summary>
        /// HTTP транспорт до серверів TSP, OCSP, CRL через системний проксі
        /// </summary>
        public static BridaVia.Transport.HttpTransportBIT GetBridaViaTransport()
        {
            return new BridaVia.Transport.HttpTransportBIT(true, 60000);
        }
    }
}
