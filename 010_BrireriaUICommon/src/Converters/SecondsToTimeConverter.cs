/*
 * Formats a count of seconds as a clock string. Hours are shown only when there is at least one
 * full hour, and minutes only when there is at least one full minute. Values that are neither an
 * int nor parseable text are returned unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

public class SecondsToTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var intValue = -1;

        if (value is int)
        {
            intValue = (int)value;
        }
        else
        {
            // A null value fails the parse and is returned unchanged.
            if (!int.TryParse(value?.ToString(), out intValue))
            {
                return value;
            }
        }

        // Example: 3725 splits into 1 hour and 125 seconds, then 2 minutes and 5 seconds, giving
        // "01:02:05"; 125 alone gives "02:05". D2 pads to at least two digits, so 100 hours prints
        // as "100".
        var hours = intValue / 3600;
        var remainingSeconds = intValue % 3600;
        var minutes = remainingSeconds / 60;
        remainingSeconds = remainingSeconds % 60;

        if (hours > 0)
        {
            return $"{hours:D2}:{minutes:D2}:{remainingSeconds:D2}";
        }
        else if (minutes > 0)
        {
            return $"{minutes:D2}:{remainingSeconds:D2}";
        }
        else
        {
            if (remainingSeconds <= 9)
            {
                return $"00:0{value}";
            }
            else
            {
                return $"00:{value}";
            }
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
