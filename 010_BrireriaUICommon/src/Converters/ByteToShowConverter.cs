/*
 * Turns a bound byte count, given as an int, long, double or numeric string, into size text with
 * ByteConverter.FormatBytes, and returns other values unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.Common.Converters
{
    /// <summary>
    /// 字节数转换为便于阅读的大小文本（B/KB/MB/GB），如 1536 显示为 1.50 KB
    /// 非数字的值原样返回
    /// </summary>
    [ValueConversion(typeof(long), typeof(string))]
    public class ByteToShowConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Null shows as an empty string and non-numeric text shows as it is; a double is cut
            // toward zero first, so 1536.9 formats as 1536 bytes.
            return value switch
            {
                null => string.Empty,
                string s when long.TryParse(s, out long parsed) => ByteConverter.FormatBytes(parsed),
                string s => s,
                int i => ByteConverter.FormatBytes(i),
                long l => ByteConverter.FormatBytes(l),
                double d => ByteConverter.FormatBytes((long)d),
                _ => value
            };
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException("单向绑定不支持反向转换");
        }
    }
}
