/*
 * Decides whether the screenshot area is shown, using the state's IsDisplayScreenShot rule. A
 * converter parameter of "-1" inverts the result. Null or unparsable values give Hidden in either
 * mode. Hidden, unlike Collapsed, keeps the element's layout space.
 */
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using System;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.View
{
    public class ScreenShotStateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is null)
            {
                return Visibility.Hidden;
            }

            if (!System.Enum.TryParse(value.ToString(), out ScreenShotState state))
            {
                return Visibility.Hidden;
            }

            bool displayScreenShot = state.IsDisplayScreenShot();
            Visibility visibility;

            // The parameter is compared through ToString, so it must render as exactly "-1". Any
            // other parameter, or none, uses the non-inverted mapping.
            if (parameter is not null && parameter.ToString() == "-1")
            {
                visibility = displayScreenShot ? Visibility.Hidden : Visibility.Visible;
            }
            else
            {
                visibility = displayScreenShot ? Visibility.Visible : Visibility.Hidden;
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible maps back to true; Hidden and Collapsed both give false.
            return (Visibility)value == Visibility.Visible;
        }
    }
}
