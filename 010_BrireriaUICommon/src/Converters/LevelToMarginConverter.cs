/*
 * Turns a tree level, read from the first bound value as an int or a numeric string, into a left
 * indent of 20 units per level beyond the first; any other value gives a zero margin.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

public class LevelToMarginConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values[0] is string levelValue)
        {
            // Example: level "3" gives a left margin of (3 - 1) * 20 = 40, and level 1 gives 0.
            if (int.TryParse(levelValue, out var level)) return new Thickness((level - 1) * 20, 0, 0, 0);
        }
        else if (values[0] is int level)
        {
            return new Thickness((level - 1) * 20, 0, 0, 0);
        }

        return new Thickness(0, 0, 0, 0);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
