using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using System;
using System.Windows.Data;

namespace Brireria.UI.Common.View
{
    public class ScreenShotStateToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This converter returns the result of ConvertToImage, the same as the image
            // converter.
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
