/*
 * Runs regex matches and replacements so that any failure, such as an invalid pattern or a
 * timeout, is logged and turned into a fallback result instead of an exception.
 */
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper;

public static class RegexHelper
{
    public static bool IsTryMatch(string str, [StringSyntax(StringSyntaxAttribute.Regex, "options")] string pattern, RegexOptions options = RegexOptions.None)
    {
        try
        {
            // Each static call is capped at one second. On failure, the match reports false and
            // the replace returns input unchanged.
            return Regex.IsMatch(str, pattern, options, TimeSpan.FromSeconds(1));
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("RegexHelper IsTryMatch", ex);
            return false;
        }
    }

    public static string TryReplace(string input, [StringSyntax(StringSyntaxAttribute.Regex, "options")] string pattern, string replacement, RegexOptions options = RegexOptions.None)
    {
        try
        {
            return Regex.Replace(input, pattern, replacement, options, TimeSpan.FromSeconds(1));
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("RegexHelper TryReplace", ex);
            return input;
        }
    }
}

public static class RegexExtension
{
    public static bool IsTryMatch(this Regex regex, string str)
    {
        try
        {
            // This uses whatever timeout the Regex instance was built with, not the one-second
            // limit above.
            return regex.IsMatch(str);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("RegexExtension IsTryMatch", ex);
            return false;
        }
    }
}
