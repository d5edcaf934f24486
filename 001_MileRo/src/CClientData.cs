namespace MileRo
{
    /// <summary>
    /// Дані поточного клієнта РФС, отримані під час обміну (перший рядок tblClients)
    /// </summary>
    public static class CClientData
    {
        public static int ClientID;
        public static string BrokerID = string.Empty;
        public static string Edrpou = string.Empty;
        public static bool IsMemberBank;
        public static string ClientName = string.Empty;
    }
}
