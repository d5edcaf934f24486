using BridaVia;
using System.Collections.Generic;

namespace ElveRel.Token337
{
    /// <summary>
    /// Демонстрационный токен без обращения к устройству
    /// </summary>
    public class Av337TokenDemo : Av337TokenBase
    {
        /// <summary>
        /// Конструктор без вызова инициализации библоитеки и открытия устройства
        /// </summary>
        public Av337TokenDemo()
        {
        }

        /// <summary>
        /// Конструктор с вызовом инициализации библоитеки и открытия устройства
        /// </summary>
        /// <param name="strCardName">Название устройства для открытия</param>
        /// <param name="strCardPin">Пин код устройства</param>
        public Av337TokenDemo(string strCardName, string strCardPin)
            : base(strCardName, strCardPin)
        {

        }

        /// <summary>
        /// Получение списка сертификатов
        /// </summary>
        /// <returns></returns>
        public override List<Certificate> GetCertificateList(uint nSlotID, out string strError)
        {
            // Always an empty list with no error, without touching any device.
            strError = string.Empty;
            return new List<Certificate>();
        }

        /// <summary>
        /// Получение списка слотов с подключенными токенами
        /// </summary>
        /// <returns></returns>
        public override List<TokenCommon.DeviceInfo> GetDeviceList(out string strError)
        {
            strError = string.Empty;
            // Null, the same result the real tokens give when no slot holds a token, so callers
            // treat it as "no devices".
            return null;
        }
    }
}
