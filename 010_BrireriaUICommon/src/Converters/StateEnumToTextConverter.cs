/*
 * Turns state codes into a short resource text. -2, -1 and 100 read as too low, 1, 2 and 101 as
 * too high, and 999 as an error. 0, null and other codes give null, and warning and error levels
 * share one text per direction.
 */
using Brireria.Base.Utils.Helper;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

public class StateEnumToTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return null;
        }

        // Only a boxed int unboxes here; any other boxed type throws.
        var intValue = (int)value;
        switch (intValue)
        {
            case -2:
            case -1:
            case 100:
                return ResourceDictionaryManager.GetResourceObj<string>("Monitor_TooLow");

            case 1:
            case 2:
            case 101:
                return ResourceDictionaryManager.GetResourceObj<string>("Monitor_TooHigh");

            case 999:
                return ResourceDictionaryManager.GetResourceObj<string>("Monitor_Error");
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
