/*
 * Shows an indicator only when a set of selectable items is partly selected: more than one item,
 * at least one selected, and not all selected. Null input, other item counts and any error during
 * evaluation all yield Collapsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Brireria.Base.Log;
using Brireria.Base.Utils.Models;

namespace Brireria.UI.Common.Converters;

public class ItemsHalfSelectedConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return Visibility.Collapsed;
        }

        try
        {
            var items = new List<IIsSelected>();
            // Values that are not a sequence of IIsSelected leave the list empty, so they end in
            // the Collapsed branch below.
            if (value is IEnumerable<IIsSelected> selectedItems)
            {
                items.AddRange(selectedItems);
            }

            if (items.Count <= 1)
            {
                return Visibility.Collapsed;
            }

            var selectedCount = items.FindAll(r => r.IsSelected).Count;
            // Example: 4 items with 2 selected gives Visible, while 0 or 4 selected gives
            // Collapsed.
            return (items.Count != selectedCount && selectedCount > 0) ? Visibility.Visible : Visibility.Collapsed;
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("ItemsHalfSelectedConverter转换异常", ex);
            return Visibility.Collapsed;
        }
    }


    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
