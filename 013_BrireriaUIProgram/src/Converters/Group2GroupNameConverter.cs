/*
 * Turns a ProgramGroupEnum into a display name fetched by resource key. Current gets the
 * Program_Current_Ratio text and every other group gets Program_Other_Ratio. A value that is not a
 * ProgramGroupEnum, null included, also gets the Program_Current_Ratio text. The conversion is
 * one-way, and ConvertBack throws.
 */
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Models.Enums;
using System;
using System.Windows.Data;

namespace Brireria.UI.Program.Converters
{
    public class Group2GroupNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ProgramGroupEnum)
            {
                ProgramGroupEnum programGroup = (ProgramGroupEnum)value;
                if (programGroup == ProgramGroupEnum.Current)
                {
                    return ResourceDictionaryManager.GetResource("Program_Current_Ratio", "当前分辨率");
                }
                else
                {
                    return ResourceDictionaryManager.GetResource("Program_Other_Ratio", "其它分辨率");
                }
            }
            return ResourceDictionaryManager.GetResource("Program_Current_Ratio", "当前分辨率");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
