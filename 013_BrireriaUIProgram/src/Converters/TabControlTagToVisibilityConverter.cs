/*
 * Shows an element only when the bound tag string equals the string converter parameter, compared
 * with case-sensitive ==. A value or parameter that is not a string, null included, collapses the
 * element. ConvertBack returns the value unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Program.Converters
{
    /// <summary>
    /// TabControl.SelectedItem.Tag 是否等于 parameter（如 "Media" / "Office"），用于 Grid Visibility。
    /// </summary>
    public class TabControlTagToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string tag && parameter is string expectedParameter)
                return tag == expectedParameter ? Visibility.Visible : Visibility.Collapsed;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
