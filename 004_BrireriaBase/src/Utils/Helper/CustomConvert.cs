/*
 * Parses numeric strings with the current culture after replacing each '.' with that culture's
 * decimal separator, so 1.5 reads as one and a half also where the separator is a comma. Blank
 * input gives zero, and unparsable input is logged and gives zero.
 */
using Brireria.Base.Log;
using System.Globalization;

namespace Brireria.Base.Utils.Helper;

public static class CustomConvert
{
    public static double ToDouble(this string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return 0;
        }

        if (double.TryParse(
            value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator),
            out var result))
        {
            return result;
        }

        NLogHelper.LogError($"字符串 {value} 不是合法的数字");

        return 0;
    }

    public static decimal ToDecimal(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return decimal.Zero;
        }

        if (decimal.TryParse(
            value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator),
            out var result))
        {
            return result;
        }

        NLogHelper.LogError($"字符串 {value} 不是合法的数字");

        return decimal.Zero;
    }
}
