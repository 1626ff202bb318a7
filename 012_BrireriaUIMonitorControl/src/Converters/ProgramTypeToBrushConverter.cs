using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Brireria.UI.MonitorControl.Converters
{
    /// <summary>
    /// Picks the thumbnail background brush: JT programs get their own brush, every other
    /// ProgramType gets the default one.
    /// </summary>
    public class ProgramTypeToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Brush? brush = null;
            if (value is ProgramType pt)
            {
                brush = pt== ProgramType.JtProgram? ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("ProgramThumbBgJt"): ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("ProgramThumbBg");
            }
            // Null when the value is not a ProgramType, leaving the brush unset.
            return brush;
        }

        /// <summary>
        /// One-way only; returning null instead of throwing keeps accidental two-way bindings from
        /// crashing.
        /// </summary>
        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
