using System;
namespace MileRo.Documents
{
#pragma warning disable 1591

  /// <summary>
  /// Flags saying which data groups need refreshing, plus extract range and new credentials.
  /// </summary>
  public struct UpdateObjectsStruct
  {
    /// <summary>
    /// On Docs Need Update
    /// </summary>
    public bool bIsDocsUpdate;
    /// <summary>
    /// On Guarant Docs Need Update
    /// </summary>
    public bool bIsGuarantUpdate;
    /// <summary>
    /// On Client Info Need Update
    /// </summary>
    public bool bIsClientUpdate;
    /// <summary>
    /// On RFS Accs Need Update
    /// </summary>
    public bool bIsRfsAccsUpdate;
    /// <summary>
    /// On Banks Need Update
    /// </summary>
    public bool bIsBanksUpdate;
    /// <summary>
    /// On Extract Need Update
    /// </summary>
    public bool bIsExtract;
    /// <summary>
    /// Ext Date
    /// </summary>
    public System.DateTime dtExtract;
    /// <summary>
    /// Final Ext Date
    /// </summary>
    public System.DateTime dtExtractEnd;
    /// <summary>
    /// On Extract Virtual Need Update
    /// </summary>
    public bool bIsExtractVirtual;

    /// <summary>
    /// Is AutChange
    /// </summary>
    public bool bIsAutChange;
    /// <summary>
    /// New Login
    /// </summary>
    public string strNewLogin;
    /// <summary>
    /// New Password
    /// </summary>
    public string strNewPwd;
  
  }

#pragma warning restore 1591

  /// <summary>
  /// Timestamps of the most recent update per data group, including deleted documents.
  /// </summary>
  public struct UpdateDateTimeStruct
  {
    /// <summary>
    /// Last time documents were refreshed.
    /// </summary>
    public System.DateTime dtDocsUpdate;
    public System.DateTime dtGuarantUpdate;
    public System.DateTime dtClientUpdate;
    public System.DateTime dtRfsAccsUpdate;
    public System.DateTime dtBanksUpdate;
    public System.DateTime dtDeletedDoc;
  }
}
