using System;
using System.Windows.Forms;

namespace MileRo.DataService
{
    /// <summary>
    /// Обновление документов гарантии
    /// </summary>
    /// <param name="nClientGuaranteeID">ID клиентского документа гарантии</param>
    /// <param name="dtGuarantDate">Дата документа, который обновился</param>
    public delegate void UpdateGuarantDelegate(int nClientGuaranteeID, DateTime dtGuarantDate);
}
