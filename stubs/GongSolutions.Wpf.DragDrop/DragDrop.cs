// Stand-in for the GongSolutions.Wpf.DragDrop library, which no registry here serves: the attached
// properties the project sets on its items controls, and the handler interfaces it implements.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
    }

    public interface IDropTarget
    {
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));
        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));
        public static readonly DependencyProperty DragPreviewMaxItemsCountProperty = DependencyProperty.RegisterAttached("DragPreviewMaxItemsCount", typeof(int), typeof(DragDrop), new PropertyMetadata(10));
        public static readonly DependencyProperty UseDefaultDragAdornerProperty = DependencyProperty.RegisterAttached("UseDefaultDragAdorner", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static IDragSource GetDragHandler(UIElement target) => (IDragSource)target.GetValue(DragHandlerProperty);
        public static void SetDragHandler(UIElement target, IDragSource value) => target.SetValue(DragHandlerProperty, value);
        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);
        public static int GetDragPreviewMaxItemsCount(UIElement target) => (int)target.GetValue(DragPreviewMaxItemsCountProperty);
        public static void SetDragPreviewMaxItemsCount(UIElement target, int value) => target.SetValue(DragPreviewMaxItemsCountProperty, value);
        public static bool GetUseDefaultDragAdorner(UIElement target) => (bool)target.GetValue(UseDefaultDragAdornerProperty);
        public static void SetUseDefaultDragAdorner(UIElement target, bool value) => target.SetValue(UseDefaultDragAdornerProperty, value);
    }
}
