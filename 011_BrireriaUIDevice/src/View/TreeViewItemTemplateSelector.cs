/*
 * Chooses a tree template per item: a TreeItemModel gets GroupTemplate when IsGroup is true and
 * DeviceTemplate otherwise. Any other item falls back to the base selector, which returns null.
 */
using Brireria.Bll.Model.Device;
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.Device.View
{
    public class TreeViewItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? GroupTemplate { get; set; }
        public DataTemplate? DeviceTemplate { get; set; }

        public override DataTemplate SelectTemplate(object? item, DependencyObject? container)
        {
            if (item is TreeItemModel viewModel)
            {
                if (!viewModel.IsGroup)
                {
                    // The null-forgiving operator only silences warnings; a template property left
                    // unset makes this return null.
                    return DeviceTemplate!;
                }
                else
                {
                    return GroupTemplate!;
                }
            }
            else
            {
                return base.SelectTemplate(item, container);
            }
        }
    }
}
