namespace MileRo.DataService
{
    /// <summary>
    /// Спільні значення сеансу роботи програми
    /// </summary>
    public static class CCommon
    {
        /// <summary>
        /// Логін останнього входу, яким заповнюється вікно входу
        /// </summary>
        public static string strLoginUserName = string.Empty;
    }
}
