/*
 * Declares a callback that takes a DataRow and returns an integer.
 */
using System.Windows.Forms;
using System.Data;

namespace MileRo.Documents
{
    public delegate int GetDocumentDelegate(DataRow dtr);
}
