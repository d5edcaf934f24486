using System;

namespace UIConfig.Filter
{
    public class CStringChecked
    {
        #region Static Methods

        public static string ErrorMessage(string val, string headerText)
        {
            return (string.IsNullOrEmpty(val)) ? string.Format("стовпець \"{0}\"! Рядок не задана!", headerText) : string.Format("стовпець \"{0}\"! Рядок містить не латинські символи!", headerText);
        }

        public static bool Check(string val)
        {
            if (val == null || val.Trim().Length <= 0)
            {
                return false;
            }

            return System.Text.RegularExpressions.Regex.IsMatch("\"" + val + "\"", "\"([0-9]|\\p{IsBasicLatin})*?\"");
        }

        #endregion
    }
}
