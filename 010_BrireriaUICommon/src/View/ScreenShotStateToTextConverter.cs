/*
 * Maps a bound screenshot state to its localized message text. It parses the value's string form
 * into ScreenShotState and looks up one resource key per state. Null or unparsable input gives
 * null, while a parsed state with no message gives an empty string. Only one-way binding works,
 * since ConvertBack throws.
 */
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
            // The state's text, as DeviceModelScreenShotInfo sets it; other states have no text.
            if (value is not null && System.Enum.TryParse(value.ToString(), out ScreenShotState state))
            {
                // Enum.TryParse also accepts numeric strings, so an undefined number parses and
                // lands in the empty-string arm.
                return state switch
                {
                    ScreenShotState.Offline => ResourceDictionaryManager.GetResource("ScreenShotText_Offline"),
                    ScreenShotState.LogOut => ResourceDictionaryManager.GetResource("ScreenShotText_LogOut"),
                    ScreenShotState.VersionLow => ResourceDictionaryManager.GetResource("ScreenShotText_VersionLow"),
                    ScreenShotState.NoProgramPlay => ResourceDictionaryManager.GetResource("ScreenShotText_NoProgramPlay"),
                    _ => string.Empty
                };
            }

            return null!;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
