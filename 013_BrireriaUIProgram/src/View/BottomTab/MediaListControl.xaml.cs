/*
 * Hosts the media grid and connects it to MediaListControlViewModel. The constructor installs a
 * TabItemDragHandler, and ProgramWidth and ProgramHeight are forwarded to it as integers whenever
 * they change, or explicitly through UpdateProgramSize. Loaded refreshes the list, gives the view
 * model a scroll callback and subscribes to the "RefreshMediaList" message, which Unloaded
 * unsubscribes. Grid selection, keyboard and context menu events are forwarded to view model
 * methods and commands.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Base.MessageCenter;
using Config;
using GongSolutions.Wpf.DragDrop;
using Brireria.UI.Common.Component.Buttons;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.ViewModel.BottomTab;
using WPF.UI.Toolkit.Controls.ItemsControls;

namespace Brireria.UI.Program.View.BottomTab;

public partial class MediaListControl : FileDragUserControl
{
    public static readonly DependencyProperty DragHandlerProperty =
        DependencyProperty.Register(nameof(DragHandler), typeof(IDragSource), typeof(MediaListControl));


    public static readonly DependencyProperty DropHandlerProperty =
        DependencyProperty.Register(nameof(DropHandler), typeof(IDropTarget), typeof(MediaListControl));


    public static readonly DependencyProperty ImportCommandProperty =
        DependencyProperty.Register(nameof(ImportCommand), typeof(ICommand), typeof(MediaListControl),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty ImportClickTextProperty =
        DependencyProperty.Register(nameof(ImportClickText), typeof(string), typeof(MediaListControl));

    public static readonly DependencyProperty ImportClickBeforeTextProperty =
        DependencyProperty.Register(nameof(ImportClickBeforeText), typeof(string), typeof(MediaListControl));

    public static readonly DependencyProperty ImportClickAlterTextProperty =
        DependencyProperty.Register(nameof(ImportClickAlterText), typeof(string), typeof(MediaListControl));

    /// <summary>
    /// The default of 100.0 does not raise the changed callback, so the drag handler only sees the
    /// default after UpdateProgramSize pushes it.
    /// </summary>
    public static readonly DependencyProperty ProgramWidthProperty =
        DependencyProperty.Register(
            nameof(ProgramWidth),
            typeof(double),
            typeof(MediaListControl),
            new PropertyMetadata(100.0, OnProgramWidthPropertyChanged)
        );

    public static readonly DependencyProperty ProgramHeightProperty =
        DependencyProperty.Register("ProgramHeight", typeof(double),
            typeof(MediaListControl),
            new PropertyMetadata(100.0, OnProgramHeightPropertyChanged));


    public MediaListControl()
    {
        InitializeComponent();
        // The size callbacks and UpdateProgramSize only reach the handler while DragHandler is a
        // TabItemDragHandler. If it is replaced by another IDragSource, size updates are silently
        // skipped.
        DragHandler = new TabItemDragHandler();
    }

    // 添加 DragHandler 的属性包装器
    public IDragSource DragHandler
    {
        get { return GetValue(DragHandlerProperty) as IDragSource; }
        set { SetValue(DragHandlerProperty, value); }
    }

    public IDropTarget DropHandler
    {
        get { return GetValue(DropHandlerProperty) as IDropTarget; }
        set { SetValue(DropHandlerProperty, value); }
    }

    public ICommand ImportCommand
    {
        get { return GetValue(ImportCommandProperty) as ICommand; }
        set { SetValue(ImportCommandProperty, value); }
    }

    public string ImportClickText
    {
        get { return (string)GetValue(ImportClickTextProperty); }
        set { SetValue(ImportClickTextProperty, value); }
    }

    public string ImportClickBeforeText
    {
        get { return (string)GetValue(ImportClickBeforeTextProperty); }
        set { SetValue(ImportClickBeforeTextProperty, value); }
    }

    public string ImportClickAlterText
    {
        get { return (string)GetValue(ImportClickAlterTextProperty); }
        set { SetValue(ImportClickAlterTextProperty, value); }
    }


    // 用于获取和设置节目宽度的属性
    public double ProgramWidth
    {
        get => (double)GetValue(ProgramWidthProperty);
        set => SetValue(ProgramWidthProperty, value);
    }

    // 当节目宽度属性值改变时调用的回调方法
    private static void OnProgramWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MediaListControl control)
        {
            // The `as` cast yields null for a different handler type, and that case is skipped.
            var dragHandler = control.DragHandler as TabItemDragHandler;
            if (dragHandler != null)
            {
                if (e.NewValue is double width)
                    dragHandler.ProgramWidth = (int)width;
            }
        }
    }

    // 当节目高度属性值改变时调用的回调方法
    private static void OnProgramHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MediaListControl control)
        {
            var dragHandler = control.DragHandler as TabItemDragHandler;
            if (dragHandler != null)
            {
                if (e.NewValue is double height)
                    dragHandler.ProgramHeight = (int)height;
            }
        }
    }

    // 用于获取和设置节目高度的属性
    public double ProgramHeight
    {
        get => (double)GetValue(ProgramHeightProperty);
        set => SetValue(ProgramHeightProperty, value);
    }

    private void MediaListControl_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is MediaListControlViewModel model)
        {
            // Loaded can fire more than once, so the list is refreshed each time. The callback is
            // assigned rather than added, so it replaces any earlier one.
            model.OnRefreshList();
            // 添加滚动回调
            model.OnScrollToSelectedItem = ScrollToSelectedItem;
        }

        // 订阅刷新媒体列表消息
        MessageCenter.Instance.Subscribe("RefreshMediaList", OnRefreshMediaListEvent);
    }

    /// <summary>
    /// 手动更新节目尺寸，通知拖放处理器
    /// </summary>
    public void UpdateProgramSize()
    {
        // 通知拖放处理器尺寸发生变化
        var dragHandler = DragHandler as TabItemDragHandler;
        if (dragHandler != null)
        {
            // Both values are pushed together regardless of whether they changed. This also
            // delivers the 100.0 defaults that the changed callbacks never send.
            dragHandler.ProgramWidth = (int)this.ProgramWidth;
            dragHandler.ProgramHeight = (int)this.ProgramHeight;
        }
    }

    /// <summary>
    /// 当拖动选择框开始时调用的方法
    /// </summary>
    /// <param name="sender">事件源</param>
    /// <param name="e">事件参数</param>
    private void MediaGrid_OnBoxSelectionStarting(object? sender, EventArgs e)
    {
        if (DataContext is MediaListControlViewModel model)
        {
            // Runs before the rubber-band selection begins, so the view model's check state is set
            // up before SetFileItemValue receives the box-selected items.
            model.InitFileItemChecked();
        }
    }

    /// <summary>
    /// 当选中项改变时调用的方法
    /// </summary>
    /// <param name="sender">事件源</param>
    /// <param name="e">事件参数</param>
    private void MediaGrid_OnSelectionChanged(object sender, VirtualizingWrapPanelGridSelectionChangedEventArgs e)
    {
        if (DataContext is MediaListControlViewModel model)
        {
            // 将新选中的媒体元素赋值给模型中的FileItem集合
            var result = e.SelectedItems.OfType<AbsDragWidgetItem>().ToList();
            model.SetFileItemValue(result);
        }
    }

    /// <summary>
    /// 当用户请求按键命令时调用的方法
    /// </summary>
    /// <param name="sender">事件源</param>
    /// <param name="e">事件参数</param>
    private void MediaGrid_OnKeyboardCommandRequested(object? sender, VirtualizingWrapPanelGridKeyboardCommandEventArgs e)
    {
        if (DataContext is not MediaListControlViewModel model)
        {
            return;
        }

        // 处理全选命令
        if (e.Command == VirtualizingWrapPanelGridKeyboardCommand.SelectAll)
        {
            model.SelectAll();
        }
        // 处理删除键命令
        else if (e.Command == VirtualizingWrapPanelGridKeyboardCommand.Delete)
        {
            model.DeleteKey();
        }
    }

    /// <summary>
    /// 媒体素材项左键抬起时的方法 解决拖拽左键点击后取消选中的bug
    /// </summary>
    /// <param name="sender">事件源</param>
    /// <param name="e">事件参数</param>
    private void MediaItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // The grid decides on mouse-up whether the press was a click or the end of a drag.
        mediaGrid.HandleItemMouseLeftButtonUp(e);
    }

    /// <summary>
    /// 删除素材右键菜单的点击事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DeleteMedium_Click(object sender, RoutedEventArgs e)
    {
        // 获取点击的菜单项
        var menuItem = sender as MenuItem;
        if (menuItem == null)
            return;

        // 获取右键菜单绑定的素材数据
        var mediumData = menuItem.DataContext;
        if (mediumData != null && DataContext is MediaListControlViewModel viewModel)
        {
            // 调用删除命令
            viewModel.DeleteItemCommand.Execute(mediumData);
        }
    }

    private void MediaListControl_OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Pairs with the Subscribe in Loaded, so a control that has been unloaded no longer
        // refreshes on the message.
        MessageCenter.Instance.Unsubscribe("RefreshMediaList", OnRefreshMediaListEvent);
    }

    private void OnRefreshMediaListEvent(object? sender, MessageEventArgs e)
    {
        // Refreshes only while the DataContext is the expected view model. Otherwise the message
        // is ignored.
        if (DataContext is MediaListControlViewModel model)
        {
            model.OnRefreshList();
        }
    }
    /// <summary>
    /// 滚动到选中项的方法
    /// </summary>
    public void ScrollToSelectedItem()
    {
        if (DataContext is not MediaListControlViewModel viewModel || viewModel.MediaItems == null)
        {
            return;
        }

        // 获取选中的项
        var selectedItem = viewModel.MediaItems.FirstOrDefault(item => item.IsChecked);
        if (selectedItem != null)
        {
            // 使用 mediaGrid 的公共方法滚动到选中项
            mediaGrid.ScrollToItem(selectedItem);
        }
    }
}
