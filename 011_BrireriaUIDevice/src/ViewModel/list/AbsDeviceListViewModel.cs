/*
 * Shared base for device tree lists. A tree reported by the device list service is posted to the
 * UI thread, counted by status, filtered and, until a default was found, given a default
 * selection. Selection goes through OnItemSelected and OnItemMultiSelected, which keep
 * SelectedTreeItemModel, SelectedDevices and each node's flags in step before notifying.
 * Right-click builds a menu per node kind, with device menus and add actions left to subclasses.
 * Deletion confirms in a dialog, removes devices through the service, then refreshes selection,
 * counts and filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Base.MessageCenter;
using Config;
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.Models;
using Brireria.UI.MonitorControl.Helper;

namespace Brireria.UI.Device.ViewModel.List
{
    /// <summary>
    /// 设备列表（普通模式与演示模式）的共同部分：设备树、选中与多选、统计、筛选、分组、右键菜单与删除。
    /// 选中变化通过 MainPageSelectionChanged 交给主页，并以 "SelectDeviceTreeItem" 消息发给其它页面。
    /// </summary>
    public abstract class AbsDeviceListViewModel : ViewModelBase
    {
        /// <summary>
        /// 设备筛选类型
        /// </summary>
        public enum DeviceFilterType
        {
            All,
            Online,
            Offline
        }

        /// <summary>
        /// 选中变化：单选时 SelectedItem 非空；多选时 SelectedItem 为空，SelectedDevices 为所选设备
        /// </summary>
        public class DeviceSelectionChangedEventArgs : EventArgs
        {
            public DeviceSelectionChangedEventArgs(TreeItemModel? selectedItem, IReadOnlyList<TreeDeviceItemModel> selectedDevices)
            {
                SelectedItem = selectedItem;
                SelectedDevices = selectedDevices;
            }

            public TreeItemModel? SelectedItem { get; }

            public IReadOnlyList<TreeDeviceItemModel> SelectedDevices { get; }
        }

        /// <summary>
        /// The service singleton, also used by subclasses, performs group adds and device removals.
        /// </summary>
        protected readonly DeviceListService _deviceListService = DeviceListService.Instance;

        private TreeItemModel? _treeViewItems;
        private TreeItemModel? _selectedTreeItemModel;
        private ContextMenu? _deviceContextItems;
        private bool _isSearching;
        private DeviceFilterType _currentFilterType = DeviceFilterType.All;
        private int _allCount;
        private int _onlineLoggedCount;
        private int _onlineNotLoggedCount;
        private int _offlineCount;

        public event EventHandler<DeviceSelectionChangedEventArgs>? MainPageSelectionChanged;

        protected AbsDeviceListViewModel()
        {
            // Every command can always execute; null parameters are handled inside each handler
            // instead.
            DropHandler = new DeviceDropHandler(this);
            DeviceDeleteCommand = new DelegateCommand<TreeDeviceItemModel>(OnDeviceDelete, args => true);
            BatchDeleteOfflineCommand = new DelegateCommand<object>(OnBatchDeleteOffline, args => true);
            ItemSelectedCommand = new DelegateCommand<TreeItemModel>(OnItemSelected, args => true);
            ItemMultiSelectCommand = new DelegateCommand<TreeDeviceItemModel>(OnItemMultiSelected, args => true);
            ContextMenuOpeningCommand = new DelegateCommand<TreeItemModel>(OnContextMenuOpening, args => true);
            AddDeviceCommand = new DelegateCommand<object>(_ => OnAddDeviceAction(), args => true);
            AddGroupCommand = new DelegateCommand<object>(_ => OnAddGroup(), args => true);
            // The null check means the abstract OnAddSubGroup only ever receives a group.
            AddSubGroupCommand = new DelegateCommand<TreeGroupItemModel>(group => { if (group != null) OnAddSubGroup(group); }, args => true);
            GroupRenameCommand = new DelegateCommand<TreeGroupItemModel>(OnGroupRename, args => true);
            GroupRenameCompletedCommand = new DelegateCommand<TreeGroupItemModel>(OnGroupRenameCompleted, args => true);
        }

        #region 设备树

        /// <summary>
        /// 设备树的根节点
        /// </summary>
        public TreeItemModel? TreeViewItems
        {
            get => _treeViewItems;
            set => SetProperty(ref _treeViewItems, value);
        }

        /// <summary>
        /// 拖放设备/分组的处理
        /// </summary>
        public DeviceDropHandler DropHandler { get; }

        /// <summary>
        /// 搜索中
        /// </summary>
        public bool IsSearching
        {
            get => _isSearching;
            set => SetProperty(ref _isSearching, value);
        }

        /// <summary>
        /// 是否已经做过默认选中（第一台在线设备）
        /// </summary>
        public bool IsSetDefaultSelectDevice { get; set; }

        /// <summary>
        /// 设备树变化的回调（由设备列表服务在任意线程调用）：更新树、统计与筛选，必要时默认选中第一台在线设备
        /// </summary>
        protected void SearchDevicesHandle(TreeItemModel tree)
        {
            // Posting keeps every tree, count and selection change on the UI thread, whichever
            // thread reports the tree.
            UiDispatcherHelper.Post(() =>
            {
                // The same tree object is not reassigned, but counts and filter still refresh
                // because its contents may have changed.
                if (!ReferenceEquals(TreeViewItems, tree))
                {
                    TreeViewItems = tree;
                }
                var devices = GetAllDevices().ToList();
                // IsSearching is cleared only once a device exists; an empty tree leaves it
                // unchanged.
                if (devices.Count > 0)
                {
                    IsSearching = false;
                }
                UpdateCounts(devices);
                ApplyFilter();
                // Never overrides an existing selection. If no device is online yet,
                // IsSetDefaultSelectDevice stays false and a later report tries again.
                if (!IsSetDefaultSelectDevice && SelectedTreeItemModel == null)
                {
                    FirstSelectOnlineDevice();
                }
            });
        }

        /// <summary>
        /// 工作模式切换后加载列表
        /// </summary>
        public abstract void LoadForWorkModelSwitch();

        /// <summary>
        /// 工作模式切换前卸载列表：清空选中
        /// </summary>
        public virtual void UnloadForWorkModelSwitch()
        {
            // Multi-select flags are cleared before the single selection is dropped;
            // IsSetDefaultSelectDevice is not reset here.
            ClearMultiSelected();
            SelectedTreeItemModel = null;
            IsSearching = false;
        }

        /// <summary>
        /// 树中所有设备（深度优先）
        /// </summary>
        protected IEnumerable<TreeDeviceItemModel> GetAllDevices()
        {
            return TreeViewItems == null ? Enumerable.Empty<TreeDeviceItemModel>() : GetDevices(TreeViewItems);
        }

        private static IEnumerable<TreeDeviceItemModel> GetDevices(TreeItemModel node)
        {
            // Children are copied before iterating, so this lazy walk does not enumerate a live
            // collection while yielding. Device nodes are treated as leaves; every other node is
            // descended into.
            foreach (var child in node.Children.ToList())
            {
                if (child is TreeDeviceItemModel device)
                {
                    yield return device;
                }
                else
                {
                    foreach (var d in GetDevices(child))
                    {
                        yield return d;
                    }
                }
            }
        }

        #endregion

        #region 统计与筛选

        public int AllCount
        {
            get => _allCount;
            private set => SetProperty(ref _allCount, value);
        }

        public int OnlineLoggedCount
        {
            get => _onlineLoggedCount;
            private set => SetProperty(ref _onlineLoggedCount, value);
        }

        public int OnlineNotLoggedCount
        {
            get => _onlineNotLoggedCount;
            private set => SetProperty(ref _onlineNotLoggedCount, value);
        }

        public int OfflineCount
        {
            get => _offlineCount;
            private set => SetProperty(ref _offlineCount, value);
        }

        private void UpdateCounts(IReadOnlyCollection<TreeDeviceItemModel> devices)
        {
            // AllCount includes every device, while each other count covers only its own status
            // value.
            AllCount = devices.Count;
            OnlineLoggedCount = devices.Count(d => d.Status == DeviceStatus.OnlineLogged);
            OnlineNotLoggedCount = devices.Count(d => d.Status == DeviceStatus.OnlineNotLogged);
            OfflineCount = devices.Count(d => d.Status == DeviceStatus.Offline);
            // 未选中设备时的空页面按这些消息显示统计
            MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.DEVICE_STATE_CHANGED_ALL_COUNT, AllCount));
            MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.DEVICE_STATE_CHANGED_ONLINE_LOGGED_COUNT, OnlineLoggedCount));
            MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.DEVICE_STATE_CHANGED_ONLINE_NOT_LOGGED_COUNT, OnlineNotLoggedCount));
            MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.DEVICE_STATE_CHANGED_OFFLINE_COUNT, OfflineCount));
        }

        /// <summary>
        /// 当前筛选：全部、在线（非离线）或离线
        /// </summary>
        public DeviceFilterType CurrentFilterType
        {
            get => _currentFilterType;
            set
            {
                // Re-filters only when SetProperty reports a change, so assigning the current
                // value does nothing.
                if (SetProperty(ref _currentFilterType, value))
                {
                    ApplyFilter();
                }
            }
        }

        private void ApplyFilter()
        {
            if (TreeViewItems != null)
            {
                ApplyFilter(TreeViewItems);
            }
        }

        /// <summary>
        /// 设备按状态显隐；分组在“全部”下总是显示，其它筛选下只在含可见设备时显示
        /// </summary>
        private bool ApplyFilter(TreeItemModel node)
        {
            bool anyVisible = false;
            foreach (var child in node.Children.ToList())
            {
                bool visible;
                if (child is TreeDeviceItemModel device)
                {
                    // Online means any status except Offline, so both OnlineLogged and
                    // OnlineNotLogged devices show.
                    visible = CurrentFilterType switch
                    {
                        DeviceFilterType.Online => device.Status != DeviceStatus.Offline,
                        DeviceFilterType.Offline => device.Status == DeviceStatus.Offline,
                        _ => true
                    };
                }
                else
                {
                    // Recursion runs first, so nested nodes get IsVisible set even under All.
                    // Example: under Offline, a group holding only online devices returns false
                    // and hides; under All it stays visible even when empty.
                    visible = ApplyFilter(child) || CurrentFilterType == DeviceFilterType.All;
                }
                child.IsVisible = visible;
                // A node counts as visible if any child is; the caller uses this to decide the
                // parent group.
                anyVisible |= visible;
            }
            return anyVisible;
        }

        #endregion

        #region 选中

        /// <summary>
        /// 当前单选的节点（设备或分组）
        /// </summary>
        public TreeItemModel? SelectedTreeItemModel
        {
            get => _selectedTreeItemModel;
            set
            {
                // The previous node is unflagged only when it differs, so reselecting the same
                // node keeps it flagged.
                if (_selectedTreeItemModel != null && !ReferenceEquals(_selectedTreeItemModel, value))
                {
                    _selectedTreeItemModel.IsItemSelected = false;
                }
                if (value != null)
                {
                    value.IsItemSelected = true;
                }
                // Flags change before SetProperty, so IsItemSelected on both nodes is already
                // consistent when the change notification fires.
                SetProperty(ref _selectedTreeItemModel, value);
            }
        }

        /// <summary>
        /// 多选的设备（Ctrl 点击）
        /// </summary>
        public ObservableCollection<TreeDeviceItemModel> SelectedDevices { get; } = new ObservableCollection<TreeDeviceItemModel>();

        /// <summary>
        /// 是否处于多选（选中两台及以上设备）
        /// </summary>
        public bool IsMultiSelectMode => SelectedDevices.Count > 1;

        public ICommand ItemSelectedCommand { get; }

        public ICommand ItemMultiSelectCommand { get; }

        /// <summary>
        /// 单选一个节点；null 表示清空选中
        /// </summary>
        protected void OnItemSelected(TreeItemModel? item)
        {
            // Any earlier multi-selection is dropped first, then the new single device, if any,
            // becomes a one-item SelectedDevices.
            ClearMultiSelected();
            SelectedTreeItemModel = item;
            if (item is TreeDeviceItemModel device)
            {
                // A single device is also kept in SelectedDevices so the delete paths see it;
                // IsMultiSelectMode stays false at a count of 1.
                device.IsMultiSelected = true;
                SelectedDevices.Add(device);
            }
            // IsMultiSelectMode is computed from SelectedDevices, so its change has to be raised
            // by hand.
            RaisePropertyChanged(nameof(IsMultiSelectMode));
            // A group arrives with an empty device list; null clears both.
            NotifySelectionChanged(item, SelectedDevices.ToList());
            // 接收方按 null（清空）或 List<TreeItemModel>（单选）处理
            MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.SELECT_DEVICE_TREE_ITEM,
                item == null ? null : new List<TreeItemModel> { item }));
        }

        /// <summary>
        /// 多选中加入或移出一台设备；只剩一台时按单选处理
        /// </summary>
        protected void OnItemMultiSelected(TreeDeviceItemModel? device)
        {
            if (device == null)
            {
                return;
            }
            // Toggles membership: a device already in the set is removed, any other is added.
            if (SelectedDevices.Contains(device))
            {
                device.IsMultiSelected = false;
                SelectedDevices.Remove(device);
            }
            else
            {
                device.IsMultiSelected = true;
                SelectedDevices.Add(device);
            }
            RaisePropertyChanged(nameof(IsMultiSelectMode));

            // Example: with two devices selected, Ctrl-clicking one off leaves one, which becomes
            // a normal single selection; removing the last one clears selection via
            // OnItemSelected(null). Ctrl-clicking a device while a group is single-selected also
            // lands here and replaces the group.
            if (SelectedDevices.Count <= 1)
            {
                OnItemSelected(SelectedDevices.FirstOrDefault());
                return;
            }
            // In multi-select there is no single node, so the main page gets a null item plus the
            // device list.
            SelectedTreeItemModel = null;
            // A copy is handed out so later toggles do not change what receivers hold.
            var devices = SelectedDevices.ToList();
            NotifySelectionChanged(null, devices);
            MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.SELECT_DEVICE_TREE_ITEM, devices));
        }

        private void ClearMultiSelected()
        {
            // Flags are cleared before the collection is emptied so no device keeps
            // IsMultiSelected.
            foreach (var device in SelectedDevices)
            {
                device.IsMultiSelected = false;
            }
            SelectedDevices.Clear();
        }

        private void NotifySelectionChanged(TreeItemModel? item, IReadOnlyList<TreeDeviceItemModel> devices)
        {
            MainPageSelectionChanged?.Invoke(this, new DeviceSelectionChangedEventArgs(item, devices));
        }

        /// <summary>
        /// 选中第一台已登录的设备，没有时选中第一台非离线设备；都没有则不选
        /// </summary>
        protected void FirstSelectOnlineDevice()
        {
            var devices = GetAllDevices().ToList();
            // Example: statuses [Offline, OnlineNotLogged, OnlineLogged] pick the third device;
            // [Offline, OnlineNotLogged] pick the second; all Offline picks none.
            var device = devices.FirstOrDefault(d => d.Status == DeviceStatus.OnlineLogged)
                         ?? devices.FirstOrDefault(d => d.Status != DeviceStatus.Offline);
            if (device == null)
            {
                return;
            }
            // The flag is set only when a device was found, before selecting it.
            IsSetDefaultSelectDevice = true;
            OnItemSelected(device);
        }

        /// <summary>
        /// 当前多选设备的快照（没有多选时为单选的设备）
        /// </summary>
        protected List<TreeDeviceItemModel> GetSelectedDevicesSnapshot()
        {
            // Since a single device selection also fills SelectedDevices, this branch covers both
            // modes; the fallback covers a SelectedTreeItemModel assigned directly.
            if (SelectedDevices.Count > 0)
            {
                return SelectedDevices.ToList();
            }
            return SelectedTreeItemModel is TreeDeviceItemModel device
                ? new List<TreeDeviceItemModel> { device }
                : new List<TreeDeviceItemModel>();
        }

        #endregion

        #region 右键菜单

        /// <summary>
        /// 当前右键菜单
        /// </summary>
        public ContextMenu? DeviceContextItems
        {
            get => _deviceContextItems;
            set => SetProperty(ref _deviceContextItems, value);
        }

        /// <summary>
        /// 右键打开菜单前按节点生成菜单（参数为右键的节点）
        /// </summary>
        public ICommand ContextMenuOpeningCommand { get; }

        private void OnContextMenuOpening(TreeItemModel? item)
        {
            if (item is TreeDeviceItemModel device)
            {
                // Right-clicking a device inside the current multi-selection keeps it and shows
                // the batch menu; right-clicking any other device replaces the selection with that
                // device.
                if (IsMultiSelectMode && SelectedDevices.Contains(device))
                {
                    CreateBatchContextMenu();
                }
                else
                {
                    // 右键的设备即选中的设备：菜单的登录、调试等按选中的设备执行
                    if (!ReferenceEquals(SelectedTreeItemModel, device))
                    {
                        OnItemSelected(device);
                    }
                    CreateDeviceContextMenu(device);
                }
            }
            else if (item is TreeGroupItemModel group)
            {
                // Nodes that are neither device nor group leave DeviceContextItems unchanged, so
                // the previous menu remains.
                CreateGroupContextMenu(group);
            }
        }

        protected abstract void CreateDeviceContextMenu(TreeDeviceItemModel itemModel);

        /// <summary>
        /// 多选时的菜单：删除所选的离线设备
        /// </summary>
        protected virtual void CreateBatchContextMenu()
        {
            ContextMenu menu = new ContextMenu
            {
                Style = ResourceDictionaryManager.GetResourceObj<Style>("DefaultContextMenu"),
                BorderBrush = ResourceDictionaryManager.GetResourceObj<Brush>("DefaultBorderBrush")
            };
            // No parameter is passed; OnBatchDeleteOffline works from the current selection.
            menu.Items.Add(CreateTopMenuItem(ResourceDictionaryManager.GetResource("Device_RightItemDelete"),
                BatchDeleteOfflineCommand, null, "RightItemDeleteDrawingImage"));
            DeviceContextItems = menu;
        }

        /// <summary>
        /// 分组菜单：添加子分组、重命名
        /// </summary>
        private void CreateGroupContextMenu(TreeGroupItemModel group)
        {
            ContextMenu menu = new ContextMenu
            {
                Style = ResourceDictionaryManager.GetResourceObj<Style>("DefaultContextMenu"),
                BorderBrush = ResourceDictionaryManager.GetResourceObj<Brush>("DefaultBorderBrush")
            };
            // The group itself is the parameter for both items.
            menu.Items.Add(CreateTopMenuItem(ResourceDictionaryManager.GetResource("Device_AddSubGroup"),
                AddSubGroupCommand, group, "RightItemAddDrawingImage"));
            menu.Items.Add(CreateTopMenuItem(ResourceDictionaryManager.GetResource("Device_Rename"),
                GroupRenameCommand, group, "RightItemEditDrawingImage"));
            DeviceContextItems = menu;
        }

        /// <summary>
        /// 生成一个菜单项：文字、命令与参数、图标资源，可选文字颜色资源
        /// </summary>
        protected MenuItem CreateTopMenuItem(string header, ICommand command, object? commandParameter, string iconKey, string? foregroundKey = null)
        {
            var menuItem = new MenuItem
            {
                Header = header,
                Command = command,
                CommandParameter = commandParameter,
                Icon = new Image
                {
                    Source = ResourceDictionaryManager.GetResourceObj<ImageSource>(iconKey),
                    Width = 16,
                    Height = 16
                }
            };
            // Without a key, or when no brush is found, the item keeps its styled foreground.
            if (!string.IsNullOrEmpty(foregroundKey))
            {
                var brush = ResourceDictionaryManager.GetResourceObj<Brush>(foregroundKey);
                if (brush != null)
                {
                    menuItem.Foreground = brush;
                }
            }
            return menuItem;
        }

        #endregion

        #region 添加设备与分组

        public ICommand AddDeviceCommand { get; }

        public ICommand AddGroupCommand { get; }

        public ICommand AddSubGroupCommand { get; }

        public ICommand GroupRenameCommand { get; }

        /// <summary>
        /// 分组名编辑结束（参数为该分组）
        /// </summary>
        public ICommand GroupRenameCompletedCommand { get; }

        protected abstract void OnAddDeviceAction();

        protected abstract void OnAddGroup();

        protected abstract void OnAddSubGroup(TreeGroupItemModel group);

        protected abstract bool OnCheckGroupNameExists(TreeItemModel? deviceGroup);

        /// <summary>
        /// 在 parent 下添加分组（由设备列表服务落库并加入设备树）
        /// </summary>
        protected void AddGroup(TreeItemModel? parent, string name, GroupType groupType)
        {
            // A null parent means no tree is loaded yet; the call is logged and skipped.
            if (parent == null)
            {
                NLogHelper.LogWarn("添加分组失败：设备树未加载");
                return;
            }
            var group = _deviceListService.AddGroup(parent, name, groupType);
            // A null result from the service means nothing was added. On success the parent
            // expands so the new group is visible, and the filter reruns so its visibility matches
            // the current filter.
            if (group != null)
            {
                parent.Expand = true;
                ApplyFilter();
            }
        }

        private string _nameBeforeRename = string.Empty;

        private void OnGroupRename(TreeGroupItemModel? group)
        {
            if (group == null)
            {
                return;
            }
            // The old name lives in one field, so only one rename at a time can be restored
            // correctly.
            _nameBeforeRename = group.Name;
            group.IsEditing = true;
        }

        /// <summary>
        /// 名称为空或与同级重名时恢复原名，否则保存
        /// </summary>
        private void OnGroupRenameCompleted(TreeGroupItemModel? group)
        {
            // Returns if the group is not in edit mode, so a second completion for the same edit
            // does nothing.
            if (group == null || !group.IsEditing)
            {
                return;
            }
            group.IsEditing = false;
            // The name check is left to the subclass and runs with the new name already on the
            // group. Empty names and duplicates both restore the saved name and show the same
            // error.
            if (string.IsNullOrWhiteSpace(group.Name) || OnCheckGroupNameExists(group))
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_GroupNameExists"), ResultType.Error);
                group.Name = _nameBeforeRename;
                return;
            }
            // The group model is saved only after validation; the node already holds the new name.
            brireria.Core.Device.DeviceManager.Instance.AddOrUpdateDeviceGroupModel(group.DeviceGroupModel);
        }

        #endregion

        #region 删除

        /// <summary>
        /// 删除一台设备（参数为设备节点），先确认
        /// </summary>
        public DelegateCommand<TreeDeviceItemModel> DeviceDeleteCommand { get; }

        /// <summary>
        /// 删除多选中的离线设备，先确认
        /// </summary>
        public DelegateCommand<object> BatchDeleteOfflineCommand { get; }

        private void OnDeviceDelete(TreeDeviceItemModel? item)
        {
            if (item == null)
            {
                return;
            }
            // A single device is deleted whatever its status; only the batch path keeps to offline
            // devices.
            ConfirmDelete(() => OnBatchDeleteOfflineImpl(new List<TreeDeviceItemModel> { item }, null));
        }

        private void OnBatchDeleteOffline(object obj)
        {
            // Example: three selected devices with one Offline delete only that one; with none
            // offline nothing happens and no dialog opens.
            var devices = GetSelectedDevicesSnapshot().Where(d => d.Status == DeviceStatus.Offline).ToList();
            if (devices.Count == 0)
            {
                return;
            }
            // The device list is fixed here, before the dialog, so selection changes while it is
            // open do not alter what gets deleted.
            ConfirmDelete(() => OnBatchDeleteOfflineImpl(devices, obj));
        }

        private static void ConfirmDelete(Action confirm)
        {
            var dialogWindow = new DialogWindow(true);
            // The cast expects DialogWindow(true) to provide a DialogBoxViewModel as DataContext
            // and throws otherwise.
            var dialogBox = (DialogBoxViewModel)dialogWindow.DataContext;
            // Delete shows both buttons, so cancel just closes the dialog without deleting.
            dialogBox.SetDialogType(DialogType.Delete);
            dialogBox.Content = ResourceDictionaryManager.GetResource("Device_RightItemDeleteTipTitle");
            dialogBox.TipsVisibility = Visibility.Collapsed;
            dialogBox.RightButtomText = ResourceDictionaryManager.GetResource("Device_RightItemDeleteButton");
            dialogBox.ConfirmCallback = confirm;
            // Show is not modal: this returns at once, and deletion happens later through
            // ConfirmCallback.
            dialogWindow.Show();
        }

        /// <summary>
        /// 从设备树与数据库删除这些设备；被删除的设备若在选中中则清空选中
        /// </summary>
        protected void OnBatchDeleteOfflineImpl(List<TreeDeviceItemModel> devices, object? parameter)
        {
            if (devices == null || devices.Count == 0)
            {
                return;
            }
            // Logs each device's SN before removal.
            NLogHelper.LogInfo("删除设备：" + string.Join(",", devices.Select(d => d.SN)));
            _deviceListService.RemoveDevices(devices);
            // If any removed device was selected, the whole selection is cleared, not just that
            // device.
            bool selectionRemoved = devices.Any(d => ReferenceEquals(d, SelectedTreeItemModel) || SelectedDevices.Contains(d));
            if (selectionRemoved)
            {
                OnItemSelected(null);
            }
            // Counts and filter are recomputed from the updated tree, which also republishes the
            // count messages.
            UpdateCounts(GetAllDevices().ToList());
            ApplyFilter();
        }

        #endregion

        /// <summary>
        /// 设备管控结果埋点
        /// </summary>
        protected static void TrackTerminalControlResult(TerminalControlOperationType operationType, ControlPageName pageName, DeviceModel? device, bool success, string value = "", string reason = "")
        {
            // Forwards the result unchanged to the monitor control tracking utility.
            MonitorControlTrackingUtil.TrackOperationResult(operationType, pageName, device, success, value, reason);
        }
    }
}
