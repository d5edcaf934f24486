namespace ElveRel
{
    /// <summary>
    /// Структури конверта CMS EnvelopedData
    /// </summary>
    public static class QRStruct
    {
        /// <summary>
        /// Схема передачі ключа отримувачу: номер варіанту RecipientInfo (RFC 5652)
        /// </summary>
        public enum RecipientInfoType
        {
            RecipientInfo_ktri = 0,
            RecipientInfo_kari = 1
        }
    }
}
