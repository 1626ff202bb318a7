/*
 * Turns a policy string into a Visibility: text containing "ORDER" in any letter case shows the
 * element and other text hides it. A converter parameter of -1 swaps both outcomes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.TextFormatting;

namespace Brireria.UI.Common.Converters;

public class PlayPolicyToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A missing or non-numeric parameter counts as 0, the normal mode; only exactly -1
        // inverts.
        if (!int.TryParse(parameter?.ToString(), out int param))
        {
            param = 0;
        }

        string strValue = value as string;
        // Null, non-string and empty values skip the match and fall through to the "no ORDER"
        // result below.
        if (strValue != null && !string.IsNullOrEmpty(strValue))
        {
            if (strValue.Contains("ORDER", StringComparison.OrdinalIgnoreCase))
            {
                if (param == -1)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        if (param == -1)
        {
            return Visibility.Visible;
        }
        else
        {
            return Visibility.Collapsed;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Returns true for Visible and false for any other Visibility.
        return (Visibility)value == Visibility.Visible;
    }
}
