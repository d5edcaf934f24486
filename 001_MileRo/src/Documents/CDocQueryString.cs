/*
 * Holds filter expressions picking documents to send, or client documents with either signature
 * missing.
 */
namespace MileRo.Documents
{
  public static class CDocQueryString
  {
    public const string DocForSend = "((DocumentID<0) AND (IsClientDoc=True)) OR DocumentStateID=6";
    public const string DocForSign = "((DocumentID<0) AND (IsClientDoc=True)) AND((IsSign1=False) OR (IsSign2=False))";
  }
}
