using System.Collections.Generic;
using BridaVia;
using ElveRel.TokenCommon;

namespace ElveRel.Token337
{
    /// <summary>
    /// Предок для всех классов для работы с различными библиотеками длля работы с ключами Апикон-337
    /// </summary>
    public abstract class Av337TokenBase
    {
        /// <summary>
        /// Имя сменной карты памяти
        /// </summary>
        public string CardName = string.Empty;

        /// <summary>
        /// PIN сменной карты памяти
        /// </summary>
        public string CardPin = "12345678";


        /// <summary>
        /// Leaves the card name empty and the PIN at its default value.
        /// </summary>
        public Av337TokenBase() { }
        /// <summary>
        /// Stores the card name and PIN unchanged, with no checks; null values replace the field
        /// defaults.
        /// </summary>
        public Av337TokenBase(string strCardName, string strCardPin)
        {
            CardName = strCardName;
            CardPin = strCardPin;
        }

        /// <summary>
        /// Функция, возвращающая список сертификатов, подписанных подключенным ключом
        /// </summary>
        /// <param name="strError">Ошибка в ходе выполнения функции</param>
        /// <returns>Список сертификатов</returns>
        public abstract List<Certificate> GetCertificateList(uint nSlotID, out string strError);

        /// <summary>
        /// Возвращает список устройств, подключенных к компьюетру
        /// </summary>
        /// <param name="strError">Ошибка в ходе выполнения функции</param>
        /// <returns>Список устройств</returns>
        public abstract List<DeviceInfo> GetDeviceList(out string strError);
    }
}
