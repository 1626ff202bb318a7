/*
 * Turns a bound value into the image for its screenshot state. It parses the value's string form
 * into ScreenShotState and hands off to ConvertToImage. Null or unparsable values give null, and
 * converting back throws.
 */
using Brireria.Bll.Device;
using System;
using System.Windows.Data;

namespace Brireria.UI.Common.View
{
    public class ScreenShotStateToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is not null && System.Enum.TryParse(value.ToString(), out ScreenShotState state))
            {
                return state.ConvertToImage();
            }

            return null!;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
