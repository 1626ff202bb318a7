using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Brireria.Base.Utils.Helper;

/// <summary>
/// 父类查找助手
/// </summary>
public static class DependencyObjectHelper
{
    public static bool HasAncestorOrSelf<T>(System.Windows.DependencyObject current)
        where T : DependencyObject
    {
        // True if current itself is a T or any ancestor is one.
        return FindAncestorOrSelf<T>(current) is not null;
    }

    public static T FindAncestorOrSelf<T>(System.Windows.DependencyObject current)
        where T : DependencyObject
    {
        while (current is not null)
        {
            var item = current as T;
            if (item is not null)
            {
                return item;
            }

            current = GetParent(current);
        }

        return null;
    }

    /// <summary>
    /// This method is an alternative to WPF's
    /// <see cref="VisualTreeHelper.GetParent"/> method, which also
    /// supports content elements. Do note, that for content elements,
    /// this method falls back to the logical tree of the element.
    /// </summary>
    /// <param name="current">The item to be processed.</param>
    /// <returns>The submitted item's parent, if available. Otherwise null.</returns>
    private static DependencyObject GetParent(DependencyObject current)
    {
        DependencyObject result = null;

        // The visual tree is tried first; non-visual objects or visual roots fall back to the
        // logical parent.
        if (current is Visual || current is Visual3D)
        {
            result = VisualTreeHelper.GetParent(current);
        }

        if (result is not null)
        {
            return result;
        }

        if (current is FrameworkElement frameworkElement)
        {
            result = frameworkElement.Parent;
        }
        else if (current is FrameworkContentElement frameworkContentElement)
        {
            // Nothing found on the Visual tree.
            result = frameworkContentElement.Parent;
        }

        // The LogicalTreeHelper fallback covers objects that are neither framework elements nor
        // framework content elements.
        return result ?? LogicalTreeHelper.GetParent(current);
    }
}
