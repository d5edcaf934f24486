using System.Windows.Forms;

namespace MileRo.DataService
{
    /// <summary>
    /// Обновление лимитов
    /// </summary>
    public delegate void UpdateLimitsDelegate();
}
