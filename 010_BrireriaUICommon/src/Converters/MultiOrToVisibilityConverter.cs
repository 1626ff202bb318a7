/*
 * Combines several bound values with a logical OR into a Visibility, and parameter "-1" inverts
 * the outcome.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

/// <summary>
///     [自定义Converters]多参数Converter
///     多bool表达式计算Converter
///     可以通过ConverterParameter(-1)对结果取反
/// </summary>
public class MultiOrToVisibilityConverter : IMultiValueConverter
{
    /// <summary>
    ///     任一值为true时返回Visibility.Visible，否则返回Visibility.Collapsed
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Only values that are a boxed true count, so null, UnsetValue and non-bool values act as
        // false, and an empty array gives false.
        var v = values.Any(x => (x is bool b) && b);

        var p = ((parameter != null) ? parameter.ToString() : null) ?? "";
        // ConverterParameters -1 : (if) ...
        if (p == "-1") return v ? Visibility.Collapsed : Visibility.Visible;
        // ConverterParameters 1 : (default) ...
        return v ? Visibility.Visible : Visibility.Collapsed;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        // Returns a one-element array whatever the number of targets.
        return [value];
    }
}
