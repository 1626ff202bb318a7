// Stand-in for the GongSolutions.Wpf.DragDrop library, which no registry here serves: the attached
// properties the project sets on its items controls, which start a WPF drag from the item under the
// mouse and hand drag-over and drop to the handler interfaces the project implements.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
        void StartDrag(IDragInfo dragInfo);

        bool CanStartDrag(IDragInfo dragInfo);

        void Dropped(IDropInfo dropInfo);

        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);

        void DragCancelled();

        bool TryCatchOccurredException(Exception exception) => false;
    }

    public interface IDropTarget
    {
        void DragEnter(IDropInfo dropInfo)
        {
        }

        void DragOver(IDropInfo dropInfo);

        void DragLeave(IDropInfo dropInfo)
        {
        }

        void Drop(IDropInfo dropInfo);
    }

    public interface IDragInfo
    {
        object? Data { get; set; }

        object? DataObject { get; set; }

        DragDropEffects Effects { get; set; }

        object? SourceItem { get; }

        IEnumerable SourceCollection { get; }

        UIElement VisualSource { get; }

        Point DragStartPosition { get; }
    }

    public interface IDropInfo
    {
        object? Data { get; }

        IDragInfo? DragInfo { get; }

        Point DropPosition { get; }

        object? TargetItem { get; }

        IEnumerable? TargetCollection { get; }

        UIElement VisualTarget { get; }

        UIElement? VisualTargetItem { get; }

        int InsertIndex { get; }

        RelativeInsertPosition InsertPosition { get; }

        DragDropKeyStates KeyStates { get; }

        DragDropEffects Effects { get; set; }

        Type? DropTargetAdorner { get; set; }

        Type? DropTargetHintAdorner { get; set; }

        DropHintState DropTargetHintState { get; set; }

        bool NotHandled { get; set; }
    }

    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4
    }

    public enum DropHintState
    {
        None,
        Active,
        Error
    }

    public class DragInfo : IDragInfo
    {
        public DragInfo(UIElement visualSource, object? sourceItem, Point dragStartPosition)
        {
            VisualSource = visualSource;
            SourceItem = sourceItem;
            DragStartPosition = dragStartPosition;
            SourceCollection = (visualSource as ItemsControl)?.ItemsSource ?? (IEnumerable?)(visualSource as ItemsControl)?.Items ?? Array.Empty<object>();
        }

        public object? Data { get; set; }

        public object? DataObject { get; set; }

        public DragDropEffects Effects { get; set; }

        public object? SourceItem { get; }

        public IEnumerable SourceCollection { get; }

        public UIElement VisualSource { get; }

        public Point DragStartPosition { get; }
    }

    public class DropInfo : IDropInfo
    {
        public DropInfo(UIElement visualTarget, DragEventArgs e, IDragInfo? dragInfo)
        {
            VisualTarget = visualTarget;
            DragInfo = dragInfo;
            KeyStates = e.KeyStates;
            Effects = DragDropEffects.None;
            DropPosition = e.GetPosition(visualTarget);
            // Data dragged by this library is handed over as itself; anything else (files, text
            // from other programs) as the WPF data object.
            Data = dragInfo != null ? dragInfo.Data : e.Data;

            if (visualTarget is ItemsControl targetControl)
            {
                // In a tree the item under the mouse may sit at any depth; its own parent holds
                // the list it belongs to.
                var itemsControl = targetControl;
                var container = DragDrop.ContainerFromElement(itemsControl, e.OriginalSource as DependencyObject);
                if (targetControl is TreeView && DragDrop.FindAncestor<TreeViewItem>(e.OriginalSource as DependencyObject, targetControl) is { } treeItem)
                {
                    container = treeItem;
                    itemsControl = ItemsControl.ItemsControlFromItemContainer(treeItem) ?? targetControl;
                }

                TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                if (container != null)
                {
                    VisualTargetItem = container;
                    TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                    int index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                    var position = e.GetPosition(container);
                    var size = container.RenderSize;
                    if (container is TreeViewItem { IsExpanded: true } && DragDrop.FindChild<ItemsPresenter>(container) is { } children)
                    {
                        // An open tree item is measured by its own row, not the rows of its children.
                        size = new Size(size.Width, Math.Max(1, size.Height - children.ActualHeight));
                    }

                    bool vertical = !IsHorizontal(itemsControl);
                    double along = vertical ? position.Y : position.X;
                    double length = vertical ? size.Height : size.Width;
                    // The outer quarters of an item mean "between items"; the middle half means
                    // "onto the item", still marked with the nearer side.
                    bool firstHalf = along < length / 2;
                    InsertPosition = firstHalf ? RelativeInsertPosition.BeforeTargetItem : RelativeInsertPosition.AfterTargetItem;
                    InsertIndex = firstHalf ? index : index + 1;
                    if (along >= length / 4 && along <= length * 3 / 4)
                    {
                        InsertPosition |= RelativeInsertPosition.TargetItemCenter;
                    }
                }
                else
                {
                    InsertIndex = itemsControl.Items.Count;
                    InsertPosition = RelativeInsertPosition.AfterTargetItem;
                }
            }
        }

        private static bool IsHorizontal(ItemsControl itemsControl)
        {
            var panel = DragDrop.FindChild<Panel>(itemsControl);
            return panel is StackPanel { Orientation: Orientation.Horizontal } or VirtualizingStackPanel { Orientation: Orientation.Horizontal } or WrapPanel;
        }

        public object? Data { get; }

        public IDragInfo? DragInfo { get; }

        public Point DropPosition { get; }

        public object? TargetItem { get; }

        public IEnumerable? TargetCollection { get; }

        public UIElement VisualTarget { get; }

        public UIElement? VisualTargetItem { get; }

        public int InsertIndex { get; }

        public RelativeInsertPosition InsertPosition { get; }

        public DragDropKeyStates KeyStates { get; }

        public DragDropEffects Effects { get; set; }

        public Type? DropTargetAdorner { get; set; }

        public Type? DropTargetHintAdorner { get; set; }

        public DropHintState DropTargetHintState { get; set; }

        public bool NotHandled { get; set; }
    }

    /// <summary>
    /// Used where an items control is a drag source without a handler of its own: drags the item
    /// under the mouse.
    /// </summary>
    public class DefaultDragHandler : IDragSource
    {
        public virtual void StartDrag(IDragInfo dragInfo)
        {
            // Only the pressed item becomes the drag data here; the library's handler drags all
            // selected items of the source, handing them over as a list when more than one is
            // selected.
            dragInfo.Data = dragInfo.SourceItem;
            dragInfo.Effects = dragInfo.Data != null ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.None;
        }

        public virtual bool CanStartDrag(IDragInfo dragInfo) => dragInfo.SourceItem != null;

        public virtual void Dropped(IDropInfo dropInfo)
        {
        }

        public virtual void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public virtual void DragCancelled()
        {
        }
    }

    /// <summary>
    /// Used where an items control is a drop target without a handler of its own: moves (or, with
    /// Ctrl held, copies) the dragged item into the target list at the insert index.
    /// </summary>
    public class DefaultDropHandler : IDropTarget
    {
        /// <summary>
        /// True when the user holds Ctrl while dropping, which asks for a copy instead of a move.
        /// </summary>
        public static bool ShouldCopyData(IDropInfo dropInfo)
        {
            if (dropInfo?.DragInfo == null)
            {
                return false;
            }

            // The copy key is fixed to Ctrl here; the library reads it from the drag source's
            // DragDropCopyKeyState attached property, which defaults to Ctrl.
            return dropInfo.KeyStates.HasFlag(DragDropKeyStates.ControlKey);
        }

        public virtual void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data != null && dropInfo.TargetCollection is IList { IsReadOnly: false, IsFixedSize: false })
            {
                dropInfo.Effects = ShouldCopyData(dropInfo) ? DragDropEffects.Copy : DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data == null || dropInfo.TargetCollection is not IList target)
            {
                return;
            }

            int index = Math.Min(Math.Max(dropInfo.InsertIndex, 0), target.Count);
            if (!ShouldCopyData(dropInfo) && dropInfo.DragInfo?.SourceCollection is IList source && source.Contains(dropInfo.Data))
            {
                int oldIndex = source.IndexOf(dropInfo.Data);
                source.RemoveAt(oldIndex);
                if (ReferenceEquals(source, target) && oldIndex < index)
                {
                    index--;
                }
            }

            // A copy inserts the same object into the target list; the library's handler clones
            // items that implement ICloneable when copying, and it also inserts every item when
            // several were dragged.
            target.Insert(index, dropInfo.Data);
        }
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));
        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));
        /// <summary>
        /// This property is registered with a default of 10, but nothing here reads it, so setting
        /// it has no effect; in the library it limits how many items the drag preview shows.
        /// </summary>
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

        private static readonly IDragSource DefaultDragHandlerInstance = new DefaultDragHandler();
        private static readonly IDropTarget DefaultDropHandlerInstance = new DefaultDropHandler();

        // One drag runs at a time: where the mouse went down, and the drag started from this
        // library (read by drop targets to hand the source's data over unchanged).
        private static Point? _mouseDownPosition;
        private static UIElement? _mouseDownSource;
        private static object? _mouseDownItem;
        private static UIElement? _mouseDownContainer;
        private static IDragInfo? _currentDrag;
        private static DropTargetAdorner? _dropAdorner;
        private static DropTargetAdorner? _hintAdorner;

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
            {
                return;
            }

            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
            {
                return;
            }

            element.PreviewDragEnter -= DropTarget_PreviewDragEnter;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDragLeave -= DropTarget_PreviewDragLeave;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += DropTarget_PreviewDragEnter;
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDragLeave += DropTarget_PreviewDragLeave;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var source = (UIElement)sender;
            // A press on a scroll bar or on empty space starts no drag.
            if (e.OriginalSource is DependencyObject hit && FindAncestor<System.Windows.Controls.Primitives.ScrollBar>(hit, source) != null)
            {
                _mouseDownPosition = null;
                return;
            }

            _mouseDownSource = source;
            _mouseDownPosition = e.GetPosition(source);
            _mouseDownContainer = source is ItemsControl container ? ContainerFromElement(container, e.OriginalSource as DependencyObject) : source;
            _mouseDownItem = source is ItemsControl itemsControl
                ? ItemFromElement(itemsControl, e.OriginalSource as DependencyObject)
                : (source as FrameworkElement)?.DataContext;
            if (source is TreeView && FindAncestor<TreeViewItem>(e.OriginalSource as DependencyObject, source) is { } treeItem)
            {
                // In a tree the pressed item may sit at any depth.
                _mouseDownContainer = treeItem;
                _mouseDownItem = (ItemsControl.ItemsControlFromItemContainer(treeItem) ?? (ItemsControl)source).ItemContainerGenerator.ItemFromContainer(treeItem);
            }
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDownPosition = null;
            _mouseDownSource = null;
            _mouseDownItem = null;
            _mouseDownContainer = null;
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var source = (UIElement)sender;
            if (_mouseDownPosition is not Point start || !ReferenceEquals(_mouseDownSource, source) || e.LeftButton != MouseButtonState.Pressed || _currentDrag != null)
            {
                return;
            }

            var now = e.GetPosition(source);
            if (Math.Abs(now.X - start.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(now.Y - start.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            _mouseDownPosition = null;
            var handler = GetDragHandler(source) ?? DefaultDragHandlerInstance;
            var dragInfo = new DragInfo(source, _mouseDownItem, start);
            try
            {
                if (!handler.CanStartDrag(dragInfo))
                {
                    return;
                }

                handler.StartDrag(dragInfo);
                if (dragInfo.Effects == DragDropEffects.None || dragInfo.Data == null)
                {
                    return;
                }

                _currentDrag = dragInfo;
                if (GetUseDefaultDragAdorner(source) && _mouseDownContainer != null)
                {
                    DragPreview.Show(source, _mouseDownContainer, start);
                }

                var payload = dragInfo.DataObject ?? dragInfo.Data;
                var result = System.Windows.DragDrop.DoDragDrop(source, payload, dragInfo.Effects);
                if (result == DragDropEffects.None)
                {
                    handler.DragCancelled();
                }

                handler.DragDropOperationFinished(result, dragInfo);
            }
            catch (Exception ex)
            {
                if (!handler.TryCatchOccurredException(ex))
                {
                    throw;
                }
            }
            finally
            {
                _currentDrag = null;
                DragPreview.Hide();
                RemoveAdorners();
            }
        }

        private static DropInfo HandleDrag(object sender, DragEventArgs e, Action<IDropTarget, IDropInfo> call)
        {
            var target = (UIElement)sender;
            var dropInfo = new DropInfo(target, e, _currentDrag);
            var handler = GetDropHandler(target) ?? DefaultDropHandlerInstance;
            call(handler, dropInfo);
            if (!dropInfo.NotHandled)
            {
                e.Effects = dropInfo.Effects;
                e.Handled = true;
            }

            return dropInfo;
        }

        private static void DropTarget_PreviewDragEnter(object sender, DragEventArgs e)
        {
            HandleDrag(sender, e, (h, d) => h.DragEnter(d));
        }

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = HandleDrag(sender, e, (h, d) => h.DragOver(d));
            ShowAdorners((UIElement)sender, dropInfo);
        }

        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            HandleDrag(sender, e, (h, d) => h.DragLeave(d));
            RemoveAdorners();
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            RemoveAdorners();
            var dropInfo = HandleDrag(sender, e, (h, d) => h.Drop(d));
            if (_currentDrag != null && !dropInfo.NotHandled)
            {
                (GetDragHandler(_currentDrag.VisualSource) ?? DefaultDragHandlerInstance).Dropped(dropInfo);
            }
        }

        private static void ShowAdorners(UIElement target, IDropInfo dropInfo)
        {
            _dropAdorner = UpdateAdorner(_dropAdorner, dropInfo.Effects != DragDropEffects.None ? dropInfo.DropTargetAdorner : null, target, dropInfo);
            _hintAdorner = UpdateAdorner(_hintAdorner, dropInfo.DropTargetHintState != DropHintState.None ? dropInfo.DropTargetHintAdorner : null, target, dropInfo);
        }

        private static DropTargetAdorner? UpdateAdorner(DropTargetAdorner? current, Type? wanted, UIElement target, IDropInfo dropInfo)
        {
            if (current != null && (wanted == null || current.GetType() != wanted || !ReferenceEquals(current.AdornedElement, target)))
            {
                current.Detatch();
                current = null;
            }

            if (wanted == null)
            {
                return null;
            }

            current ??= (DropTargetAdorner?)Activator.CreateInstance(wanted, target, dropInfo);
            if (current != null)
            {
                current.DropInfo = dropInfo;
                current.InvalidateVisual();
            }

            return current;
        }

        private static void RemoveAdorners()
        {
            _dropAdorner?.Detatch();
            _dropAdorner = null;
            _hintAdorner?.Detatch();
            _hintAdorner = null;
        }

        internal static UIElement? ContainerFromElement(ItemsControl itemsControl, DependencyObject? element)
        {
            return element == null ? null : ItemsControl.ContainerFromElement(itemsControl, element) as UIElement;
        }

        private static object? ItemFromElement(ItemsControl itemsControl, DependencyObject? element)
        {
            var container = ContainerFromElement(itemsControl, element);
            return container == null ? null : itemsControl.ItemContainerGenerator.ItemFromContainer(container);
        }

        internal static T? FindAncestor<T>(DependencyObject? element, DependencyObject stopAt) where T : DependencyObject
        {
            for (var current = element; current != null && !ReferenceEquals(current, stopAt); current = current is Visual or System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
            {
                if (current is T found)
                {
                    return found;
                }
            }

            return null;
        }

        internal static T? FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    return found;
                }

                var deeper = FindChild<T>(child);
                if (deeper != null)
                {
                    return deeper;
                }
            }

            return null;
        }
    }
}
