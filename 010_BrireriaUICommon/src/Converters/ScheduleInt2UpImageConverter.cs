/*
 * Picks drawing images for schedule edit buttons by index: the bound value, parsed as an int from
 * its string form, selects a numbered resource key. The up-image converter wraps the index over
 * six keys, and the delete-image converter uses it directly. Null or unparseable values pick key
 * number 1.
 */
using Brireria.Base.Utils.Helper;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

public class ScheduleInt2UpImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>("Schedule_Edit_UpDrawingImage1");
        }

        var intValue = -1;
        // Parsing the ToString text accepts ints, numeric strings and any other value whose text
        // is an integer.
        if (int.TryParse(value.ToString(), out intValue))
        {
            // For non-negative input the suffix stays between 1 and 6: 0 gives 1, 5 gives 6 and 7
            // gives 2. The C# remainder keeps the dividend's sign, so -1 gives suffix 0.
            var resIndex = intValue % 6 + 1;
            var resKey = $"Schedule_Edit_UpDrawingImage{resIndex}";
            return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>(resKey);
        }
        return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>("Schedule_Edit_UpDrawingImage1");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

public class ScheduleInt2DelImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>("Schedule_Edit_DeleteDrawingImage1");
        }

        var intValue = -1;
        if (int.TryParse(value.ToString(), out intValue))
        {
            // No wrap here: 4 gives "Schedule_Edit_DeleteDrawingImage5", and the suffix grows with
            // the value.
            var resIndex = intValue + 1;
            var resKey = $"Schedule_Edit_DeleteDrawingImage{resIndex}";
            return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>(resKey);
        }
        return ResourceDictionaryManager.GetResourceObj<System.Windows.Media.DrawingImage>("Schedule_Edit_DeleteDrawingImage1");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
