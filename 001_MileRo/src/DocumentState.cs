using System.Runtime.Serialization.Json;

namespace MileRo
{
    /// <summary>
    /// Состояния документа
    /// </summary>
    public enum DocumentState
    {
        /// <summary>
        /// Неизвестен
        /// </summary>
        DocStateUnKnown = 0,
        /// <summary>
        /// Создан
        /// </summary>
        DocStateCreated,
        /// <summary>
        /// Получен банком
        /// </summary>
        DocStateReceived,
        /// <summary>
        /// Отвергнут
        /// </summary>
        DocStateRejected,
        /// <summary>
        /// На редактировании у клиента
        /// </summary>
        DocStateWriteOperotor,
        /// <summary>
        /// На редактировании у контролера банка
        /// </summary>
        DocStateWriteController
    }

}
