/*
 * Maps an integer code bound from the view model to one of several DrawingImage resources, so a
 * template can show an icon per code. Convert looks each icon up by key through
 * ResourceDictionaryManager.GetResourceObj on every call, with a null second argument. ConvertBack
 * is not supported, so bindings must be one-way.
 */
using Brireria.Base.Utils.Helper;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Brireria.UI.Common.Converters
{
    public class AbnormalStateEnumToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed int matches here. An enum value, long or numeric string falls through
            // to null, so the source property must be typed int.
            if (value is int intValue)
            {
                switch (intValue)
                {
                    case 0:
                        return ResourceDictionaryManager.GetResourceObj<DrawingImage>("Monitor_Widget_HDMI", null);
                    case 1:
                    case 2:
                    case 12:
                    case 13:
                        return ResourceDictionaryManager.GetResourceObj<DrawingImage>("Monitor_Widget_Table", null);
                    case 3:
                    case 4:
                    case 5:
                        return ResourceDictionaryManager.GetResourceObj<DrawingImage>("Monitor_Widget_StreamMedia", null);
                    case 6:
                    case 7:
                    case 8:
                        return ResourceDictionaryManager.GetResourceObj<DrawingImage>("Monitor_Widget_Web", null);
                    case 9:
                    case 10:
                        return ResourceDictionaryManager.GetResourceObj<DrawingImage>("Monitor_Widget_Weather", null);
                    case 11:
                        return ResourceDictionaryManager.GetResourceObj<DrawingImage>("Monitor_Widget_Envir", null);
                    case 14:
                        // Code 14 resolves to the same key as codes 3 to 5, and code 15 to the
                        // same key as codes 6 to 8; the separate cases only group the switch.
                        return ResourceDictionaryManager.GetResourceObj<DrawingImage>("Monitor_Widget_StreamMedia", null);
                    case 15:
                        return ResourceDictionaryManager.GetResourceObj<DrawingImage>("Monitor_Widget_Web", null);
                    case 16:
                    case 17:
                        return ResourceDictionaryManager.GetResourceObj<DrawingImage>("Monitor_Widget_RSS", null);
                }
            }
            // Codes outside 0 to 17, negative values and non-int inputs give null, which leaves an
            // Image source empty rather than throwing.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
