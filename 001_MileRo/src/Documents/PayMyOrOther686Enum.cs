namespace MileRo.Documents
{
  /// <summary>
  /// Перечисление для плательщика по 686 при оплате НДС
  /// </summary>
  public enum PayMyOrOther686Enum
  {
    /// <summary>
    /// Explicit values; Unknown is set apart at 999 so it cannot collide with real choices.
    /// </summary>
    PayMy686 = 1,
    PayOther686 = 2,
    Unknown = 999,
  }
}
