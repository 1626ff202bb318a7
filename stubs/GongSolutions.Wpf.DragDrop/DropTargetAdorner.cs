// Stand-in for the GongSolutions.Wpf.DragDrop library, which no registry here serves: the drop
// information handed to a drop-target adorner, the adorner base class that draws over the items
// control, and the visual-bounds helper the project's adorners use.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        /// <summary>The item container under the mouse, or null.</summary>
        UIElement VisualTargetItem { get; }
    }

    /// <summary>
    /// Base of the adorners drawn over the drop target while dragging; subclasses draw in OnRender.
    /// </summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement, IDropInfo dropInfo)
            : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
        }

        public IDropInfo DropInfo { get; set; }

        public Pen Pen { get; set; } = new Pen(Brushes.Gray, 2);
    }
}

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
