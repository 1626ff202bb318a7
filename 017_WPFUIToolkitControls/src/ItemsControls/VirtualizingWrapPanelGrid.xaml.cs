using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;
namespace WPF.UI.Toolkit.Controls.ItemsControls
{
    /// <summary>
    /// EN: Represents a user control that displays a grid of virtualized wrapped items.
    /// ZH: 表示一个用户控件,用于显示虚拟化的包装项目网格。
    /// </summary>
    public partial class VirtualizingWrapPanelGrid : UserControl
    {
        #region Constructor

        /// <summary>
        /// EN: Initializes a new instance of the VirtualizingWrapPanelGrid class.
        /// ZH: 初始化 VirtualizingWrapPanelGrid 类的新实例。
        /// </summary>
        public VirtualizingWrapPanelGrid()
        {
            InitializeComponent();
            UpdateItemSize();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// EN: Identifies the ItemsSource dependency property.
        /// ZH: 标识 ItemsSource 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                nameof(ItemsSource),
                typeof(IEnumerable),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// EN: Identifies the ItemTemplate dependency property.
        /// ZH: 标识 ItemTemplate 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(
                nameof(ItemTemplate),
                typeof(DataTemplate),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(null, OnItemTemplateChanged));

        /// <summary>
        /// EN: Identifies the EmptyStateTemplate dependency property.
        /// ZH: 标识 EmptyStateTemplate 依赖属性。
        /// </summary>
        public static readonly DependencyProperty EmptyStateTemplateProperty =
            DependencyProperty.Register(
                nameof(EmptyStateTemplate),
                typeof(DataTemplate),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(null, OnOverlayTemplateChanged));

        /// <summary>
        /// EN: Identifies the NoFilterResultTemplate dependency property.
        /// ZH: 标识 NoFilterResultTemplate 依赖属性。
        /// </summary>
        public static readonly DependencyProperty NoFilterResultTemplateProperty =
            DependencyProperty.Register(
                nameof(NoFilterResultTemplate),
                typeof(DataTemplate),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(null, OnOverlayTemplateChanged));

        /// <summary>
        /// EN: Identifies the ShowEmptyState dependency property.
        /// ZH: 标识 ShowEmptyState 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ShowEmptyStateProperty =
            DependencyProperty.Register(
                nameof(ShowEmptyState),
                typeof(bool),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(false, OnOverlayVisibilityChanged));

        /// <summary>
        /// EN: Identifies the ShowNoFilterResult dependency property.
        /// ZH: 标识 ShowNoFilterResult 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ShowNoFilterResultProperty =
            DependencyProperty.Register(
                nameof(ShowNoFilterResult),
                typeof(bool),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(false, OnOverlayVisibilityChanged));

        /// <summary>
        /// EN: Identifies the ItemWidth dependency property.
        /// ZH: 标识 ItemWidth 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register(
                nameof(ItemWidth),
                typeof(double),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(86d, OnItemLayoutChanged));

        /// <summary>
        /// EN: Identifies the ItemHeight dependency property.
        /// ZH: 标识 ItemHeight 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register(
                nameof(ItemHeight),
                typeof(double),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(122d, OnItemLayoutChanged));

        /// <summary>
        /// EN: Identifies the ItemMargin dependency property.
        /// ZH: 标识 ItemMargin 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ItemMarginProperty =
            DependencyProperty.Register(
                nameof(ItemMargin),
                typeof(Thickness),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(new Thickness(8, 5, 8, 5), OnItemLayoutChanged));

        /// <summary>
        /// EN: Identifies the ItemSize dependency property.
        /// ZH: 标识 ItemSize 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ItemSizeProperty =
            DependencyProperty.Register(
                nameof(ItemSize),
                typeof(Size),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(Size.Empty));

        /// <summary>
        /// EN: Identifies the CanContentScroll dependency property.
        /// ZH: 标识 CanContentScroll 依赖属性。
        /// </summary>
        public static readonly DependencyProperty CanContentScrollProperty =
            DependencyProperty.Register(
                nameof(CanContentScroll),
                typeof(bool),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(true));

        /// <summary>
        /// EN: Identifies the ScrollUnit dependency property.
        /// ZH: 标识 ScrollUnit 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ScrollUnitProperty =
            DependencyProperty.Register(
                nameof(ScrollUnit),
                typeof(ScrollUnit),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(ScrollUnit.Pixel));

        /// <summary>
        /// EN: Identifies the Orientation dependency property.
        /// ZH: 标识 Orientation 依赖属性。
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(
                nameof(Orientation),
                typeof(Orientation),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(Orientation.Horizontal));

        /// <summary>
        /// EN: Identifies the EnableBoxSelection dependency property.
        /// ZH: 标识 EnableBoxSelection 依赖属性。
        /// </summary>
        public static readonly DependencyProperty EnableBoxSelectionProperty =
            DependencyProperty.Register(
                nameof(EnableBoxSelection),
                typeof(bool),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(true));

        /// <summary>
        /// EN: Identifies the EnableDragDrop dependency property.
        /// ZH: 标识 EnableDragDrop 依赖属性。
        /// </summary>
        public static readonly DependencyProperty EnableDragDropProperty =
            DependencyProperty.Register(
                nameof(EnableDragDrop),
                typeof(bool),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(true, OnEnableDragDropChanged));

        /// <summary>
        /// EN: Identifies the EnableKeyboardShortcuts dependency property.
        /// ZH: 标识 EnableKeyboardShortcuts 依赖属性。
        /// </summary>
        public static readonly DependencyProperty EnableKeyboardShortcutsProperty =
            DependencyProperty.Register(
                nameof(EnableKeyboardShortcuts),
                typeof(bool),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(true));

        /// <summary>
        /// EN: Identifies the DragHandler dependency property.
        /// ZH: 标识 DragHandler 依赖属性。
        /// </summary>
        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.Register(
                nameof(DragHandler),
                typeof(IDragSource),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(null, OnDragDropSettingsChanged));

        /// <summary>
        /// EN: Identifies the DropHandler dependency property.
        /// ZH: 标识 DropHandler 依赖属性。
        /// </summary>
        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.Register(
                nameof(DropHandler),
                typeof(IDropTarget),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(null, OnDragDropSettingsChanged));

        /// <summary>
        /// EN: Identifies the IsDragSource dependency property.
        /// ZH: 标识 IsDragSource 依赖属性。
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.Register(
                nameof(IsDragSource),
                typeof(bool),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(true, OnDragDropSettingsChanged));

        /// <summary>
        /// EN: Identifies the IsDropTarget dependency property.
        /// ZH: 标识 IsDropTarget 依赖属性。
        /// </summary>
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.Register(
                nameof(IsDropTarget),
                typeof(bool),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(false, OnDragDropSettingsChanged));

        /// <summary>
        /// EN: Identifies the DragPreviewMaxItemsCount dependency property.
        /// ZH: 标识 DragPreviewMaxItemsCount 依赖属性。
        /// </summary>
        public static readonly DependencyProperty DragPreviewMaxItemsCountProperty =
            DependencyProperty.Register(
                nameof(DragPreviewMaxItemsCount),
                typeof(int),
                typeof(VirtualizingWrapPanelGrid),
                new PropertyMetadata(20, OnDragDropSettingsChanged));

        #endregion

        #region Dependency Property Wrappers

        /// <summary>
        /// EN: Gets or sets the collection of items to display.
        /// ZH: 获取或设置要显示的项目集合。
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets the template used to display each item.
        /// ZH: 获取或设置用于显示每个项目的模板。
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets the template shown when there are no items.
        /// ZH: 获取或设置没有项目时显示的模板。
        /// </summary>
        public DataTemplate EmptyStateTemplate
        {
            get => (DataTemplate)GetValue(EmptyStateTemplateProperty);
            set => SetValue(EmptyStateTemplateProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets the template shown when a filter yields no results.
        /// ZH: 获取或设置筛选无结果时显示的模板。
        /// </summary>
        public DataTemplate NoFilterResultTemplate
        {
            get => (DataTemplate)GetValue(NoFilterResultTemplateProperty);
            set => SetValue(NoFilterResultTemplateProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets a value indicating whether the empty state is shown.
        /// ZH: 获取或设置是否显示空状态。
        /// </summary>
        public bool ShowEmptyState
        {
            get => (bool)GetValue(ShowEmptyStateProperty);
            set => SetValue(ShowEmptyStateProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets a value indicating whether the no-filter-result state is shown.
        /// ZH: 获取或设置是否显示筛选无结果状态。
        /// </summary>
        public bool ShowNoFilterResult
        {
            get => (bool)GetValue(ShowNoFilterResultProperty);
            set => SetValue(ShowNoFilterResultProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets the width of each item.
        /// ZH: 获取或设置每个项目的宽度。
        /// </summary>
        public double ItemWidth
        {
            get => (double)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets the height of each item.
        /// ZH: 获取或设置每个项目的高度。
        /// </summary>
        public double ItemHeight
        {
            get => (double)GetValue(ItemHeightProperty);
            set => SetValue(ItemHeightProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets the margin around each item.
        /// ZH: 获取或设置每个项目的外边距。
        /// </summary>
        public Thickness ItemMargin
        {
            get => (Thickness)GetValue(ItemMarginProperty);
            set => SetValue(ItemMarginProperty, value);
        }

        /// <summary>
        /// EN: Gets the computed size of each item including its margin.
        /// ZH: 获取包含外边距在内的每个项目的计算尺寸。
        /// </summary>
        public Size ItemSize
        {
            get => (Size)GetValue(ItemSizeProperty);
            private set => SetValue(ItemSizeProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets a value indicating whether content scrolling is enabled.
        /// ZH: 获取或设置是否启用内容滚动。
        /// </summary>
        public bool CanContentScroll
        {
            get => (bool)GetValue(CanContentScrollProperty);
            set => SetValue(CanContentScrollProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets the scroll unit.
        /// ZH: 获取或设置滚动单位。
        /// </summary>
        public ScrollUnit ScrollUnit
        {
            get => (ScrollUnit)GetValue(ScrollUnitProperty);
            set => SetValue(ScrollUnitProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets the orientation.
        /// ZH: 获取或设置方向。
        /// </summary>
        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets a value indicating whether box selection is enabled.
        /// ZH: 获取或设置是否启用框选。
        /// </summary>
        public bool EnableBoxSelection
        {
            get => (bool)GetValue(EnableBoxSelectionProperty);
            set => SetValue(EnableBoxSelectionProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets a value indicating whether drag and drop is enabled.
        /// ZH: 获取或设置是否启用拖放。
        /// </summary>
        public bool EnableDragDrop
        {
            get => (bool)GetValue(EnableDragDropProperty);
            set => SetValue(EnableDragDropProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets a value indicating whether keyboard shortcuts are enabled.
        /// ZH: 获取或设置是否启用键盘快捷键。
        /// </summary>
        public bool EnableKeyboardShortcuts
        {
            get => (bool)GetValue(EnableKeyboardShortcutsProperty);
            set => SetValue(EnableKeyboardShortcutsProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets the drag handler.
        /// ZH: 获取或设置拖动处理程序。
        /// </summary>
        public IDragSource? DragHandler
        {
            get => GetValue(DragHandlerProperty) as IDragSource;
            set => SetValue(DragHandlerProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets the drop handler.
        /// ZH: 获取或设置放置处理程序。
        /// </summary>
        public IDropTarget? DropHandler
        {
            get => GetValue(DropHandlerProperty) as IDropTarget;
            set => SetValue(DropHandlerProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets a value indicating whether items can be dragged.
        /// ZH: 获取或设置项目是否可以拖动。
        /// </summary>
        public bool IsDragSource
        {
            get => (bool)GetValue(IsDragSourceProperty);
            set => SetValue(IsDragSourceProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets a value indicating whether items can be dropped.
        /// ZH: 获取或设置是否可以放置项目。
        /// </summary>
        public bool IsDropTarget
        {
            get => (bool)GetValue(IsDropTargetProperty);
            set => SetValue(IsDropTargetProperty, value);
        }

        /// <summary>
        /// EN: Gets or sets the maximum number of items shown in the drag preview.
        /// ZH: 获取或设置拖动预览中显示的最大项目数。
        /// </summary>
        public int DragPreviewMaxItemsCount
        {
            get => (int)GetValue(DragPreviewMaxItemsCountProperty);
            set => SetValue(DragPreviewMaxItemsCountProperty, value);
        }

        #endregion

        #region Events

        /// <summary>
        /// EN: Occurs when box selection is starting.
        /// ZH: 当框选开始时发生。
        /// </summary>
        public event EventHandler? BoxSelectionStarting;

        /// <summary>
        /// EN: Occurs when the box-selected item set changes.
        /// ZH: 当框选的项目集合发生变化时发生。
        /// </summary>
        public event EventHandler<VirtualizingWrapPanelGridSelectionChangedEventArgs>? SelectionChanged;

        /// <summary>
        /// EN: Occurs when a control-defined keyboard command is requested.
        /// ZH: 当请求控件自身定义的键盘命令时发生。
        /// </summary>
        public event EventHandler<VirtualizingWrapPanelGridKeyboardCommandEventArgs>? KeyboardCommandRequested;

        /// <summary>
        /// EN: Occurs when the inner items scroll viewer position changes.
        /// ZH: 当内部项目滚动查看器的位置发生变化时发生。
        /// </summary>
        public event EventHandler<ScrollChangedEventArgs>? ScrollChanged;

        #endregion

        #region Properties

        /// <summary>
        /// EN: Gets the inner virtualizing items ScrollViewer.
        /// ZH: 获取内部虚拟化项目 ScrollViewer。
        /// </summary>
        /// <remarks>
        /// EN: This property exposes a read-only, UI-thread-only reference to the internal ScrollViewer from the
        /// ItemsControl template. It must not be replaced, wrapped, reparented, or have its layout modified by external
        /// controls. Adding event handlers is allowed, but external controls must not change ScrollViewer layout. Reads of
        /// HorizontalOffset, VerticalOffset, ScrollableHeight, and related members must occur on the UI thread.
        /// </remarks>
        /// <returns>EN: The inner virtualizing items ScrollViewer, or null until the ItemsControl template is loaded. ZH: 内部虚拟化项目 ScrollViewer；当 ItemsControl 模板尚未加载时为空。</returns>
        public ScrollViewer? ItemsScrollViewer => GetTemplateScrollViewer();

        #endregion

        #region Methods

        /// <summary>
        /// EN: Scrolls to the specified item in the wrapped grid.
        /// ZH: 滚动到包装网格中的指定项目。
        /// </summary>
        /// <param name="item">EN: The data item to scroll to. ZH: 要滚动到的数据项目。</param>
        public void ScrollToItem(object item)
        {
            // Index in the items view, so it follows any sorting or filtering on the collection
            // view; items not in the view are ignored.
            int itemIndex = PART_ItemsControl.Items.IndexOf(item);
            if (itemIndex < 0) return;

            // Layout is forced first so the scroll viewer's ViewportWidth reflects the current
            // size, since the row of the item depends on how many tiles fit across.
            PART_ItemsControl.UpdateLayout();

            ScrollViewer? scrollViewer = ItemsScrollViewer;
            if (scrollViewer is null) return;

            double verticalOffset = VirtualizingWrapPanelGridLayoutMath.ComputeVerticalScrollOffset(
                itemIndex,
                scrollViewer.ViewportWidth,
                ItemWidth,
                ItemHeight,
                ItemMargin);

            scrollViewer.ScrollToVerticalOffset(verticalOffset);
        }

        /// <summary>
        /// EN: Clears the current box selection adorner.
        /// ZH: 清除当前的框选装饰器。
        /// </summary>
        public void ClearBoxSelection()
        {
            // Unlike a normal release, this drops the box without raising SelectionChanged.
            RemoveSelectionRectangles();
            _selectionRect = null;
            PART_ItemsControl.ReleaseMouseCapture();
        }

        /// <summary>
        /// EN: Allows the host to forward item mouse-left-up completion to this control's box selection handling.
        /// ZH: 允许宿主将项目鼠标左键抬起事件转发到此控件的框选处理。
        /// </summary>
        /// <param name="e">EN: The original mouse button event arguments. ZH: 原始鼠标按键事件参数。</param>
        public void HandleItemMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Lets item templates that handle the release themselves still end a box selection; it
            // does nothing when no box is active.
            ItemsControl_MouseLeftButtonUp(PART_ItemsControl, e);
        }

        #endregion

        #region Methods

        private static void OnItemLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VirtualizingWrapPanelGrid grid)
            {
                grid.UpdateItemSize();
            }
        }

        /// <summary>
        /// Called from the constructor, on Loaded and whenever width, height or margin change, so
        /// ItemSize always matches the three inputs.
        /// </summary>
        private void UpdateItemSize()
        {
            ItemSize = VirtualizingWrapPanelGridLayoutMath.ComputeItemSize(ItemWidth, ItemHeight, ItemMargin);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateItemSize();
            // Values set before the template parts existed are pushed again here; the property
            // callbacks only copy changes made after that.
            SyncItemsControlBindings();
            ApplyDragDropSettings();
            UpdateOverlayTemplates();
            UpdateOverlayVisibility();
            // Removing before adding keeps a single subscription when the control is loaded again
            // after being unloaded.
            PART_ItemsControl.Loaded -= PART_ItemsControl_OnLoaded;
            PART_ItemsControl.Loaded += PART_ItemsControl_OnLoaded;
            // Attached here and again when the items control loads, because the template
            // ScrollViewer may not exist yet on the first attempt.
            AttachItemsScrollViewerHandler();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            PART_ItemsControl.Loaded -= PART_ItemsControl_OnLoaded;
            // The handler is dropped on unload so the viewer holds no reference to this control
            // while it is out of the tree.
            DetachItemsScrollViewerHandler();
        }

        private void PART_ItemsControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            AttachItemsScrollViewerHandler();
        }

        private void AttachItemsScrollViewerHandler()
        {
            ScrollViewer? scrollViewer = GetTemplateScrollViewer();
            // The same viewer is never subscribed twice; a new viewer from a reapplied template
            // replaces the old one after the old handler is removed.
            if (ReferenceEquals(scrollViewer, _itemsScrollViewer)) return;

            DetachItemsScrollViewerHandler();

            _itemsScrollViewer = scrollViewer;
            if (_itemsScrollViewer is not null)
            {
                _itemsScrollViewer.ScrollChanged += ItemsScrollViewer_OnScrollChanged;
            }
        }

        private void DetachItemsScrollViewerHandler()
        {
            if (_itemsScrollViewer is null) return;

            _itemsScrollViewer.ScrollChanged -= ItemsScrollViewer_OnScrollChanged;
            _itemsScrollViewer = null;
        }

        private void ItemsScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollChanged?.Invoke(this, e);
        }

        private void PART_ItemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The canvas does not size its children, so its height is copied from the items
            // control to give the selection box and hit testing the same area.
            PART_ItemsCanvas.Height = PART_ItemsControl.ActualHeight;
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VirtualizingWrapPanelGrid grid)
            {
                grid.PART_ItemsControl.ItemsSource = e.NewValue as IEnumerable;
            }
        }

        private static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VirtualizingWrapPanelGrid grid)
            {
                grid.PART_ItemsControl.ItemTemplate = e.NewValue as DataTemplate;
            }
        }

        private static void OnOverlayTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VirtualizingWrapPanelGrid grid)
            {
                grid.UpdateOverlayTemplates();
            }
        }

        private static void OnOverlayVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VirtualizingWrapPanelGrid grid)
            {
                grid.UpdateOverlayVisibility();
            }
        }

        private static void OnEnableDragDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VirtualizingWrapPanelGrid grid)
            {
                grid.ApplyDragDropSettings();
            }
        }

        private static void OnDragDropSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VirtualizingWrapPanelGrid grid)
            {
                grid.ApplyDragDropSettings();
            }
        }

        private void SyncItemsControlBindings()
        {
            PART_ItemsControl.ItemsSource = ItemsSource;
            PART_ItemsControl.ItemTemplate = ItemTemplate;
        }

        private void UpdateOverlayTemplates()
        {
            PART_EmptyState.ContentTemplate = EmptyStateTemplate;
            PART_NoFilterResult.ContentTemplate = NoFilterResultTemplate;
        }

        private void UpdateOverlayVisibility()
        {
            PART_EmptyState.Visibility = ShowEmptyState ? Visibility.Visible : Visibility.Collapsed;
            PART_NoFilterResult.Visibility = ShowNoFilterResult ? Visibility.Visible : Visibility.Collapsed;
            bool showItems = !ShowEmptyState && !ShowNoFilterResult;
            // The item area is shown only when neither overlay is visible; both overlays can be
            // visible at once when both flags are true.
            PART_ItemsCanvas.Visibility = showItems ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ApplyDragDropSettings()
        {
            // When drag and drop is on, every setting is applied together so that a change to any
            // one of them reapplies the full set.
            if (EnableDragDrop)
            {
                DragDrop.SetDragHandler(PART_ItemsControl, DragHandler);
                DragDrop.SetDropHandler(PART_ItemsControl, DropHandler);
                DragDrop.SetIsDragSource(PART_ItemsControl, IsDragSource);
                DragDrop.SetIsDropTarget(PART_ItemsControl, IsDropTarget);
                DragDrop.SetDragPreviewMaxItemsCount(PART_ItemsControl, DragPreviewMaxItemsCount);
                DragDrop.SetUseDefaultDragAdorner(PART_ItemsControl, true);
                return;
            }

            // When disabled, only the source and target flags are turned off; the handlers and
            // preview count stay attached and return when it is enabled again.
            DragDrop.SetIsDragSource(PART_ItemsControl, false);
            DragDrop.SetIsDropTarget(PART_ItemsControl, false);
        }

        private ScrollViewer? GetTemplateScrollViewer()
        {
            // Looks up the part by name in the items control template; it returns null until the
            // template has been applied.
            return PART_ItemsControl.Template?.FindName("PART_ScrollViewer", PART_ItemsControl) as ScrollViewer;
        }

        private void ItemsControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!EnableBoxSelection || e.LeftButton != MouseButtonState.Pressed || _selectionRect is null)
                return;

            var mouse = e.GetPosition(PART_ItemsCanvas);
            double x = Math.Min(_startPoint.X, mouse.X);
            double y = Math.Min(_startPoint.Y, mouse.Y);
            double width = Math.Abs(mouse.X - _startPoint.X);
            double height = Math.Abs(mouse.Y - _startPoint.Y);

            // The box is clamped to the canvas's top-left corner; the part dragged past the edge
            // is subtracted from the size so the far edge stays under the pointer. Example: start
            // x 50, pointer x -20 gives x -20, width 70, clamped to x 0, width 50.
            if (x < 0)
            {
                width += x;
                x = 0;
            }
            if (y < 0)
            {
                height += y;
                y = 0;
            }

            Canvas.SetLeft(_selectionRect, x);
            Canvas.SetTop(_selectionRect, y);
            _selectionRect.Width = width;
            _selectionRect.Height = height;
            // Focus moves to the items control while dragging so the Ctrl+A and Delete handlers
            // receive keys after a box selection.
            PART_ItemsControl.Focus();
        }

        private void ItemsControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!EnableBoxSelection) return;
            // A box already in progress is not restarted; the preview handler and the bubbling
            // handler can both reach this method for one press.
            if (_selectionRect is not null) return;

            ScrollViewer? templateScrollViewer = GetTemplateScrollViewer();
            if (templateScrollViewer is not null)
            {
                Point mouse = e.GetPosition(templateScrollViewer);
                // Presses on the vertical scroll bar are left unhandled and start no box, so
                // dragging the thumb still scrolls instead of drawing a selection.
                if (VirtualizingWrapPanelGridLayoutMath.IsPointOnVerticalScrollBar(
                    templateScrollViewer.ActualWidth,
                    templateScrollViewer.ActualHeight,
                    mouse.X,
                    mouse.Y))
                {
                    e.Handled = false;
                    return;
                }
            }

            BoxSelectionStarting?.Invoke(this, EventArgs.Empty);
            // The press position relative to this control is kept so that the mouse-up position
            // can be compared with it to tell a click from a drag.
            _currentMousePosition = e.GetPosition(this);
            _startPoint = e.GetPosition(PART_ItemsCanvas);
            _selectionRect = new Rectangle
            {
                Stroke = GetSelectionBrush(false),
                StrokeThickness = 1,
                Fill = GetSelectionBrush(true)
            };
            PART_ItemsCanvas.Children.Add(_selectionRect);
            // Capture keeps MouseMove and MouseLeftButtonUp arriving while the pointer leaves the
            // control; without it the box could be left on the canvas with no release.
            PART_ItemsControl.CaptureMouse();
        }

        private void ItemsControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!EnableBoxSelection) return;

            Point mousePosition = e.GetPosition(PART_ItemsControl);
            // Presses that land on an item's root ToggleButton are left alone so the item keeps
            // its own click and drag-drop handling; any other press is marked handled here and
            // starts box selection directly, because the item container would otherwise swallow
            // the bubbling MouseLeftButtonDown.
            if (IsHitOnAnyItem(mousePosition))
            {
                return;
            }

            e.Handled = true;
            ItemsControl_MouseLeftButtonDown(sender, e);
        }

        /// <summary>
        /// Lookup order is the control-specific brush, then the theme brush, then a built-in light
        /// blue, with the fill being a mostly transparent version of the stroke colour.
        /// </summary>
        private Brush GetSelectionBrush(bool isFill)
        {
            const string strokeResourceKey = "Toolkit.VirtualizingWrapPanelGrid.SelectionStrokeBrush";
            const string fillResourceKey = "Toolkit.VirtualizingWrapPanelGrid.SelectionFillBrush";
            string resourceKey = isFill ? fillResourceKey : strokeResourceKey;

            if (TryFindResource(resourceKey) is Brush brush)
            {
                return brush;
            }

            string themeResourceKey = isFill ? "Toolkit.ThemeColor8" : "Toolkit.ThemeColor5";
            if (TryFindResource(themeResourceKey) is Brush themeBrush)
            {
                return themeBrush;
            }

            return isFill
                ? new SolidColorBrush(Color.FromArgb(26, 154, 196, 254))
                : new SolidColorBrush(Color.FromRgb(154, 196, 254));
        }

        private bool IsHitOnAnyItem(Point point)
        {
            var hitResult = VisualTreeHelper.HitTest(PART_ItemsControl, point);
            var hitObject = hitResult?.VisualHit;
            if (hitObject is null) return false;

            DependencyObject? node = hitObject;
            // Walks up from the hit visual and stops at the items control, so elements outside the
            // items host are never treated as items.
            while (node is not null && node != PART_ItemsControl)
            {
                if (IsItemTemplateRootToggle(node))
                {
                    return true;
                }

                node = VisualTreeHelper.GetParent(node);
            }

            return false;
        }

        private bool IsItemTemplateRootToggle(DependencyObject node)
        {
            // An item counts only when the hit chain passes through a ToggleButton whose visual
            // parent is a ContentPresenter that the generator maps to a data item; other
            // ToggleButtons inside templates do not block box selection.
            if (node is not ToggleButton) return false;
            if (VisualTreeHelper.GetParent(node) is not ContentPresenter contentPresenter) return false;

            return PART_ItemsControl.ItemContainerGenerator.ItemFromContainer(contentPresenter) != DependencyProperty.UnsetValue;
        }

        private void ItemsControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!EnableBoxSelection || _selectionRect is null) return;

            // Capture is released before the selection is computed so that handlers of
            // SelectionChanged are not running while the mouse is still captured.
            PART_ItemsControl.ReleaseMouseCapture();
            CompleteBoxSelection(e.GetPosition(this));
            // Every Rectangle on the canvas is removed, not only the current one, so stray boxes
            // left by an interrupted gesture are cleared too.
            RemoveSelectionRectangles();
            _selectionRect = null;
        }

        private void CompleteBoxSelection(Point lastMousePosition)
        {
            if (_selectionRect is null) return;

            Rect adornerBounds = new Rect(
                BoxSelectionHorizontalInset,
                BoxSelectionVerticalInset,
                Math.Max(0, _selectionRect.RenderSize.Width - BoxSelectionHorizontalInset * 2),
                Math.Max(0, _selectionRect.RenderSize.Height - BoxSelectionVerticalInset * 2));

            var selectionBounds = _selectionRect.TransformToAncestor(this).TransformBounds(adornerBounds);
            var selectedItems = new List<object>();
            for (int i = 0; i < PART_ItemsControl.Items.Count; i++)
            {
                // Only realized containers are tested; ContainerFromIndex returns null for items
                // virtualized out of view, so items scrolled off screen are never selected even if
                // the box covered them before scrolling.
                if (PART_ItemsControl.ItemContainerGenerator.ContainerFromIndex(i) is UIElement itemContainer)
                {
                    var itemBounds = itemContainer.TransformToAncestor(this).TransformBounds(
                        new Rect(0, 0, itemContainer.RenderSize.Width, itemContainer.RenderSize.Height));
                    if (selectionBounds.IntersectsWith(itemBounds))
                    {
                        object item = PART_ItemsControl.Items[i];
                        if (item is not null)
                        {
                            selectedItems.Add(item);
                        }

                        // When the button comes up where it went down (a click with no drag), only
                        // the first intersecting container is collected and the loop stops, so a
                        // plain click selects at most one item.
                        if (lastMousePosition == _currentMousePosition) break;
                    }
                }
            }

            // Raised on every completed box gesture, even when nothing intersects, so hosts
            // receive an empty list and can clear their selection.
            SelectionChanged?.Invoke(this, new VirtualizingWrapPanelGridSelectionChangedEventArgs(selectedItems));
        }

        private void RemoveSelectionRectangles()
        {
            // The list is copied first because removing children while enumerating the Children
            // collection would invalidate the enumerator.
            var rects = PART_ItemsCanvas.Children.OfType<Rectangle>().ToList();
            foreach (var rect in rects)
            {
                PART_ItemsCanvas.Children.Remove(rect);
            }
        }

        private void ItemsControl_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!EnableKeyboardShortcuts) return;

            // Ctrl+A only matches when Control is the sole modifier; Delete matches with any
            // modifiers. Both are marked handled even when no host listens.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                KeyboardCommandRequested?.Invoke(
                    this,
                    new VirtualizingWrapPanelGridKeyboardCommandEventArgs(VirtualizingWrapPanelGridKeyboardCommand.SelectAll, e));
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                KeyboardCommandRequested?.Invoke(
                    this,
                    new VirtualizingWrapPanelGridKeyboardCommandEventArgs(VirtualizingWrapPanelGridKeyboardCommand.Delete, e));
                e.Handled = true;
            }
        }

        #endregion

        #region Fields

        private const int BoxSelectionHorizontalInset = 10;
        private const int BoxSelectionVerticalInset = 5;

        private Point _startPoint;
        private Rectangle? _selectionRect;
        private Point _currentMousePosition;
        private ScrollViewer? _itemsScrollViewer;

        #endregion
    }
}
