/*
 * Builds the view model with a callback that navigates the right frame, and turns tree mouse,
 * selection and context-menu events into commands on the view model's current device list. Plain
 * selection goes through ItemSelectedCommand, and Ctrl+click toggles multi-selection. In
 * multi-select mode a plain press is remembered in _pressedItem, so the selection change it causes
 * can be held back. If the button is released on that same item, the press becomes a single
 * selection on release.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Brireria.Bll.Model.Device;
using Main.ViewModel;

namespace Main.View
{
    /// <summary>
    /// 主页：左侧屏幕列表，右侧按选中项显示的页面
    /// </summary>
    public partial class MainPage
    {
        private readonly MainPageViewModel _viewModel;

        /// <summary>
        /// 多选中普通按下的树节点（松开时若未拖动则单选它）
        /// </summary>
        private TreeItemModel? _pressedItem;

        public MainPage()
        {
            InitializeComponent();
            // The view model picks the page, and it reaches the right frame through this callback.
            _viewModel = new MainPageViewModel(page => RightFrame.Navigate(page));
            DataContext = _viewModel;
        }

        private void MainPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            _viewModel.OnLoaded();
        }

        private void MainPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            _viewModel.OnUnLoad();
        }

        /// <summary>
        /// 树的选中项交给当前屏幕列表，列表再通过 MainPageSelectionChanged 通知本页导航
        /// </summary>
        private void DeviceTree_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // 多选中按下的是已选设备：松开时再按单选处理，按住拖动则整批拖动
            if (e.NewValue is TreeDeviceItemModel { IsMultiSelected: true } && ReferenceEquals(e.NewValue, _pressedItem))
            {
                return;
            }
            _viewModel.CurDeviceListViewModel?.ItemSelectedCommand.Execute(e.NewValue);
        }

        /// <summary>
        /// Ctrl+点击设备：加入或移出多选（ItemMultiSelectCommand），树本身的选中不变；多选中普通按下的项记下，松开时处理
        /// </summary>
        private void DeviceTree_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var list = _viewModel.CurDeviceListViewModel;
            var item = TreeItemFromSource(e.OriginalSource);
            // Cleared on every press, so an item from an earlier gesture never carries into this
            // one.
            _pressedItem = null;
            if (list == null || item == null)
            {
                return;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && item is TreeDeviceItemModel device)
            {
                list.ItemMultiSelectCommand.Execute(device);
                e.Handled = true;
                return;
            }
            // Outside multi-select mode nothing is remembered, and the press selects through the
            // tree as usual.
            if (list.IsMultiSelectMode)
            {
                _pressedItem = item;
            }
        }

        /// <summary>
        /// 多选中普通点击（未拖动）一项：回到只选这一项
        /// </summary>
        private void DeviceTree_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var list = _viewModel.CurDeviceListViewModel;
            // The release must land on the pressed node. Releasing elsewhere, for example after
            // dragging onto another item, keeps the multi-selection.
            if (list != null && list.IsMultiSelectMode && _pressedItem != null && ReferenceEquals(_pressedItem, TreeItemFromSource(e.OriginalSource)))
            {
                list.ItemSelectedCommand.Execute(_pressedItem);
            }
            _pressedItem = null;
        }

        /// <summary>
        /// Walks up from the clicked element to its TreeViewItem and returns that item's data. It
        /// returns null for blank tree space, or when the data is not a TreeItemModel.
        /// </summary>
        private static TreeItemModel? TreeItemFromSource(object source)
        {
            DependencyObject? element = source as DependencyObject;
            while (element != null && element is not TreeViewItem)
            {
                // Non-visual elements, such as text runs inside a TextBlock, are stepped through
                // with the logical tree instead of the visual one.
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return (element as TreeViewItem)?.DataContext as TreeItemModel;
        }

        /// <summary>
        /// 右键：当前屏幕列表按右键的节点生成菜单（TreeView.ContextMenu 绑定 DeviceContextItems）；空白处不弹菜单
        /// </summary>
        private void DeviceTree_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var tree = (TreeView)sender;
            DependencyObject? element = e.OriginalSource as DependencyObject;
            while (element != null && element is not TreeViewItem)
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            var list = _viewModel.CurDeviceListViewModel;
            if (list == null || (element as TreeViewItem)?.DataContext is not TreeItemModel item)
            {
                e.Handled = true;
                return;
            }
            // Recorded before the command runs, because the command may give the tree its first
            // ContextMenu through the binding.
            bool hadMenu = tree.ContextMenu != null;
            list.ContextMenuOpeningCommand.Execute(item);
            if (!hadMenu && tree.ContextMenu != null)
            {
                // WPF looks for the menu before this handler runs; the first menu is opened here
                e.Handled = true;
                tree.ContextMenu.PlacementTarget = tree;
                tree.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// 分组重命名框出现时取得焦点并全选
        /// </summary>
        private void GroupNameBox_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var box = (TextBox)sender;
            if (box.IsVisible)
            {
                // Queued instead of run here, so focus and select-all happen after the visibility
                // change has been processed.
                box.Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
                {
                    box.Focus();
                    box.SelectAll();
                });
            }
        }

        private void GroupNameBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus and pressing Enter both finish the rename, passing the group item bound
            // to the box.
            _viewModel.CurDeviceListViewModel?.GroupRenameCompletedCommand.Execute(((TextBox)sender).DataContext);
        }

        private void GroupNameBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _viewModel.CurDeviceListViewModel?.GroupRenameCompletedCommand.Execute(((TextBox)sender).DataContext);
            }
        }
    }
}
