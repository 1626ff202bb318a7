/*
 * Maps a bool to a foreground brush taken from application resources. True uses the "TextColor1"
 * resource, and anything else, including false, null or a non-bool, uses "TextColor3". A Brush
 * resource is returned as is, and a Color is wrapped in a new SolidColorBrush. FindResource throws
 * when a key is missing, and that exception is swallowed so the result falls back to gray.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Brireria.UI.Common.Converters
{
    /// <summary>
    /// 将 bool 转换为已选/默认前景色笔刷。
    /// 已选使用 TextColor1，默认使用 TextColor3，均不可用时回退为灰色。
    /// </summary>
    public class BooleanToForegroundConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            try
            {
                if (value is bool b && b)
                {
                    var selected = System.Windows.Application.Current.FindResource("TextColor1");
                    // If TextColor1 is neither a Brush nor a Color, control falls through to the
                    // TextColor3 lookup instead of going straight to gray.
                    if (selected is Brush brush) return brush;
                    if (selected is Color color) return new SolidColorBrush(color);
                }

                var normal = System.Windows.Application.Current.FindResource("TextColor3");
                if (normal is Brush normalBrush) return normalBrush;
                if (normal is Color normalColor) return new SolidColorBrush(normalColor);
            }
            catch
            {
                // ignore and fallback
            }

            return new SolidColorBrush(Colors.Gray);
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
