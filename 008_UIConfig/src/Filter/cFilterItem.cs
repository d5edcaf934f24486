using System;
using System.Globalization;
using System.Text;

namespace UIConfig.Filter {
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

    /// <summary>
    /// Generates a string according to the item
    /// </summary>
    /// <param name="strErrConvert">return string with the error. If something is wrong
    /// with the input, we return the name of the column with the problem in strErrConvert</param>
    /// <returns></returns>
    public string GenerateItemString(out string strErrConvert) {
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
                decimal dblVal;
                dblVal = 0;
                if(!decimal.TryParse(strFilterValue, out dblVal)) {
                    strErrConvert = strHeaderText + " !";
                    return strItemResult;
                }

                sb.Append(sSl)
                    .Append(strDataPropertyName)
                    .Append(sEqual)
                    .Append(dblVal.ToString().Replace(',', '.'))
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
                // For an entered day D, the condition is strictly after midnight starting D-1 and
                // strictly before midnight starting D+1. Values at exactly those midnights are
                // excluded.
                sb.Append(sSl).Append(string.Format(CultureInfo.InvariantCulture,
                    strDataPropertyName + " > #{0:M/dd/yyyy}# AND " +
                    strDataPropertyName +
                    " < #{1:M/dd/yyyy}#",
                    dt.Date.AddDays(-1), dt.Date.AddDays(1))).Append(sSr);
            } else if(tDataType == typeof(bool)) {
                bool bVal = true;
                // bool.TryParse accepts only true or false, case-insensitively. The value is then
                // written as True or False.
                if(!bool.TryParse(strFilterValue, out bVal)) {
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
    private int nUnionID;

    #endregion
}
}
