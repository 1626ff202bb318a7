// Stand-in for GongSolutions.Wpf.DragDrop.Utilities (library not served here): the visual-bounds
// helper the project's drop adorners call.
using System.Windows;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Union of the bounds of the visible descendants of <paramref name="visual"/>, in its own
        /// coordinates; Rect.Empty when nothing is visible.
        /// </summary>
        public static Rect GetVisibleDescendantBounds(this Visual visual)
        {
            Rect bounds = Rect.Empty;
            if (visual is UIElement element && element.Visibility != Visibility.Visible)
            {
                return bounds;
            }

            Rect own = VisualTreeHelper.GetContentBounds(visual);
            if (!own.IsEmpty)
            {
                bounds.Union(own);
            }

            int count = VisualTreeHelper.GetChildrenCount(visual);
            for (int i = 0; i < count; i++)
            {
                if (VisualTreeHelper.GetChild(visual, i) is Visual child)
                {
                    Rect childBounds = child.GetVisibleDescendantBounds();
                    if (childBounds.IsEmpty)
                    {
                        continue;
                    }

                    GeneralTransform toParent = child.TransformToAncestor(visual);
                    bounds.Union(toParent.TransformBounds(childBounds));
                }
            }

            return bounds;
        }
    }
}
