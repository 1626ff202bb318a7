// Stand-in for the GongSolutions.Wpf.DragDrop library, which no registry here serves: the adorner
// base class that draws over the drop target while dragging, and the stock insert and hint
// adorners.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Drawn over the drop target while a drag is over it; subclasses draw in OnRender.
    /// </summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement, IDropInfo dropInfo)
            : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
            AllowDrop = false;
            SnapsToDevicePixels = true;
            AdornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            AdornerLayer?.Add(this);
        }

        public IDropInfo DropInfo { get; set; }

        public Pen Pen { get; set; } = new Pen(Brushes.Gray, 2);

        public AdornerLayer? AdornerLayer { get; }

        public void Detatch()
        {
            AdornerLayer?.Remove(this);
        }
    }

    /// <summary>
    /// A line before or after the target item.
    /// </summary>
    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement, IDropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var item = DropInfo.VisualTargetItem;
            if (item == null)
            {
                return;
            }

            var origin = item.TranslatePoint(default, AdornedElement);
            double y = DropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) ? origin.Y + item.RenderSize.Height : origin.Y;
            drawingContext.DrawLine(Pen, new Point(origin.X, y), new Point(origin.X + item.RenderSize.Width, y));
        }
    }

    /// <summary>
    /// A light wash over the whole drop target, shown while the hint state is active.
    /// </summary>
    public class DropTargetHintAdorner : DropTargetAdorner
    {
        public DropTargetHintAdorner(UIElement adornedElement, IDropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (DropInfo.DropTargetHintState == DropHintState.None)
            {
                return;
            }

            var brush = DropInfo.DropTargetHintState == DropHintState.Error ? Brushes.IndianRed : Brushes.LightSkyBlue;
            drawingContext.PushOpacity(0.2);
            drawingContext.DrawRectangle(brush, null, new Rect(AdornedElement.RenderSize));
            drawingContext.Pop();
        }
    }

    public static class DropTargetAdorners
    {
        public static Type Insert => typeof(DropTargetInsertionAdorner);

        public static Type Hint => typeof(DropTargetHintAdorner);
    }
}
