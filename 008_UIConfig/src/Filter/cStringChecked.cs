using System.Text.RegularExpressions;

namespace UIConfig.Filter {
/// <summary>
/// The pattern is one character class of the listed symbols. Replace removes every occurrence, and
/// Check reports whether any is present. CheckLatin is the Latin-only check of filter values.
/// </summary>
public static class CStringChecked {
    /// <summary>
    /// Characters that can be removed from a string
    /// </summary>
    public const string strCheckedChars = "[~`!@#$%^&*'*\\[\\]]";

    /// <summary>
    /// Regex object for the characters that can be removed from a string
    /// </summary>
    public static Regex regex = new Regex(@strCheckedChars,
        RegexOptions.IgnoreCase | RegexOptions.Compiled
            | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

    /// <summary>
    /// Regex.Replace throws on a null string.
    /// </summary>
    public static string Replace(string str) => regex.Replace(str, "");

    public static bool Check(string str) => regex.IsMatch(str);

    #region Static Methods

    public static string ErrorMessage(string val, string headerText)
    {
        return (string.IsNullOrEmpty(val)) ? string.Format("стовпець \"{0}\"! Рядок не задана!", headerText) : string.Format("стовпець \"{0}\"! Рядок містить не латинські символи!", headerText);
    }

    /// <summary>
    /// True when the string is not blank and holds only digits and Basic Latin characters.
    /// </summary>
    public static bool CheckLatin(string val)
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
