/*
 * Formats a Unix timestamp in seconds as "yyyy-MM-dd HH:mm:ss" text for display. It accepts long,
 * int or numeric string input and shows "--" for missing, non-positive or out-of-range values.
 * Other types pass through unchanged, and ConvertBack is unsupported.
 */
using System;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    public class TimeStampToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value == DBNull.Value)
                return "--";

            if (value is long longValue)
            {
                // The upper bound stops DateTimeOffset.FromUnixTimeSeconds from throwing
                // ArgumentOutOfRangeException for seconds past the latest time it can represent.
                if (longValue <= 0 || longValue > DateTimeOffset.MaxValue.ToUnixTimeSeconds())
                    return "--";

                // The offset from FromUnixTimeSeconds is zero, so .DateTime is UTC clock time and
                // not local time. For example, 3600 prints a time of 01:00:00.
                return DateTimeOffset.FromUnixTimeSeconds(longValue)
                    .DateTime.ToString("yyyy-MM-dd HH:mm:ss", culture);
            }
            if (value is int intValue)
            {
                // An int can never exceed the representable range, so only the non-positive check
                // is needed.
                if (intValue <= 0)
                    return "--";

                return DateTimeOffset.FromUnixTimeSeconds(intValue)
                    .DateTime.ToString("yyyy-MM-dd HH:mm:ss", culture);
            }
            if (value is string str)
            {
                if (string.IsNullOrWhiteSpace(str))
                    return "--";

                // Surrounding spaces are trimmed, and the culture's sign symbols apply. Decimals
                // such as "1.5", or plain text, fail to parse and give "--".
                if (long.TryParse(str.Trim(), System.Globalization.NumberStyles.Integer, culture, out var parsed) && parsed > 0 && parsed <= DateTimeOffset.MaxValue.ToUnixTimeSeconds())
                {
                    return DateTimeOffset.FromUnixTimeSeconds(parsed)
                        .DateTime.ToString("yyyy-MM-dd HH:mm:ss", culture);
                }

                return "--";
            }

            // A double, a DateTime or any other type is returned as it is, leaving its own
            // ToString to the display.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("ConvertBack is not supported.");
        }
    }
}
