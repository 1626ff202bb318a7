/*
 * Draws the drag-and-drop highlight as a translucent rounded rectangle over the item under the
 * pointer. For a tree node, the rectangle is sized to cover its header and its visible children.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace Brireria.Bll.Model.Device;

public class LightInsideDropTargetAdorner : DropTargetAdorner
{
    public LightInsideDropTargetAdorner(UIElement adornedElement, IDropInfo dropInfo)
        : base(adornedElement, dropInfo)
    {
    }

    /// <summary>
    /// The default fill has alpha 20 out of 255, so the highlight stays faint over the content
    /// beneath it.
    /// </summary>
    public Brush Background { get; set; } = new SolidColorBrush(Color.FromArgb(20, 0, 90, 216));

    protected override void OnRender(DrawingContext drawingContext)
    {
        UIElement visualTarget = DropInfo.VisualTargetItem;

        if (visualTarget != null)
        {
            Rect rect = Rect.Empty;
            // A tree node's rectangle starts 1 pixel right of the item's left edge and is as high
            // as the item. Its width is the union of descendant and header bounds, minus that left
            // offset and one more pixel. Example: an item at (20, 40) with a union width of 300
            // gives a rectangle at (21, 40) with width 278.
            if (visualTarget is TreeViewItem item && VisualTreeHelper.GetChildrenCount(item) > 0)
            {
                Rect clientRect = item.GetVisibleDescendantBounds();
                var location = item.TranslatePoint(default(Point), AdornedElement);
                Rect headerRect = new(location, item.RenderSize);
                clientRect.Union(headerRect);

                location.Offset(1, 0);
                rect = new Rect(location, new Size(clientRect.Width - location.X - 1, item.ActualHeight));
            }

            // Other targets, and a TreeViewItem with no visual children, use their visible
            // descendant bounds moved into the adorned element's coordinates.
            if (rect.IsEmpty)
            {
                var descendantBounds = visualTarget.GetVisibleDescendantBounds();

                Point location = visualTarget.TranslatePoint(descendantBounds.Location, AdornedElement);
                rect = new Rect(location, descendantBounds.Size);
            }

            drawingContext.DrawRoundedRectangle(Background, Pen, rect, 2, 2);//2是圆角半径
        }
    }
}
