/*
 * Shows a DateTime in a format taken from the ConverterParameter; this conversion runs one way
 * only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    /// <summary>
    /// 日期按参数给出的格式显示（默认 "MM/dd"，用于周区间的起止日）；空值显示为空串。
    /// </summary>
    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not DateTime date)
            {
                return string.Empty;
            }

            var format = parameter as string;
            // A null or empty parameter falls back to "MM/dd"; the "/" in a format is replaced by
            // the culture's date separator, so the output depends on the binding culture.
            return date.ToString(string.IsNullOrEmpty(format) ? "MM/dd" : format, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ConvertBack is not supported.");
        }
    }
}
