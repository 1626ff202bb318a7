/*
 * Computes a bar width from bound values in one of two shapes. Three doubles (full width, maximum,
 * progress) are scaled by progress over maximum, and an int width with a double percentage is
 * scaled by the percentage. Any other input gives 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

public class ProgressBarWidthConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values.Length == 3)
        {
            var value = values[0];
            if (value is double width)
            {
                value = values[1];
                if (value is double maximum)
                {
                    value = values[2];
                    if (value is double progress)
                    {
                        // Example: width 200, maximum 50 and progress 10 give 10 * 200 / 50 = 40.
                        // A maximum of 0 or less skips the division and falls through to 0.
                        if (maximum > 0)
                        {
                            return (progress * width) / maximum;
                        }
                    }
                }
            }
        }
        else if (values.Length == 2)
        {
            var value = values[0];
            if (value is int width)
            {
                value = values[1];
                if (value is double progress)
                {
                    // Progress is read as a percentage here: width 300 and progress 25.0 give 75.
                    return (progress * width) / 100.0;
                }
            }
        }
        // This fallback is a boxed int, not a double.
        return 0;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
