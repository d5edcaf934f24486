using System.Windows.Forms;

namespace MileRo.DataService
{
    /// <summary>
    /// Обновление протокола синхронизации
    /// </summary>
    /// <param name="nProgress">Текущий прогресс</param>
    /// <param name="strMsg">Текст сообщения</param>
    /// <param name="nColor">Цвет сообщения</param>
    public delegate int UpdateProtocolDelegate(int nProgress, string strMsg, short nColor);
}
