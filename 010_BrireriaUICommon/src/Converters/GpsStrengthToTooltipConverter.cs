/*
 * Maps an integer GPS strength to a tooltip string looked up by resource key. The key suffix runs
 * opposite to the input: higher inputs pick lower-numbered keys, and anything outside 0–3 shares
 * one key.
 */
using Brireria.Base.Utils.Helper;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

public class GpsStrengthToTooltipConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var resValue = string.Empty;

        // Only a boxed int is handled; any other value, or null, yields null rather than an empty
        // string.
        if (value is int intValue)
        {
            switch (intValue)
            {
                // Inputs 0 and 1 both resolve to the same "Monitor_GpsSingal2" key.
                case 0:
                case 1:
                    resValue = ResourceDictionaryManager.GetResource("Monitor_GpsSingal2");
                    break;
                case 2:
                    resValue = ResourceDictionaryManager.GetResource("Monitor_GpsSingal1");
                    break;
                case 3:
                    resValue = ResourceDictionaryManager.GetResource("Monitor_GpsSingal0");
                    break;
                // Negative values and anything above 3 land here.
                default:
                    resValue = ResourceDictionaryManager.GetResource("Monitor_GpsSingal3");
                    break;
            }
            return resValue;
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
