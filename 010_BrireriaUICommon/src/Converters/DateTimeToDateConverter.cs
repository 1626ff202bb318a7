/*
 * Shows a DateTime as invariant "yyyy-MM-dd" text and turns edited text back into a date.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    /// <summary>
    /// 日期显示为 "yyyy-MM-dd"，并可把这样的文本转回日期；空值显示为空串。
    /// </summary>
    public class DateTimeToDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parsing uses the binding's culture rather than the fixed display format, so any date
            // text that culture accepts works; the time of day is dropped, and text that does not
            // parse returns null.
            if (value is string text && DateTime.TryParse(text, culture, DateTimeStyles.None, out var date))
            {
                return date.Date;
            }

            return null!;
        }
    }
}
