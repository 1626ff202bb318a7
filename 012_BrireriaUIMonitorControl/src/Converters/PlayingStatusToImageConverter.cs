/*
 * Chooses the play or pause image from a playing flag. The flag may arrive as a bool, the string
 * "Playing" in any letter case, or the int 1, and any other value counts as not playing.
 */
using Brireria.Base.Utils.Helper;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Brireria.UI.MonitorControl.Converters
{
    public class PlayingStatusToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isPlaying = false;
            if (value is bool v) isPlaying = v;
            else if (value is string s) isPlaying = s.Equals("Playing", StringComparison.OrdinalIgnoreCase);
            else if (value is int i) isPlaying = i == 1;
            // Not playing returns the play image and playing returns the pause image, both looked
            // up by key in the shared resources.
            if (!isPlaying)
                return ResourceDictionaryManager.GetResourceObj<ImageSource>("Toolkit.ProgramPlayDrawingImage");
            else
                return ResourceDictionaryManager.GetResourceObj<ImageSource>("Toolkit.ProgramPauseDrawingImage");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
