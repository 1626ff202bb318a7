/*
 * Builds a clip geometry: a rectangle at the origin, sized by the first two bound values, with
 * rounded corners. It falls back to 800 by 450 when there are fewer than two values, they are not
 * doubles, or either one is not positive.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Brireria.UI.Common.View
{
    public class RectMultiValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Used as both the X and the Y corner radius.
        /// </summary>
        private const double _cornerRadius = 8;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2
                && values[0] is double width
                && values[1] is double height
                && width > 0 && height > 0)
            {
                return new RectangleGeometry(new(0, 0, width, height), _cornerRadius, _cornerRadius);
            }
            else
            {
                return new RectangleGeometry(new(0, 0, 800, 450), _cornerRadius, _cornerRadius);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null!;
        }
    }
}
