/*
 * Code-behind for the operation log control that toggles top menu items and copies the selected
 * tab index into the nested view model.
 */
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Common.Component.Menus;
using Brireria.UI.MonitorControl.ViewModel.DeviceOperationLog;
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.DeviceOperationLog
{
    /// <summary>
    /// DeviceOperationLogControlView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceOperationLogControlView : LifecycleUserControl
    {
        public DeviceOperationLogControlView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Flips both IsChecked and IsSubmenuOpen, then forces the item unchecked whenever the
        /// submenu ends up closed. For example, a closed and unchecked item becomes open and
        /// checked; a click on an open and checked item turns both off.
        /// </summary>
        private void MenuItemType_Click(object sender, RoutedEventArgs e)
        {
            if (sender is TopMenuItem topMenuItem)
            {
                if (topMenuItem is not null)
                {
                    topMenuItem.IsChecked = !topMenuItem.IsChecked;
                    topMenuItem.IsSubmenuOpen = !topMenuItem.IsSubmenuOpen;
                    if (!topMenuItem.IsSubmenuOpen) topMenuItem.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Writes the tab's SelectedIndex to viewModel.ViewModel.SelectedTabIndex only when the two
        /// differ, so repeated events with the same index leave the property untouched.
        /// </summary>
        private void DeviceTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is DeviceOperationLogViewModel viewModel)
            {
                // 使用 sender 作为 TabControl 获取选中的索引
                if (sender is TabControl tabControl)
                {
                    int newIndex = tabControl.SelectedIndex;

                    // 如果新索引不等于当前的 SelectedTabIndex，则更新
                    if (viewModel.ViewModel.SelectedTabIndex != newIndex)
                    {
                        viewModel.ViewModel.SelectedTabIndex = newIndex;
                    }
                }
            }
        }
    }
}
