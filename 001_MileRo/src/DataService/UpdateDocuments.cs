using System;
using System.Windows.Forms;

namespace MileRo.DataService
{
    /// <summary>
    /// Обновление документов
    /// </summary>
    /// <param name="nClientDocID">ID клиентского документа</param>
    /// <param name="dtDocumentDate">Дата документа, который обновился</param>
    public delegate void UpdateDocumentsDelegate(int nClientDocID, DateTime dtDocumentDate);
}
