/*
 * Formats a millisecond count as a compact clock string that leaves out hours when they are zero.
 * It shows "--" for zero and returns input that cannot be parsed unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

/// <summary>
///     毫秒转HH:mm:ss
/// </summary>
public class MilliSecondsToTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        int milliSeconds;
        if (value is int)
        {
            milliSeconds = (int)value;
        }
        else if (!int.TryParse(value?.ToString(), out milliSeconds))
        {
            return value;
        }

        if (milliSeconds == 0)
        {
            return "--";
        }

        // Integer division drops leftover milliseconds, so 500 ms prints as "00:00" rather than
        // "--".
        var TotalSeconds = milliSeconds / 1000;

        var Hours = TotalSeconds / 3600;
        var RemainingSeconds = TotalSeconds % 3600;

        var Minutes = RemainingSeconds / 60;
        RemainingSeconds %= 60;

        // 格式化为HH:mm:ss  
        if (Hours > 0)
        {
            return $"{Hours:D2}:{Minutes:D2}:{RemainingSeconds:D2}";
        }

        // Example: 65,000 ms gives 1 minute and 5 seconds, printed as "01:05", while 5,000 ms
        // falls through to "00:05".
        if (Minutes > 0)
        {
            return $"{Minutes:D2}:{RemainingSeconds:D2}";
        }

        if (RemainingSeconds <= 9)
        {
            return $"00:0{RemainingSeconds}";
        }

        return $"00:{RemainingSeconds}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
