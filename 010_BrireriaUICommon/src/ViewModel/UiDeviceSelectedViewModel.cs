/*
 * Turns selection messages from a device tree into a view model's selected device, its selected
 * device list and its device status updates. A "SelectDeviceTreeItem" message enters through
 * OnSelectDeviceTreeItemAction and is routed by payload shape. A single device becomes the
 * selection and gets a per-SN status subscription. A group or multi-item list is flattened into
 * devices and handed to the list hooks. While a group is selected, its whole subtree is watched,
 * and child additions or removals refresh the device list after a 50 ms debounce. OnLoaded and
 * OnUnLoad turn the message handlers on and off through _isLifecycleActive.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Base.MessageCenter;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Uitls.Models;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Diagnostics;

namespace Brireria.UI.Common.ViewModel;

public abstract class UiDeviceSelectedViewModel : LifecycleViewModelBase
{
    /// <summary>
    /// Starts true, so messages handled before OnLoaded are processed; OnUnLoad sets it false and
    /// both message handlers then return early.
    /// </summary>
    private bool _isLifecycleActive = true;
    /// <summary>
    /// Holds the last device or group passed to OnSelectDeviceTreeItem, which is what tells later
    /// calls which group's subtree handlers to detach.
    /// </summary>
    protected TreeItemModel? _lastSelectedModel = null;
    protected List<TreeDeviceItemModel> SelectedTreeItemModelList = [];
    /// <summary>
    /// The status topic currently subscribed, kept so ReleaseMessageSubscriptions can drop it
    /// without knowing the selected SN.
    /// </summary>
    private string? _currentDeviceStatusSubscriptionKey = null;
    private TreeDeviceItemModel? _selectedTreeItemModel = null;
    private bool _isSubscribed;
    /// <summary>
    /// Belongs to the newest pending debounced refresh; each new request cancels the previous one.
    /// </summary>
    private CancellationTokenSource? _debounceCts;

    /// <summary>
    /// Receives the selected device or null; group selections do not call it and reach subclasses
    /// only through the list hooks.
    /// </summary>
    protected abstract void OnTreeItemSelectChanged(TreeItemModel? model);

    protected UiDeviceSelectedViewModel(bool needLoad = false)
    {
        if (!needLoad)
        {
            return;
        }

        // With needLoad, subscription is posted at Loaded priority instead of waiting for
        // OnLoaded; SubscribeEvent's flag keeps a later OnLoaded from subscribing twice.
        UiDispatcherHelper.Post(SubscribeEvent, System.Windows.Threading.DispatcherPriority.Loaded);
    }

    ~UiDeviceSelectedViewModel()
    {
        try
        {
            // Exceptions here are logged rather than thrown, because an exception escaping a
            // finalizer would end the process.
            ReleaseMessageSubscriptions();
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("Error releasing message subscriptions", ex);
        }
    }

    private void OnSelectDeviceTreeItemAction(object? sender, MessageEventArgs message)
    {
        if (!_isLifecycleActive)
        {
            LogLifecycleInactiveGuard(nameof(OnSelectDeviceTreeItemAction));
            return;
        }
        // A list payload is not a TreeItemModel, so this logs sn=null for every list message.
        NLogHelper.LogDebug(
            $"SelectDeviceTreeItem 收到 [{GetType().Name}] sn={(message.Data as TreeItemModel)?.SN ?? "null"}");
        if (message.Data == null)
        {
            OnSelectDeviceTreeItem(null);
            return;
        }
        // Only null and the two list shapes are acted on; any other payload is logged and ignored.
        if (message.Data is List<TreeItemModel> models)
        {
            if (models.Count == 0)
            {
                OnSelectDeviceTreeItem(null);
                return;
            }
            switch (models.Count)
            {
                case 1:
                    OnSelectDeviceTreeItem(models.First());
                    return;
                default:
                    // Two or more items, e.g. one device plus one group, are flattened into a
                    // single device list.
                    OnSelectDeviceTreeList(models);
                    return;
            }
        }
        if (message.Data is List<TreeDeviceItemModel> deviceModels)
        {
            if (_lastSelectedModel is TreeGroupItemModel lastGroup)
            {
                lastGroup.IsItemSelected = false;
                UnsubscribeNestedChildren(lastGroup);
                _lastSelectedModel = null;
            }
            if (deviceModels.Count == 0)
            {
                _lastSelectedModel = null;
            }
            // The list hook first receives an empty device list here, then the device models of
            // deviceModels from the next call.
            UpdateGroupChildrenDevices(null);
            OnTreeDeviceItemListSelectChanged(deviceModels);
        }
    }

    protected virtual void SubscribeEvent()
    {
        // Repeated calls from the constructor post and from OnLoaded register the handler once.
        if (_isSubscribed)
        {
            return;
        }

        _isSubscribed = true;
        MessageCenter.Instance.Subscribe(
            "SelectDeviceTreeItem",
            OnSelectDeviceTreeItemAction,
            true,
            System.Windows.Threading.DispatcherPriority.ContextIdle);
        NLogHelper.LogInfo(
            LogModuleType.Ui,
            $"[PerfTiming] SelectDeviceTreeItem Subscribe vm={GetType().Name} sticky=isStick+ContextIdle");
        NLogHelper.LogDebug($"SelectDeviceTreeItem 订阅成功 [{GetType().Name}]");
    }

    public TreeDeviceItemModel? SelectedTreeItemModel
    {
        get => _selectedTreeItemModel;
        set
        {
            // Logs the outgoing SN, before the new value is stored.
            NLogHelper.LogDebug($"Update SelectedTreeItemModel {_selectedTreeItemModel?.SN ?? "null"}");
            if (_selectedTreeItemModel != null)
            {
                // Flags are moved before SetProperty, so bindings notified of the change already
                // see the new item marked.
                _selectedTreeItemModel.IsItemSelected = false;
            }
            if (value != null)
            {
                value.IsItemSelected = true;
            }
            SetProperty(ref _selectedTreeItemModel, value, true);
        }
    }

    protected void OnSelectDeviceTreeItem(TreeItemModel? model, bool notify = false)
    {
        try
        {
            // Captured before any change, so RegisterDeviceStatusListener can unsubscribe the
            // previous device's topic.
            var oldSelectTreeItem = _selectedTreeItemModel;
            TreeItemModel? lastSelectedModel = _lastSelectedModel;
            _lastSelectedModel = model;
            // Runs before the branches so a previously selected group stops driving refreshes even
            // if the new selection fails later.
            if (lastSelectedModel is TreeGroupItemModel lastSelectedGroup)
            {
                UnsubscribeNestedChildren(lastSelectedGroup);
            }
            if (model == null)
            {
                if (_selectedTreeItemModel != null)
                {
                    _selectedTreeItemModel.IsItemSelected = false;
                }
                if (lastSelectedModel != null)
                {
                    lastSelectedModel.IsItemSelected = false;
                }
                _selectedTreeItemModel = null;
                SelectedTreeItemModelList = [];
                RaisePropertyChanged(nameof(SelectedTreeItemModel));
                OnTreeItemSelectChanged(null);
                RegisterDeviceStatusListener(oldSelectTreeItem, null);
            }
            else if (model is TreeDeviceItemModel deviceItem)
            {
                if (lastSelectedModel is TreeGroupItemModel treeGroupItemModel)
                {
                    treeGroupItemModel.IsItemSelected = false;
                }
                var lastSelectedDeviceSn = (lastSelectedModel as TreeDeviceItemModel)?.SN;
                // Timing starts only when the SN really changes; on the first selection the last
                // SN is null, so a device "A" starts a timing record.
                if (!string.Equals(lastSelectedDeviceSn, deviceItem.SN, StringComparison.Ordinal))
                {
                    var timingLog = DeviceSelectionTimingTracker.Instance.StartSelection(
                        lastSelectedDeviceSn,
                        deviceItem.SN,
                        DateTime.UtcNow);
                    NLogHelper.LogInfo(LogModuleType.Ui, timingLog.ToMessage());
                }
                // With notify, the setter moves IsItemSelected and raises a change; without it
                // only the field changes, so no flag moves and no change is raised.
                if (notify)
                {
                    SelectedTreeItemModel = deviceItem;
                }
                else
                {
                    _selectedTreeItemModel = deviceItem;
                }
                // A single device selection is also exposed as a one-item list.
                SelectedTreeItemModelList = new List<TreeDeviceItemModel>(1) { deviceItem };
                OnTreeItemSelectChanged(model);
                RegisterDeviceStatusListener(oldSelectTreeItem, model);
            }
            else if (model is TreeGroupItemModel treeItemModel && treeItemModel != null)
            {
                if (lastSelectedModel != null)
                {
                    lastSelectedModel.IsItemSelected = false;
                }
                _selectedTreeItemModel = null;
                // Clears the device selection for bindings before the group's children are
                // published.
                RaisePropertyChanged(nameof(SelectedTreeItemModel));
                // Passing null drops the old device's status topic and clears the stored key.
                RegisterDeviceStatusListener(oldSelectTreeItem, null);
                treeItemModel.IsItemSelected = true;
                UpdateGroupChildrenDevices(treeItemModel);
                // Watches the group's subtree so later child additions or removals refresh the
                // list.
                SubscribeNestedChildren(treeItemModel);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, so one bad selection does not break the message
            // handler.
            NLogHelper.LogError("SelectDeviceTreeItem Message process error", ex);
        }
    }

    private void RegisterDeviceStatusListener(TreeItemModel? oldSelectTreeItem,
        TreeItemModel? model)
    {
        if (oldSelectTreeItem is TreeDeviceItemModel oldSelectTreeDeviceItem)
        {
            MessageCenter.Instance.Unsubscribe($"DeviceStatusChanged{oldSelectTreeDeviceItem.SN}",
                DeviceTreeItemStatusChanged);
        }

        if (model is TreeDeviceItemModel selectTreeDeviceItem)
        {
            // Unsubscribing first keeps a reselected device from getting a second handler on the
            // same topic.
            MessageCenter.Instance.Unsubscribe($"DeviceStatusChanged{selectTreeDeviceItem.SN}",
                DeviceTreeItemStatusChanged);
            MessageCenter.Instance.Subscribe($"DeviceStatusChanged{selectTreeDeviceItem.SN}",
                DeviceTreeItemStatusChanged, true, System.Windows.Threading.DispatcherPriority.DataBind);
            // Moving from SN "A" to "B" drops DeviceStatusChangedA, subscribes
            // DeviceStatusChangedB and stores that key.
            _currentDeviceStatusSubscriptionKey = $"DeviceStatusChanged{selectTreeDeviceItem.SN}";
        }
        else
        {
            _currentDeviceStatusSubscriptionKey = null;
        }
    }

    private void DeviceTreeItemStatusChanged(object? sender, MessageEventArgs e)
    {
        if (!_isLifecycleActive)
        {
            LogLifecycleInactiveGuard(nameof(DeviceTreeItemStatusChanged));
            return;
        }
        if (e.Data is not DeviceModel newDevice)
        {
            return;
        }
        // Both old and new states are needed to tell a login or logout from other changes, so a
        // message without OldData is dropped.
        if (e.OldData is not DeviceModel oldDevice)
        {
            return;
        }
        var selectDeviceTreeItem = SelectedTreeItemModel;
        // Messages for any device other than the current selection are ignored.
        if (selectDeviceTreeItem is { SN: var selectedDeviceSn } && selectedDeviceSn == newDevice.Sn)
        {
            NLogHelper.LogDebug(
                $"--DeviceTreeItemStatusChanged Selected SN: {selectDeviceTreeItem.SN}, newDevice SN: {newDevice.Sn} this: {this.GetHashCode()}");
            // OnlineNotLogged to OnlineLogged counts as a login and the reverse as a logout. Every other
            // pair goes to OnTreeDeviceItemStatusChanged.
            if (oldDevice.Status == DeviceStatus.OnlineNotLogged && newDevice.Status == DeviceStatus.OnlineLogged)
            {
                OnTreeDeviceItemLogined(selectDeviceTreeItem, oldDevice.Status);
            }
            else if (oldDevice.Status == DeviceStatus.OnlineLogged && newDevice.Status == DeviceStatus.OnlineNotLogged)
            {
                // The tree item takes the new status before the logout hook runs, so an override
                // sees OnlineNotLogged.
                selectDeviceTreeItem.Status = newDevice.Status;
                OnTreeDeviceItemLogout(selectDeviceTreeItem, oldDevice.Status);
            }
            else
            {
                OnTreeDeviceItemStatusChanged(newDevice);
            }
        }
    }

    protected virtual void OnTreeDeviceItemLogined(TreeDeviceItemModel treeDeviceItemModel,
        DeviceStatus oldDeviceStatus)
    {
        // By default a login re-runs the selection hook so the view reloads for the now logged-in
        // device.
        OnTreeItemSelectChanged(treeDeviceItemModel);
    }

    protected virtual void OnTreeDeviceItemLogout(TreeDeviceItemModel treeDeviceItemModel,
        DeviceStatus oldDeviceStatus)
    {
    }

    protected virtual void OnTreeDeviceItemStatusChanged(DeviceModel device)
    {
    }

    private void OnSelectDeviceTreeList(List<TreeItemModel> treeItemModelList)
    {
        // Flattens mixed devices and groups in input order; group members are merged through
        // TryAddAll.
        List<TreeDeviceItemModel> deviceList = [];
        foreach (var treeItemModel in treeItemModelList)
        {
            if (treeItemModel is TreeDeviceItemModel model)
            {
                deviceList.Add(model);
            }
            else if (treeItemModel is TreeGroupItemModel groupItem)
            {
                List<TreeDeviceItemModel> deviceModelList = [];
                GetAllDeviceModel(groupItem, deviceModelList);
                deviceList.TryAddAll(deviceModelList);
            }
        }
        // This path leaves _lastSelectedModel, the single selection's status subscription and
        // group watching unchanged.
        OnTreeDeviceItemListSelectChanged(deviceList);
    }

    public override void OnLoaded()
    {
        // The flag is set before subscribing so messages delivered right after subscription are
        // handled.
        _isLifecycleActive = true;
        base.OnLoaded();
        SubscribeEvent();
    }

    public override void OnUnLoad()
    {
        // Cleared first so handlers fired during teardown hit the guard instead of touching
        // released state.
        _isLifecycleActive = false;
        base.OnUnLoad();
        ReleaseMessageSubscriptions();
    }

    protected virtual void UpdateGroupChildrenDevices(TreeGroupItemModel? treeItemModel)
    {
        if (treeItemModel == null)
        {
            // Clears only the device-model hook; SelectedTreeItemModelList and the selection are
            // left as they are.
            OnUpdateDeviceModelList([]);
            return;
        }
        List<TreeDeviceItemModel> deviceModelList = [];
        GetAllDeviceModel(treeItemModel, deviceModelList);
        OnTreeDeviceItemListSelectChanged(deviceModelList);
    }

    private void GetAllDeviceModel(TreeGroupItemModel treeItemModel,
        List<TreeDeviceItemModel> deviceModelList)
    {
        if (treeItemModel?.Children == null)
        {
            return;
        }
        // Children are ordered by OrderIndex and copied before the walk. A group whose children
        // are device X at index 2 and a subgroup holding Y at index 1 yields [Y, X].
        foreach (var item in treeItemModel.Children
                     .OrderBy(x => x.OrderIndex).ToList())
        {
            if (item is TreeDeviceItemModel model)
            {
                deviceModelList.Add(model);
            }
            else if (item is TreeGroupItemModel groupItem)
            {
                GetAllDeviceModel(groupItem, deviceModelList);
            }
        }
    }

    protected virtual void OnTreeDeviceItemListSelectChanged(List<TreeDeviceItemModel>? treeDeviceModelList)
    {
        SelectedTreeItemModelList = treeDeviceModelList ?? [];
        // An empty list makes All true, so the selection is cleared and a change is raised.
        if (SelectedTreeItemModelList.All(x => x.SN != _selectedTreeItemModel?.SN))
        {
            _selectedTreeItemModel = null;
            RaisePropertyChanged(nameof(SelectedTreeItemModel));
        }
        // A null list reaches the hook as null, while SelectedTreeItemModelList becomes empty.
        OnUpdateDeviceModelList(treeDeviceModelList?.Select(x => x.DeviceModel).ToList());
    }

    protected virtual void OnUpdateDeviceModelList(List<DeviceModel>? deviceModelList)
    {
    }

    private async Task DebouncedUpdateGroupChildrenDevices(TreeGroupItemModel groupItem)
    {
        // A burst of changes cancels earlier delays, so only the last request within 50 ms runs
        // the refresh.
        _debounceCts?.Cancel();
        var cts = new CancellationTokenSource();
        _debounceCts = cts;

        try
        {
            await Task.Delay(50, cts.Token);
            // Guards the case where cancellation happens after the delay completes but before the
            // refresh runs.
            if (!cts.Token.IsCancellationRequested)
            {
                UpdateGroupChildrenDevices(groupItem);
            }
        }
        catch (TaskCanceledException)
        {
            // Expected, ignore
        }
    }
    
    private void ReleaseMessageSubscriptions()
    {
        if (_isSubscribed)
        {
            NLogHelper.LogDebug($"SelectDeviceTreeItem 取消订阅 [{GetType().Name}]");
        }
        _isSubscribed = false;
        // Cancels any pending debounced refresh so it cannot run after unload.
        _debounceCts?.Cancel();
        _debounceCts?.Dispose();
        _debounceCts = null;
        MessageCenter.Instance.Unsubscribe("SelectDeviceTreeItem", OnSelectDeviceTreeItemAction);
        if (!string.IsNullOrEmpty(_currentDeviceStatusSubscriptionKey))
        {
            MessageCenter.Instance.Unsubscribe(_currentDeviceStatusSubscriptionKey, DeviceTreeItemStatusChanged);
            _currentDeviceStatusSubscriptionKey = null;
        }
        // Detaches the group watchers added by SubscribeNestedChildren, so tree events stop
        // reaching this instance.
        if (_lastSelectedModel is TreeGroupItemModel lastGroup)
        {
            UnsubscribeNestedChildren(lastGroup);
        }
    }

    private void LogLifecycleInactiveGuard(string methodName)
    {
        NLogHelper.LogDebug($"Lifecycle inactive guard hit method={methodName} vm={GetType().Name} hash={GetHashCode()}");
    }

    private void SubscribeNestedChildren(TreeItemModel node)
    {
        if (node == null) return;

        // 先移除再添加，防止重复
        node.PropertyChanged -= OnSelectGroupPropertyChanged;
        node.PropertyChanged += OnSelectGroupPropertyChanged;

        node.Children.CollectionChanged -= OnChildrenCollectionChanged;
        node.Children.CollectionChanged += OnChildrenCollectionChanged;

        // Recursion covers every level below the group, so changes in nested subgroups also
        // trigger a refresh.
        foreach (var child in node.Children)
            SubscribeNestedChildren(child);
    }

    private void UnsubscribeNestedChildren(TreeItemModel node)
    {
        if (node == null) return;

        node.PropertyChanged -= OnSelectGroupPropertyChanged;
        node.Children.CollectionChanged -= OnChildrenCollectionChanged;

        foreach (var child in node.Children)
            UnsubscribeNestedChildren(child);
    }

    private void OnSelectGroupPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A replaced Children collection has no handlers yet, so the subtree is walked again to
        // attach them.
        if (sender is TreeGroupItemModel item && e.PropertyName == nameof(TreeGroupItemModel.Children))
        {
            if (item.Children != null)
            {
                UnsubscribeNestedChildren(item);
            }
            if (item.Children != null)
            {
                SubscribeNestedChildren(item);
            }
        }
    }

    private void OnChildrenCollectionChanged(object? sender, NotifyCollectionChangedEventArgs? e)
    {
        var collection = sender as ObservableCollection<TreeItemModel>;
        if (collection == null || e == null) return;

        bool needUpdate = false;

        // Only Add, Remove and Reset change subscriptions and request a refresh; other actions do
        // neither.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (TreeItemModel model in e.NewItems)
                        SubscribeNestedChildren(model);
                }
                else NLogHelper.LogDebug("OnChildrenCollectionChanged, but e.NewItems is null");
                needUpdate = true;
                break;

            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems != null)
                {
                    foreach (TreeItemModel model in e.OldItems)
                        UnsubscribeNestedChildren(model);
                }
                else NLogHelper.LogDebug("OnChildrenCollectionChanged, but e.OldItems is null");
                needUpdate = true;
                break;

            case NotifyCollectionChangedAction.Reset:
                // Reset detaches whatever items the collection still holds when the event is
                // raised.
                foreach (TreeItemModel model in collection)
                    UnsubscribeNestedChildren(model);
                needUpdate = true;
                break;
        }
        
        // 当前选中分组下的设备发生增删，需要刷新 Tab 数据源
        if (needUpdate && _lastSelectedModel is TreeGroupItemModel lastGroup)
        {
            // 优先走防抖版
            DebouncedUpdateGroupChildrenDevices(lastGroup);
        }
    }
}
