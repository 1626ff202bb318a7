/*
 * Formats a millisecond count as HH:mm:ss and drops leftover milliseconds. It returns "00:00:00"
 * for zero and for input it cannot read as a number.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

/// <summary>
///     毫秒转HH:mm:ss
/// </summary>
public class MilliSecondsToFullTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        int milliSeconds;
        if (value is int)
        {
            milliSeconds = (int)value;
        }
        else if (!int.TryParse(value.ToString(), out milliSeconds))
        {
            // This branch is reached only when the text does not fit an int. A long within the int
            // range therefore takes the int path below, and only larger longs are formatted here
            // with long arithmetic.
            if (value is long)
            {
                var longValue = (long)value;
                if (longValue == 0)
                {
                    return "00:00:00";
                }

                // 总秒数  
                var totalSeconds = longValue / 1_000;

                // 小时  
                var hours = totalSeconds / 3_600;
                var remainingSeconds = totalSeconds % 3_600;

                // 分钟  
                var minutes = remainingSeconds / 60;
                remainingSeconds = remainingSeconds % 60;

                // 格式化为HH:mm:ss  
                return $"{hours:D2}:{minutes:D2}:{remainingSeconds:D2}";
            }

            // Non-numeric input, and numeric strings beyond the int range, end here.
            return "00:00:00";
        }

        if (milliSeconds == 0)
        {
            return "00:00:00";
        }

        // Example: 3,725,000 ms gives 3725 seconds, which is 1 hour, 2 minutes and 5 seconds,
        // formatted as "01:02:05". D2 pads to two digits but does not cap hours, so 100 hours
        // prints as "100".
        var TotalSeconds = milliSeconds / 1000;

        var Hours = TotalSeconds / 3600;
        var RemainingSeconds = TotalSeconds % 3600;

        var Minutes = RemainingSeconds / 60;
        RemainingSeconds %= 60;

        // 格式化为HH:mm:ss  
        return $"{Hours:D2}:{Minutes:D2}:{RemainingSeconds:D2}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
