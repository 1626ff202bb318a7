/*
 * Converts between WPF Color values and ARGB hex strings: ColorToHex writes #AARRGGBB in
 * upper-case hex, and HexToColor reads RRGGBB or AARRGGBB with or without a leading #.
 */
using System;
using System.Globalization;
using System.Windows.Media;

namespace Brireria.Base.Utils.Helper;

/// <summary>
/// color helper
/// </summary>
public static class ColorHelper
{
    /// <summary>
    /// 颜色转换到16进制
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public static string ColorToHex(this Color color)
    {
        return $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
    }

    /// <summary>
    /// 颜色转换到 Media color
    /// </summary>
    /// <param name="hex"></param>
    /// <returns></returns>
    public static Color HexToColor(this string hex)
    {
        if (string.IsNullOrEmpty(hex))
        {
            return Colors.Transparent;
        }

        // Strings shorter than six characters, such as #RGB shorthand, give Transparent; the
        // length is checked before the # is removed.
        if (hex.Length < 6)
        {
            return Colors.Transparent;
        }

        if (hex.StartsWith('#'))
        {
            hex = hex.Substring(1);
        }

        // Six-digit input gets an opaque FF alpha; e.g. #336699 becomes FF336699, giving A=255,
        // R=51, G=102, B=153.
        if (hex.Length == 6)
        {
            hex = "FF" + hex;
        }

        return Color.FromArgb(
                byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber),
                byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber),
                byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber),
                byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber)
            );
    }
}
