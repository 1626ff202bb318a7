// Stand-in for the GongSolutions.Wpf.DragDrop library (not served here): the default drag adorner,
// a faded picture of the dragged item that follows the mouse over the window while dragging.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    internal static class DragPreview
    {
        private static PreviewAdorner? _adorner;
        private static UIElement? _root;

        public static void Show(UIElement source, UIElement draggedElement, Point grabPoint)
        {
            Hide();
            _root = Window.GetWindow(source)?.Content as UIElement;
            var layer = _root == null ? null : AdornerLayer.GetAdornerLayer(_root);
            if (layer == null)
            {
                return;
            }

            var offset = source.TranslatePoint(grabPoint, draggedElement);
            _adorner = new PreviewAdorner(_root!, draggedElement, offset);
            layer.Add(_adorner);
            _root!.AddHandler(UIElement.PreviewDragOverEvent, new DragEventHandler(Root_PreviewDragOver), true);
        }

        public static void Hide()
        {
            if (_root != null)
            {
                _root.RemoveHandler(UIElement.PreviewDragOverEvent, new DragEventHandler(Root_PreviewDragOver));
                if (_adorner != null)
                {
                    AdornerLayer.GetAdornerLayer(_root)?.Remove(_adorner);
                }
            }

            _adorner = null;
            _root = null;
        }

        private static void Root_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (_adorner != null && _root != null)
            {
                _adorner.MoveTo(e.GetPosition(_root));
            }
        }

        private sealed class PreviewAdorner : Adorner
        {
            private readonly Brush _picture;
            private readonly Size _size;
            private readonly Point _grabOffset;
            private Point _position = new(double.NaN, double.NaN);

            public PreviewAdorner(UIElement root, UIElement draggedElement, Point grabOffset)
                : base(root)
            {
                _picture = new VisualBrush(draggedElement) { Opacity = 0.6, Stretch = Stretch.None };
                _size = draggedElement.RenderSize;
                _grabOffset = grabOffset;
                IsHitTestVisible = false;
            }

            public void MoveTo(Point position)
            {
                _position = position;
                InvalidateVisual();
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                if (double.IsNaN(_position.X))
                {
                    return;
                }

                var topLeft = new Point(_position.X - _grabOffset.X, _position.Y - _grabOffset.Y);
                drawingContext.DrawRectangle(_picture, null, new Rect(topLeft, _size));
            }
        }
    }
}
