/*
 * Chooses a warning arrow or caution icon for a numeric state code. Negative codes and 100 point
 * down, positive codes and 101 point up, and 999 shows a red caution mark. Code 0 and any unlisted
 * code give no image.
 */
using Brireria.Base.Utils.Helper;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

public class StateEnumToImageSourceConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return null;
        }

        // The cast unboxes, so the bound value must be a boxed int; any other boxed type throws
        // InvalidCastException.
        var intValue = (int)value;
        switch (intValue)
        {
            // -2 and 100 share the down error image, and 2 and 101 share the up error image; -1
            // and 1 use the warning variants.
            case -2:
                return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>("Monitor_downArrowError");

            case -1:
                return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>("Monitor_downArrowWarn");

            case 0: // 正常
                return null;

            case 1:
                return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>("Monitor_upArrowWarn");

            case 2:
                return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>("Monitor_upArrowError");

            case 100:
                return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>("Monitor_downArrowError");

            case 101:
                return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>("Monitor_upArrowError");

            case 999:
                return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>("Monitor_Caution_Red");
        }
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
