namespace MileRo.DataService
{
    /// <summary>
    /// Обновление виртуальных выписок
    /// </summary>
    public delegate void UpdateExtractsVirtualDelegate();
}
