/*
 * A device-list view model for demo mode that adds group creation, a virtual-device add and edit
 * dialog, a log-download shortcut and a confirmed batch delete to the shared device list. The
 * context menu builders bind their items to the three commands made in the constructor. Edit and
 * add both open AddVirtualDeviceWindow as a modal dialog, with null meaning a new device. Batch
 * delete ignores its command argument: it snapshots the current selection, asks for confirmation
 * and only deletes in the confirm callback. LoadForWorkModelSwitch clears the selection and
 * restarts the list service, whose callback selects the first online device when nothing is
 * selected.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Base.FrameRouter.Service;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.View.Demo;
using Brireria.UI.Device.ViewModel.List;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static Brireria.Bll.Device.DeviceListService;

namespace Brireria.UI.Device.ViewModel.list
{
    /// <summary>
    /// DemoDeviceListViewModel
    /// </summary>
    public class DemoDeviceListViewModel : AbsDeviceListViewModel
    {
        /// <summary>
        /// 编辑选择设备
        /// </summary>
        public DelegateCommand<TreeDeviceItemModel?> DeviceEditCommand { get; }

        /// <summary>
        /// 删除选择设备
        /// </summary>
        public DelegateCommand<object> DemoBatchDeleteOfflineCommand { get; }

        /// <summary>
        /// 选中设备启动日志下载
        /// </summary>
        public DelegateCommand<TreeDeviceItemModel?> DeviceLogDownLoadCommand { get; }

        public DemoDeviceListViewModel()
        {
            // 选中设备点击编辑功能指令
            DeviceEditCommand = new DelegateCommand<TreeDeviceItemModel?>(OnEditDeviceAction);

            // 选中设备点击批量删除功能指令
            DemoBatchDeleteOfflineCommand = new DelegateCommand<object>(OnDemoBatchDeleteOffline, (args) => true);

            DeviceLogDownLoadCommand = new DelegateCommand<TreeDeviceItemModel?>(
            OnDeviceLogDownLoadAction, args => true);

        }

        /// <summary>
        /// 加载数据
        /// </summary>
        public override void LoadForWorkModelSwitch()
        {
            // 让设备页其他值隐藏
            OnItemSelected(null);
            // 展示默认tips
            SelectedTreeItemModel = null;
            // Both flags are set before Init so that results reported through the callback find
            // the list in search mode, with no default selection applied.
            IsSetDefaultSelectDevice = false;
            IsSearching = true;
            _deviceListService.Init(true, new DeviceListService.TreeViewItemChangeCallback(
                (res) =>
                {
                    // Results are applied first, so the tree already holds the new devices when
                    // the auto-selection below looks for an online one.
                    SearchDevicesHandle(res);
					
                    //判断当前是否有选中设备，若没有则查找第一台在线设备
                    if (SelectedTreeItemModel == null)
                    {
                        // This only runs while nothing is selected, so a device the user has
                        // already picked is not replaced.
                        FirstSelectOnlineDevice();
                    }
                }));
        }

        protected override void OnAddGroup()
        {
            // Top-level groups pass "Root" as the parent key, while subgroups pass the parent
            // group's Id, so names are generated per parent.
            var groupName = DeviceListService.GetMaxName(GroupType.Standard, $"Root");
            NLogHelper.LogInfo("添加分组，名称：" + groupName);
            AddGroup(this.TreeViewItems, groupName, GroupType.Standard);
        }

        protected override void OnAddSubGroup(TreeGroupItemModel group)
        {

            var groupName = DeviceListService.GetMaxName(GroupType.Standard, group.Id);
            NLogHelper.LogInfo("添加子分组，名称：" + groupName);
            AddGroup(group, groupName, GroupType.Standard);
        }

        protected override bool OnCheckGroupNameExists(TreeItemModel? deviceGroup)
        {
            return DeviceListService.CheckGroupNameExists(deviceGroup);
        }

        //官方演示模式下，生成设备上下文菜单项代码
        protected override void CreateDeviceContextMenu(TreeDeviceItemModel itemModel)
        {
            // A new menu is built on each call and replaces DeviceContextItems, so items from an
            // earlier right-click do not build up.
            ContextMenu menu = new ContextMenu()
            {
                Style = ResourceDictionaryManager.GetResourceObj<Style>("DefaultContextMenu")
            };

            var editDevice = CreateTopMenuItem(ResourceDictionaryManager.GetResource("Control_EditOne"),
                this.DeviceEditCommand, itemModel, "RightItemEditDrawingImage", "TextColor1");
            menu.Items.Add(editDevice);
            var downloadDeviceLog = CreateTopMenuItem(ResourceDictionaryManager.GetResource("Debugging_showdebuglog"),
                this.DeviceLogDownLoadCommand, itemModel, "RightItemDownLoadDrawingImage", "TextColor1");
            menu.Items.Add(downloadDeviceLog);
            // The item model is passed as the parameter, but OnDemoBatchDeleteOffline ignores it
            // and deletes the current selection snapshot instead.
            var deleteDevice = CreateTopMenuItem(ResourceDictionaryManager.GetResource("Device_RightItemDelete"),
                this.DemoBatchDeleteOfflineCommand, itemModel, "RightItemDeleteDrawingImage", "ErrorTextColor");
            menu.Items.Add(deleteDevice);
            DeviceContextItems = menu;
        }
        /// <summary>
        /// 右键日志下载
        /// </summary>
        private void OnDeviceLogDownLoadAction(TreeDeviceItemModel? itemModel)
        {
            // The device only shows up in this log line. The navigation below is the same for any
            // device, and a null itemModel just logs an empty name.
            NLogHelper.LogDebug("演示模式右键启动日志下载,设备:" + itemModel?.DeviceModel?.AliasName);
            var router = RouterManager.Instance.MainBasePageRouter;
            // If there is no router, the null-conditional makes the click do nothing. Otherwise
            // the flag is passed to the debugging page under the key ResetToLogFileTab.
            router?.NavigateTo(MainBasePageRouterName.DebuggingPage, new Dictionary<string, object>
            {
                ["ResetToLogFileTab"] = true
            });
        }
        private void OnEditDeviceAction(TreeDeviceItemModel? obj)
        {
            // A null obj passes a null DeviceModel, which is the same argument the add path uses.
            AddVirtualDeviceWindow window = new AddVirtualDeviceWindow(obj?.DeviceModel)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // ShowDialog blocks until the window closes, and its result is not checked.
            window.ShowDialog();
        }

        //官方演示模式可以使用添加设备入口
        protected override void OnAddDeviceAction()
        {
            AddVirtualDeviceWindow window = new AddVirtualDeviceWindow(null)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.ShowDialog();
        }

        //官方演示模式下，生成分组上下文菜单项代码（用于批量删除的上下文菜单）
        protected override void CreateBatchContextMenu()
        {
            ContextMenu menu = new ContextMenu()
            {
                Style = ResourceDictionaryManager.GetResourceObj<Style>("DefaultContextMenu"),
                BorderBrush = ResourceDictionaryManager.GetResourceObj<Brush>("DefaultBorderBrush")
            };

            // If the resource lookup returns null, the fixed label is used, and the parameter is
            // null because the batch menu has no single target item.
            var deleteDevice = CreateTopMenuItem(
                ResourceDictionaryManager.GetResource("Device_RightItemDelete") ?? "删除",
                this.DemoBatchDeleteOfflineCommand, null, "RightItemDeleteDrawingImage", "TextColor1");
            menu.Items.Add(deleteDevice);
            DeviceContextItems = menu;
        }

        /// <summary>
        /// 演示模式批量删除设备
        /// </summary>
        /// <param name="obj">批量删除参数（忽略）</param>
        private void OnDemoBatchDeleteOffline(object obj)
        {
            // The snapshot is taken before the dialog opens, so selection changes made while it is
            // shown don't change what the confirmation deletes.
            var selectedDevices = GetSelectedDevicesSnapshot();
            if (selectedDevices.Count == 0)
            {
                NLogHelper.LogDebug("批量删除离线设备：没有选中的设备");
                return;
            }
            var messageBox = new DialogWindow(true);
            // The direct cast throws InvalidCastException if the dialog's DataContext is not a
            // DialogBoxViewModel.
            var ctx = (DialogBoxViewModel)messageBox.DataContext;
            ctx.SetDialogType(Common.Enum.DialogType.WarnConfirm);
            ctx.Content = ResourceDictionaryManager.GetResource("Device_RightItemDeleteTipTitle");
            ctx.ContentTip = "";
            ctx.TipsVisibility = Visibility.Collapsed;
            ctx.RightButtomText = ResourceDictionaryManager.GetResource("Device_RightItemDeleteButton");
            ctx.IsShowMuti = false;
            // Deletion only runs from this callback, so cancelling the dialog leaves the devices
            // untouched.
            ctx.ConfirmCallback = () =>
            {
                NLogHelper.LogInfo($"Demo批量删除所选设备：选中 {selectedDevices.Count} 个设备");
                OnBatchDeleteOfflineImpl(selectedDevices, null);
            };
            // Show is not modal, so this method returns before the user answers and the delete
            // happens later in the callback.
            messageBox.Show();
        }
    }
}
