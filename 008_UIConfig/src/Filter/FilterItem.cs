using System;

namespace UIConfig.Filter
{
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

    public class CFilterItem
    {
        #region Public Properties

        #region Id
                
        public int Id
        {
            get { return nId; }
            set { nId = value; }
        }

        #endregion

        #region DataType
        
        public System.Type DataType
        {
            get { return dtType; }
        }

        #endregion

        #region HeaderText

        public string HeaderText
        {
            get { return strHeaderText; }
            set { strHeaderText = value; }
        }

        #endregion

        #region FilterValue

        public string FilterValue
        {
            get { return strFilterValue; }
            set { strFilterValue = value; }
        }

        #endregion

        #region FilterType
        
        public int FilterType
        {            
            get { return nFilterType; }
            set { nFilterType = value; }
        }

        #endregion

        #region UnionID

        public int UnionID
        {
            get { return nUnionID; }
            set { nUnionID = value; }
        }

        #endregion

        #endregion

        #region Members

        #region Item's state
        private System.Type dtType = null;
        #endregion

        private int nId;
                
        private string strHeaderText = string.Empty;
        private string strFilterValue = string.Empty;

        private int nFilterType;
        private int nUnionID = 1;

        #endregion

        #region Constructors

        public CFilterItem()
        {
            dtType = System.Type.GetType("System.String");
        }

        public CFilterItem(int nID, string strHeaderText, System.Type dtType)
        {
            this.nId = nID;
            this.strHeaderText = strHeaderText;
            this.dtType = dtType;
        }

        public CFilterItem(int nId, string strHeaderText, System.Type dtType, string strFilterString, int nFilterType, int nUnionID)
        {
            this.nId = nId;
            this.strHeaderText = strHeaderText;
            this.dtType = dtType;

            this.strFilterValue = strFilterString;
            this.nFilterType = nFilterType;
            this.nUnionID = nUnionID;
        }

        #endregion

        #region Public Methods

        public string GenerateItemString(out string strMessage)
        {
            strMessage = string.Empty;

            char DelimChar = (dtType == typeof(string)) ? '\'' : '\0';
            string strResult = string.Empty;

            switch (nFilterType)
            {
                case (int)UIConfig.Filter.FilterType.eEmpty:
                    strMessage = "Фільтр відсутній! (З'явився раніше невідомий оператор)";
                    break;

                case (int)UIConfig.Filter.FilterType.eBegin:
                    {
                        if (dtType == typeof(string))
                        {
                            string val = strFilterValue.Trim().Replace(" ", "_");
                            if (!CStringChecked.Check(val))
                            {
                                strMessage = CStringChecked.ErrorMessage(val, this.HeaderText);
                                return string.Empty;
                            }

                            strResult = "(\"" + EscapeLiteral(val, '"') + "\" like (" + strHeaderText + " +'%'))";
                        }
                        else
                        {
                            strMessage = "Даний тип фільтру працює тільки для типу \" Рядок \" !";
                        }
                        break;
                    }

                case (int)UIConfig.Filter.FilterType.eContains:
                    {
                        if (dtType == typeof(string))
                        {
                            string val = strFilterValue.Trim().Replace(" ", "_");
                            if (!CStringChecked.Check(val))
                            {
                                strMessage = CStringChecked.ErrorMessage(val, this.HeaderText);
                                return string.Empty;
                            }

                            strResult = "(n\'" + EscapeLiteral(val, '\'') + "\' like (N\'%\'+" + strHeaderText + "+N\'%\'))";
                        }
                        else
                        {
                            strMessage = "Даний тип фільтру працює для типу \" Рядок \" !";
                        }
                        break;
                    }

                case (int)UIConfig.Filter.FilterType.eEnd:
                    {
                        if (dtType == typeof(string))
                        {
                            string val = strFilterValue.Trim().Replace(" ", "_");
                            if (!CStringChecked.Check(val))
                            {
                                strMessage = CStringChecked.ErrorMessage(val, this.HeaderText);
                                return string.Empty;
                            }

                            strResult = "(\"" + EscapeLiteral(val, '"') + "\" like ('%' + " + strHeaderText + "))";
                        }
                        else
                        {
                            strMessage = "Даний тип фільтру працює для типу \" Рядок \" !";
                        }
                        break;
                    }
                case (int)UIConfig.Filter.FilterType.eEQ:
                    {
                        strResult = "(" + this.strHeaderText + "=" + DelimChar + EscapeLiteral(this.strFilterValue, DelimChar) + DelimChar + ")";
                        break;
                    }
                case (int)UIConfig.Filter.FilterType.eGE:
                    {
                        strResult = "(" + this.strHeaderText + ">=" + DelimChar + EscapeLiteral(this.strFilterValue, DelimChar) + DelimChar + ")";
                        break;
                    }
                case (int)UIConfig.Filter.FilterType.eGT:
                    {
                        strResult = "(" + this.strHeaderText + ">" + DelimChar + EscapeLiteral(this.strFilterValue, DelimChar) + DelimChar + ")";
                        break;
                    }
                case (int)UIConfig.Filter.FilterType.eLE:
                    {
                        strResult = "(" + this.strHeaderText + "<=" + DelimChar + EscapeLiteral(this.strFilterValue, DelimChar) + DelimChar + ")";
                        break;
                    }
                case (int)UIConfig.Filter.FilterType.eLT:
                    {
                        strResult = "(" + this.strHeaderText + "<" + DelimChar + EscapeLiteral(this.strFilterValue, DelimChar) + DelimChar + ")";
                        break;
                    }
                case (int)UIConfig.Filter.FilterType.eNE:
                    {
                        strResult = "(" + this.strHeaderText + "<>" + DelimChar + EscapeLiteral(this.strFilterValue, DelimChar) + DelimChar + ")";
                        break;
                    }

                default:
                    {
                        strMessage = "Фільтр відсутній! (Не був знайдений елемент відповідного фільтру)";
                        break;
                    }
            }

            return strResult;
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
    }
}
