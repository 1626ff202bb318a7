/*
 * Produces Visible only when the first of three bound booleans is false and at least one of the
 * other two is true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

/// <summary>
///     表达式: !(first) && (two || two_2)
/// </summary>
public class NotFirstAndOrToVisibilityConverter : IMultiValueConverter
{
    public object Convert(object[]? values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values != null && values.Length == 3)
        {
            try
            {
                // Any non-bool entry, such as an unresolved binding, or a value count other than
                // three, yields Collapsed. Example: false, false, true gives Visible, while true,
                // true, true gives Collapsed.
                if (values[0] is bool first && values[1] is bool two && values[2] is bool two_2)
                {
                    return !first && (two || two_2) ? Visibility.Visible : Visibility.Collapsed;
                }

                return Visibility.Collapsed;
            }
            catch (Exception)
            {
                return Visibility.Collapsed;
            }
        }

        return Visibility.Collapsed;
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
