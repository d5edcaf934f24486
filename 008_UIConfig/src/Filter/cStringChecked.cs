using System.Text.RegularExpressions;

namespace UIConfig.Filter {
/// <summary>
/// The pattern is one character class of the listed symbols. Replace removes every occurrence, and
/// Check reports whether any is present.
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
}
}
