/*
 * Shows an element only when a keyword, given as the ConverterParameter, appears in the second
 * bound string but not in the first. Matching is a case-insensitive substring search. Any missing
 * input, a wrong value count or an exception collapses the element, and ConvertBack is
 * unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    public class StringContainsBothToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length != 2)
            {
                return Visibility.Collapsed;
            }

            string keyword = parameter?.ToString();
            if (string.IsNullOrWhiteSpace(keyword))
            {
                return Visibility.Collapsed;
            }

            try
            {
                string type = values[0]?.ToString();
                string text = values[1]?.ToString();

                bool typeContains = !string.IsNullOrWhiteSpace(type) &&
                                    type.Contains(keyword, StringComparison.OrdinalIgnoreCase);
                bool textContains = !string.IsNullOrWhiteSpace(text) &&
                                    text.Contains(keyword, StringComparison.OrdinalIgnoreCase);

                // Example with keyword "web": type "Image" and text "Web page" give Visible; type
                // "WebLink" with the same text gives Collapsed, as does an empty text.
                return !typeContains && textContains ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
