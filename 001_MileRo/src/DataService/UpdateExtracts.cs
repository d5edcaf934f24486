using System;

namespace MileRo.DataService
{
    /// <summary>
    /// Обновление списка выписок
    /// </summary>
    /// <param name="dtOnDate">Дата, на которую обновить список выписок</param>
    public delegate void UpdateExtractsDelegate(DateTime dtOnDate);
}
