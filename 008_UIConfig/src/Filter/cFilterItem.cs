using System;
using System.Globalization;
using System.Text;

namespace UIConfig.Filter {
#region Enum

public enum FilterType : int
{
    eEmpty = 0,
    //String
    eBegin = 1,
    eContains = 2,
    eEnd = 3,
    //Other
    eEQ = 4,
    eGE = 5,
    eGT = 6,
    eLE = 7,
    eLT = 8,
    eNE = 9
};

#endregion

/// <summary>
/// Item of filtration
/// </summary>
public class CFilterItem {
    /// <summary>
    /// Fragments for row-filter expressions. Example: a text column Name with value ab gives "
    /// (Name like  '%ab%' ) ".
    /// </summary>
    protected const string sLike = " like ";
    protected const string sQl = " '%";
    protected const string sQr = "%' ";
    protected const string sSl = " (";
    protected const string sSr = ") ";
    protected const string sEqual = " = ";

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="strDataPropertyName">Name of the column in the DataGridView</param>
    /// <param name="strHeaderText">Header of the column</param>
    /// <param name="strFilterValue">Value on which to filter</param>
    /// <param name="tDataType">Type of the column</param>
    /// <param name="nUnionID">The condition (AND, OR...)</param>
    public CFilterItem(string strDataPropertyName, string strHeaderText, string strFilterValue,
        Type tDataType,
        int nUnionID) {
        this.strDataPropertyName = strDataPropertyName;
        this.strHeaderText = strHeaderText;
        this.strFilterValue = strFilterValue;
        this.tDataType = tDataType;
        this.nUnionID = nUnionID;
    }

    #region Constructors

    public CFilterItem()
    {
        tDataType = System.Type.GetType("System.String");
    }

    public CFilterItem(int nID, string strHeaderText, System.Type dtType)
    {
        this.nId = nID;
        this.strHeaderText = strHeaderText;
        this.tDataType = dtType;
    }

    public CFilterItem(int nId, string strHeaderText, System.Type dtType, string strFilterString, int nFilterType, int nUnionID)
    {
        this.nId = nId;
        this.strHeaderText = strHeaderText;
        this.tDataType = dtType;

        this.strFilterValue = strFilterString;
        this.nFilterType = nFilterType;
        this.nUnionID = nUnionID;
    }

    #endregion

    #region Id
            
    public int Id
    {
        get { return nId; }
        set { nId = value; }
    }

    #endregion

    #region FilterType
    
    public int FilterType
    {            
        get { return nFilterType; }
        set { nFilterType = value; }
    }

    #endregion

    /// <summary>
    /// Gets or sets the name of the column in the DataGridView
    /// </summary>
    public string DataPropertyName {
        get { return strDataPropertyName; }
        set { strDataPropertyName = value; }
    }

    /// <summary>
    /// Gets or sets the header of the column
    /// </summary>
    public string HeaderText {
        get { return strHeaderText; }
        set { strHeaderText = value; }
    }

    /// <summary>
    /// Gets or sets the value on which to filter
    /// </summary>
    public string FilterValue {
        get { return strFilterValue; }
        set { strFilterValue = value; }
    }

    /// <summary>
    /// Gets or sets the type of the column
    /// </summary>
    public Type DataType {
        get { return tDataType; }
        set { tDataType = value; }
    }

    /// <summary>
    /// Gets or sets the condition (AND, OR...)
    /// </summary>
    public int UnionID {
        get { return nUnionID; }
        set { nUnionID = value; }
    }

    #region Public Methods

    public string GenerateItemString(out string strMessage)
    {
        strMessage = string.Empty;

        string strResult = string.Empty;

        switch (nFilterType)
        {
            case (int)UIConfig.Filter.FilterType.eEmpty:
                // No operator set (the rows of FrmFilter): the condition follows the column's type.
                return GenerateTypeString(out strMessage);

            case (int)UIConfig.Filter.FilterType.eBegin:
                {
                    if (tDataType == typeof(string))
                    {
                        string val = strFilterValue.Trim().Replace(" ", "_");
                        if (!CStringChecked.CheckLatin(val))
                        {
                            strMessage = CStringChecked.ErrorMessage(val, this.HeaderText);
                            return string.Empty;
                        }

                        strResult = "(" + strHeaderText + " like '" + EscapeLiteral(val, '\'') + "%')";
                    }
                    else
                    {
                        strMessage = "Даний тип фільтру працює тільки для типу \" Рядок \" !";
                    }
                    break;
                }

            case (int)UIConfig.Filter.FilterType.eContains:
                {
                    if (tDataType == typeof(string))
                    {
                        string val = strFilterValue.Trim().Replace(" ", "_");
                        if (!CStringChecked.CheckLatin(val))
                        {
                            strMessage = CStringChecked.ErrorMessage(val, this.HeaderText);
                            return string.Empty;
                        }

                        strResult = "(" + strHeaderText + " like N'%" + EscapeLiteral(val, '\'') + "%')";
                    }
                    else
                    {
                        strMessage = "Даний тип фільтру працює для типу \" Рядок \" !";
                    }
                    break;
                }

            case (int)UIConfig.Filter.FilterType.eEnd:
                {
                    if (tDataType == typeof(string))
                    {
                        string val = strFilterValue.Trim().Replace(" ", "_");
                        if (!CStringChecked.CheckLatin(val))
                        {
                            strMessage = CStringChecked.ErrorMessage(val, this.HeaderText);
                            return string.Empty;
                        }

                        strResult = "(" + strHeaderText + " like '%" + EscapeLiteral(val, '\'') + "')";
                    }
                    else
                    {
                        strMessage = "Даний тип фільтру працює для типу \" Рядок \" !";
                    }
                    break;
                }
            case (int)UIConfig.Filter.FilterType.eEQ:
                {
                    strResult = "(" + this.strHeaderText + "=" + ValueLiteral(ref strMessage) + ")";
                    break;
                }
            case (int)UIConfig.Filter.FilterType.eGE:
                {
                    strResult = "(" + this.strHeaderText + ">=" + ValueLiteral(ref strMessage) + ")";
                    break;
                }
            case (int)UIConfig.Filter.FilterType.eGT:
                {
                    strResult = "(" + this.strHeaderText + ">" + ValueLiteral(ref strMessage) + ")";
                    break;
                }
            case (int)UIConfig.Filter.FilterType.eLE:
                {
                    strResult = "(" + this.strHeaderText + "<=" + ValueLiteral(ref strMessage) + ")";
                    break;
                }
            case (int)UIConfig.Filter.FilterType.eLT:
                {
                    strResult = "(" + this.strHeaderText + "<" + ValueLiteral(ref strMessage) + ")";
                    break;
                }
            case (int)UIConfig.Filter.FilterType.eNE:
                {
                    strResult = "(" + this.strHeaderText + "<>" + ValueLiteral(ref strMessage) + ")";
                    break;
                }

            default:
                {
                    strMessage = "Фільтр відсутній! (Не був знайдений елемент відповідного фільтру)";
                    break;
                }
        }

        return (strMessage.Length > 0) ? string.Empty : strResult;
    }

    /// <summary>
    /// The value as a literal of the row-filter syntax: a string in quotes with ' doubled, a date as
    /// #MM/dd/yyyy HH:mm:ss#, a number or a bool invariant. A value that is not of the column's type
    /// (read in the current culture) sets strMessage.
    /// </summary>
    private string ValueLiteral(ref string strMessage)
    {
        if (tDataType == typeof(string))
        {
            return "'" + EscapeLiteral(strFilterValue, '\'') + "'";
        }

        try
        {
            object oVal = Convert.ChangeType(strFilterValue, tDataType, CultureInfo.CurrentCulture);
            return (oVal is DateTime)
                ? string.Format(CultureInfo.InvariantCulture, "#{0:MM/dd/yyyy HH:mm:ss}#", oVal)
                : Convert.ToString(oVal, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            strMessage = strHeaderText + " !";
            return string.Empty;
        }
    }

    private static string EscapeLiteral(string val, char delim)
    {
        if (val == null || delim == '\0')
        {
            return val;
        }

        return val.Replace(delim.ToString(), new string(delim, 2));
    }

    #endregion

    /// <summary>
    /// Generates a string according to the item
    /// </summary>
    /// <param name="strErrConvert">return string with the error. If something is wrong
    /// with the input, we return the name of the column with the problem in strErrConvert</param>
    /// <returns></returns>
    private string GenerateTypeString(out string strErrConvert) {
        // An empty return means either no condition or an error. Callers tell them apart by
        // whether strErrConvert is empty.
        strErrConvert = string.Empty;
        string strItemResult = string.Empty;

        StringBuilder sb = new StringBuilder();

        // A blank or whitespace-only value adds no condition. strFilterValue must not be null.
        if(strFilterValue.Trim().Length > 0) {
            if(tDataType == typeof(string)) {
                // Single quotes are doubled so the value stays inside the quoted literal. Example:
                // O'Neil becomes O''Neil.
                sb.Append(sSl)
                    .Append(strDataPropertyName)
                    .Append(sLike)
                    .Append(sQl)
                    .Append(strFilterValue.Replace("'", "''"))
                    .Append(sQr)
                    .Append(sSr);
            } else if(tDataType == typeof(short)) {
                short shVal = 0;
                // Numeric parsing uses the current culture. On failure the error is the column
                // header followed by " !".
                if(!short.TryParse(strFilterValue, out shVal)) {
                    strErrConvert = strHeaderText + " !";
                    return strItemResult;
                }

                sb.Append(sSl)
                    .Append(strDataPropertyName)
                    .Append(sEqual)
                    .Append(shVal)
                    .Append(sSr);
            } else if(tDataType == typeof(int)) {
                int nVal = 0;
                if(!int.TryParse(strFilterValue, out nVal)) {
                    strErrConvert = strHeaderText + " !";
                    return strItemResult;
                }

                sb.Append(sSl)
                    .Append(strDataPropertyName)
                    .Append(sEqual)
                    .Append(nVal)
                    .Append(sSr);
            } else if(tDataType == typeof(long)) {
                long lVal = 0;
                if(!long.TryParse(strFilterValue, out lVal)) {
                    strErrConvert = strHeaderText + " !";
                    return strItemResult;
                }

                sb.Append(sSl)
                    .Append(strDataPropertyName)
                    .Append(sEqual)
                    .Append(lVal)
                    .Append(sSr);
            } else if(tDataType == typeof(float)) {
                float flVal = 0;
                if(!float.TryParse(strFilterValue, out flVal)) {
                    strErrConvert = strHeaderText + " !";
                    return strItemResult;
                }

                sb.Append(sSl)
                    .Append(strDataPropertyName)
                    .Append(sEqual)
                    .Append(flVal.ToString().Replace(',', '.'))
                    .Append(sSr);
            } else if(tDataType == typeof(double)) {
                double dblVal = 0;
                if(!double.TryParse(strFilterValue, out dblVal)) {
                    strErrConvert = strHeaderText + " !";
                    return strItemResult;
                }

                sb.Append(sSl)
                    .Append(strDataPropertyName)
                    .Append(sEqual)
                    .Append(dblVal.ToString().Replace(',', '.'))
                    .Append(sSr);
            } else if(tDataType == typeof(decimal)) {
                decimal decVal;
                decVal = 0;
                if(!decimal.TryParse(strFilterValue, out decVal)) {
                    strErrConvert = strHeaderText + " !";
                    return strItemResult;
                }

                sb.Append(sSl)
                    .Append(strDataPropertyName)
                    .Append(sEqual)
                    .Append(decVal.ToString().Replace(',', '.'))
                    .Append(sSr);
            } else if(tDataType == typeof(DateTime)) {
                // optimization filter by date
                DateTime dt = DateTime.Today;
                // The date is parsed with the current culture; only its date part is used below.
                if(!DateTime.TryParse(strFilterValue, out dt)) {
                    strErrConvert = strHeaderText + " !";
                    return strItemResult;
                }

                // The invariant culture keeps the literal month-first whatever the user's locale.
                // For an entered day D, the condition is from midnight starting D and strictly
                // before midnight starting D+1.
                sb.Append(sSl).Append(string.Format(CultureInfo.InvariantCulture,
                    strDataPropertyName + " >= #{0:M/dd/yyyy}# AND " +
                    strDataPropertyName +
                    " < #{1:M/dd/yyyy}#",
                    dt.Date, dt.Date.AddDays(1))).Append(sSr);
            } else if(tDataType == typeof(bool)) {
                bool bVal = true;
                // As FrmFilter accepts them: Так or + for true, Ні or - for false, else true or false
                // case-insensitively (bool.TryParse). The value is then written as True or False.
                string strBool = strFilterValue.Trim();
                if(strBool.Equals("Так", StringComparison.OrdinalIgnoreCase) || strBool == "+") {
                    strBool = bool.TrueString;
                } else if(strBool.Equals("Ні", StringComparison.OrdinalIgnoreCase) || strBool == "-") {
                    strBool = bool.FalseString;
                }

                if(!bool.TryParse(strBool, out bVal)) {
                    strErrConvert = strHeaderText + " !";
                    return strItemResult;
                }

                sb.Append(sSl)
                    .Append(strDataPropertyName)
                    .Append(sEqual)
                    .Append(bVal)
                    .Append(sSr);
            } else {
                // Any other column type produces an error instead of a condition.
                strErrConvert = strHeaderText + ": Тип поля не підтримується  !";
                return strItemResult;
            }

            return sb.ToString();
        } else {
            return string.Empty;
        }
    }

    #region Fild

    /// <summary>
    /// Name of the column
    /// </summary>
    private string strDataPropertyName = string.Empty;
    /// <summary>
    /// Header of the column
    /// </summary>
    private string strHeaderText = string.Empty;
    /// <summary>
    /// Value on which to filter
    /// </summary>
    private string strFilterValue = string.Empty;
    /// <summary>
    /// Type of the column
    /// </summary>
    private Type tDataType;
    /// <summary>
    /// Condition (AND, OR...)
    /// </summary>
    private int nUnionID = 1;
    /// <summary>
    /// Id of the item
    /// </summary>
    private int nId;
    /// <summary>
    /// Operator of the condition (FilterType); eEmpty builds the condition from the column's type
    /// </summary>
    private int nFilterType;

    #endregion
}
}
