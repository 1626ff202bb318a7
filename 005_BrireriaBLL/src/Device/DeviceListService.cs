/*
 * Maintains the device tree: a root group, the database groups, and device nodes keyed by serial
 * number. These are held in concurrent dictionaries and changed under _treeLock. Init builds the
 * tree from a startup snapshot that is either preloaded or read on demand. Search results flow
 * through OnDeviceModelChanged, which refreshes a known device or adds a new one and may start
 * auto-login. Moves and expand changes only queue devices and groups; SchedulePersist coalesces
 * them into one write after a delay, and FlushPendingDevicePersistAsync writes them immediately.
 * Structural changes report the root through the registered callback. Login, logout and
 * screen-size updates go through the gateway auth repository and DeviceManager.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Brireria.Base.Log;
using Brireria.Bll.Model.Device;
using brireria.Core.Device;
using brireria.Core.Device.Control.Auth;
using Brireria.Core.Device.Control.ScreenConfig;
using brireria.Core.Device.Discovery;
using brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device;

/// <summary>
/// 设备树服务：从数据库建立分组与设备树，搜索时增补设备，分组内移动与排序（延时落库），
/// 登录/登出、自动登录状态查询与屏幕尺寸更新。
/// </summary>
public class DeviceListService
{
    /// <summary>
    /// 设备树变化回调，参数为根节点
    /// </summary>
    public delegate void TreeViewItemChangeCallback(TreeItemModel tree);

    /// <summary>
    /// Lazy creates the instance on first use of Instance and is thread-safe.
    /// </summary>
    private static readonly Lazy<DeviceListService> LazyInstance = new(() => new DeviceListService());
    public static DeviceListService Instance => LazyInstance.Value;

    /// <summary>
    /// Delay that lets a burst of moves or expand changes collapse into one database write.
    /// </summary>
    private const int PersistDelayMilliseconds = 500;
    /// <summary>
    /// Prefix that GetMaxName both matches and produces.
    /// </summary>
    private const string DefaultGroupName = "Group";

    /// <summary>
    /// Guards the tree structure: children collections, Pid, Level and OrderIndex.
    /// </summary>
    private readonly object _treeLock = new();
    /// <summary>
    /// Device nodes keyed by serial number. The live dictionary is also handed to MacDeviceService
    /// during search.
    /// </summary>
    private readonly ConcurrentDictionary<string, TreeDeviceItemModel> _treeDeviceDic = new();
    private readonly ConcurrentDictionary<string, TreeGroupItemModel> _treeGroupDic = new();
    /// <summary>
    /// Devices and groups waiting for the delayed write, keyed by serial number and group Id. A
    /// later change to the same key replaces the entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, DeviceModel> _pendingDevices = new();
    private readonly ConcurrentDictionary<string, DeviceGroupModel> _pendingGroups = new();
    /// <summary>
    /// Stops the delayed write and an explicit flush from running at the same time.
    /// </summary>
    private readonly object _persistLock = new();

    private TreeGroupItemModel _root;
    private TreeViewItemChangeCallback _callback;
    /// <summary>
    /// Filled by PreloadStartupSnapshot. Init uses it once and clears it.
    /// </summary>
    private DeviceStartupSnapshot _preloadedSnapshot;
    private bool _isDemo;
    /// <summary>
    /// 1 while a delayed write is scheduled but not yet started, 0 otherwise. It is switched with
    /// Interlocked.
    /// </summary>
    private int _persistScheduled;

    private DeviceListService()
    {
    }

    /// <summary>
    /// Demo mode works only with virtual devices; otherwise only with terminals.
    /// </summary>
    private static List<DeviceType> GetDeviceTypes(bool isDemo) =>
        isDemo ? new List<DeviceType> { DeviceType.VirtualDevice } : new List<DeviceType> { DeviceType.Terminal };

    private static GroupType GetGroupType(bool isDemo) => isDemo ? GroupType.Standard : GroupType.Group;

    #region 初始化与搜索

    /// <summary>
    /// 提前从数据库读取分组与设备，供随后的 Init 使用
    /// </summary>
    public void PreloadStartupSnapshot(bool isDemo)
    {
        _preloadedSnapshot = DeviceManager.Instance.LoadStartupSnapshotFromDatabase(GetDeviceTypes(isDemo), GetGroupType(isDemo));
    }

    /// <summary>
    /// 从数据库（或预读的快照）建立设备树，并以根节点回调；之后树每次变化都会再次回调
    /// </summary>
    public void Init(bool isDemo, TreeViewItemChangeCallback callback)
    {
        _isDemo = isDemo;
        _callback = callback;
        // Taking and clearing the preload means a second Init reads the database again instead of
        // reusing old data.
        var snapshot = _preloadedSnapshot;
        _preloadedSnapshot = null;
        snapshot ??= DeviceManager.Instance.LoadStartupSnapshotFromDatabase(GetDeviceTypes(isDemo), GetGroupType(isDemo));
        DeviceManager.Instance.ApplyStartupSnapshot(snapshot);

        lock (_treeLock)
        {
            // The tree is rebuilt from scratch, which discards any earlier nodes.
            _treeDeviceDic.Clear();
            _treeGroupDic.Clear();
            _root = new TreeGroupItemModel(new DeviceGroupModel
            {
                Id = DeviceModel.GROUPROOTNODE,
                Name = DeviceModel.GROUPROOTNODE,
                Level = 0,
                Expand = true,
                GroupType = GetGroupType(isDemo)
            }, new ObservableCollection<TreeItemModel>());
            // Registering the root under its Id lets FindPidById and GetParentOrRoot resolve it
            // like any group.
            _treeGroupDic[_root.Id] = _root;

            // All group nodes are created before any is attached, so a child finds its parent
            // regardless of snapshot order.
            foreach (var group in snapshot.Groups.OrderBy(g => g.Level).ThenBy(g => g.OrderIndex))
            {
                _treeGroupDic[group.Id] = new TreeGroupItemModel(group, new ObservableCollection<TreeItemModel>());
            }

            // Groups are attached in OrderIndex order to keep sibling order. A group whose Pid is
            // empty or unknown lands under the root.
            foreach (var groupItem in _treeGroupDic.Values.Where(g => g != _root).OrderBy(g => g.OrderIndex))
            {
                GetParentOrRoot(groupItem.Pid).AddToChildren(groupItem);
            }

            // Devices are added last so their group nodes already exist. A device with an unknown
            // group goes under the root.
            foreach (var device in snapshot.Devices)
            {
                AddDeviceItem(device);
            }
        }

        // Subtracting 1 leaves the root out of the group count.
        NLogHelper.LogInfo($"设备树初始化 groups={_treeGroupDic.Count - 1} devices={_treeDeviceDic.Count} demo={isDemo}");
        _callback?.Invoke(_root);
    }

    /// <summary>
    /// 开始搜索（UDP 与 ARP），发现的设备加入设备树并回调
    /// </summary>
    public void SearchDevices(TreeViewItemChangeCallback callback)
    {
        // The new callback replaces the one given to Init for every later tree change.
        _callback = callback;
        DeviceManager.Instance.StartSearch(OnDeviceModelChanged);
        MacDeviceService.Instance.SearchDevices(OnDeviceModelChanged, _treeDeviceDic);
    }

    public static void StopSearchDevices()
    {
        DeviceManager.Instance.StopSearch();
        MacDeviceService.Instance.StopSearchDevices();
    }

    /// <summary>
    /// 按 IP 段搜索
    /// </summary>
    public static void StartSearchByIps(string startIp, string endIp, DeviceDiscoveryListener listener)
    {
        DeviceManager.Instance.StartSearchByIps(listener, startIp, endIp);
    }

    public bool GetUseDefaultUdpSearchListenerPort() => DeviceManager.Instance.GetUseDefaultUdpSearchListenerPort();

    public void RestartUdpListener(int port) => DeviceManager.Instance.RestartUdpListener(port);

    private void OnDeviceModelChanged(DeviceModel deviceModel)
    {
        // Reports are ignored before Init has built the root, and for devices without a serial
        // number, which is the dictionary key.
        if (deviceModel == null || string.IsNullOrEmpty(deviceModel.Sn) || _root == null)
        {
            return;
        }

        lock (_treeLock)
        {
            // For a known device, only the status and the resolution text (for example
            // "1920*1080") are refreshed in place.
            if (_treeDeviceDic.TryGetValue(deviceModel.Sn, out var item))
            {
                item.Status = deviceModel.Status;
                item.Resolution = $"{deviceModel.Width}*{deviceModel.Height}";
                item.NotifyDevicePropertiesChanged();
            }
            else
            {
                AddDeviceItem(deviceModel);
            }
        }

        // Auto-login is tried only for devices that are online, not logged in and flagged
        // AutoLogin. It runs outside the tree lock.
        if (deviceModel.Status == DeviceStatus.OnlineNotLogged && deviceModel.AutoLogin)
        {
            AutoLoginHelper.Instance.CheckAndAutoLogin(deviceModel, true, null, "search");
        }

        // The callback fires for every accepted report, whether or not anything changed.
        _callback?.Invoke(_root);
    }

    private void AddDeviceItem(DeviceModel deviceModel)
    {
        var parent = GetParentOrRoot(deviceModel.DeviceGroupId);
        // The new node's Level is the parent's level plus one.
        var item = new TreeDeviceItemModel(deviceModel, parent.Level + 1)
        {
            AutoLogin = deviceModel.AutoLogin
        };
        _treeDeviceDic[deviceModel.Sn] = item;
        parent.AddToChildren(item);
    }

    private TreeItemModel GetParentOrRoot(string pid)
    {
        // Falls back to the root for an empty or unknown parent Id, so callers always get a node.
        return !string.IsNullOrEmpty(pid) && _treeGroupDic.TryGetValue(pid, out var group) ? group : _root;
    }

    #endregion

    #region 设备查询

    public IEnumerable<DeviceModel> QueryDeviceModels(Func<DeviceModel, bool> predicate)
    {
        return DeviceManager.Instance.QueryDeviceModels(predicate);
    }

    public bool QueryDeviceModelsBySn(string sn, out DeviceModel deviceModel)
    {
        return DeviceManager.Instance.QueryDeviceModelsBySn(sn, out deviceModel);
    }

    /// <summary>
    /// 按 Id 查找分组节点（"Root" 为根）；不存在时返回 null
    /// </summary>
    public TreeGroupItemModel? FindPidById(string id)
    {
        // Same lookup as GetParentOrRoot, but an unknown Id gives null instead of the root.
        return !string.IsNullOrEmpty(id) && _treeGroupDic.TryGetValue(id, out var group) ? group : null;
    }

    #endregion

    #region 分组

    /// <summary>
    /// 父分组下新分组的名称："Group" 加上比同级已有编号大 1 的数字
    /// </summary>
    public static string GetMaxName(GroupType groupType, string parentId)
    {
        // Siblings are groups whose Pid equals parentId. A null or empty Pid counts as the root.
        var siblings = DeviceManager.Instance.GetDeviceGroupModels(groupType)
            .Where(g => string.Equals(g.Pid ?? DeviceModel.GROUPROOTNODE, parentId, StringComparison.Ordinal)
                        || (string.IsNullOrEmpty(g.Pid) && parentId == DeviceModel.GROUPROOTNODE));
        int max = 0;
        foreach (var group in siblings)
        {
            var name = group.Name ?? "";
            // Only names of the form Group<number> count. For example, siblings "Group1", "Group3"
            // and "Group X" give max 3, so the result is "Group4". A parent with no such groups
            // gives "Group1".
            if (name.StartsWith(DefaultGroupName, StringComparison.Ordinal)
                && int.TryParse(name.Substring(DefaultGroupName.Length), out var number)
                && number > max)
            {
                max = number;
            }
        }

        return DefaultGroupName + (max + 1);
    }

    public static bool CheckGroupNameExists(TreeItemModel? deviceGroup)
    {
        return deviceGroup is TreeGroupItemModel group
               && DeviceManager.Instance.CheckGroupNameExists(group.DeviceGroupModel);
    }

    /// <summary>
    /// 保存分组展开状态（延时落库）
    /// </summary>
    public void UpdateGroupExpanded(TreeItemModel item, bool expand)
    {
        // The root is never persisted. The expand flag is stored on the model now and written by
        // the delayed persist.
        if (item is TreeGroupItemModel group && group.Id != DeviceModel.GROUPROOTNODE)
        {
            group.DeviceGroupModel.Expand = expand;
            _pendingGroups[group.Id] = group.DeviceGroupModel;
            SchedulePersist();
        }
    }

    /// <summary>
    /// 在 parent 下新建分组（排在末尾），落库后回调设备树
    /// </summary>
    public TreeGroupItemModel? AddGroup(TreeItemModel parent, string name, GroupType groupType)
    {
        if (parent == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        TreeGroupItemModel group;
        lock (_treeLock)
        {
            // OrderIndex equal to the current child count puts the new group at the end.
            group = new TreeGroupItemModel(new DeviceGroupModel
            {
                Pid = parent.Id,
                Name = name,
                Level = parent.Level + 1,
                Expand = true,
                OrderIndex = parent.Children.Count,
                GroupType = groupType,
                CreatedTime = DateTime.Now,
                UpdateTime = DateTime.Now
            }, new ObservableCollection<TreeItemModel>());
            _treeGroupDic[group.Id] = group;
            parent.AddToChildren(group);
        }

        // New groups are written right away rather than through the delayed queue.
        DeviceManager.Instance.AddOrUpdateDeviceGroupModel(group.DeviceGroupModel);
        _callback?.Invoke(_root);
        return group;
    }

    #endregion

    #region 设备增删

    /// <summary>
    /// 新增或更新设备（如虚拟设备）在设备树中的节点
    /// </summary>
    public void AddOrUpdateDevice(DeviceModel deviceModel)
    {
        // Takes the same path as a search result, including the auto-login check.
        OnDeviceModelChanged(deviceModel);
    }

    /// <summary>
    /// 从设备树与数据库删除这些设备
    /// </summary>
    public void RemoveDevices(IEnumerable<TreeDeviceItemModel> devices)
    {
        lock (_treeLock)
        {
            // ToList copies the input first, so the caller may pass a sequence that this loop
            // changes.
            foreach (var device in devices.ToList())
            {
                DetachFromParent(device);
                _treeDeviceDic.TryRemove(device.SN, out _);
                // Dropping the pending entry keeps the delayed write from passing the removed
                // device to UpdateDeviceModel.
                _pendingDevices.TryRemove(device.SN, out _);
                DeviceManager.Instance.RemoveDeviceModelBySn(device.SN);
            }
        }

        _callback?.Invoke(_root);
    }

    #endregion

    #region 移动

    /// <summary>
    /// 移到目标分组末尾；目标是设备时移到设备所在分组
    /// </summary>
    public void MoveSourceToGroup(TreeItemModel source, TreeItemModel target)
    {
        // A device target is replaced by the group it sits in, or the root if that group is
        // unknown. An index of -1 appends.
        var group = target is TreeGroupItemModel ? target : GetParentOrRoot(target?.Pid);
        MoveTo(source, group, -1);
        AfterMove();
    }

    public void MoveSourceToGroupBefore(TreeItemModel source, TreeItemModel target)
    {
        // Offset 0 inserts at the target's position and pushes the target down; offset 1 inserts
        // right after it.
        MoveBeside(source, target, 0);
        AfterMove();
    }

    public void MoveSourceToGroupAfter(TreeItemModel source, TreeItemModel target)
    {
        MoveBeside(source, target, 1);
        AfterMove();
    }

    public void BatchMoveDevicesToGroup(IEnumerable<TreeDeviceItemModel> devices, TreeItemModel targetGroup)
    {
        var group = targetGroup is TreeGroupItemModel ? targetGroup : GetParentOrRoot(targetGroup?.Pid);
        foreach (var device in devices.ToList())
        {
            MoveTo(device, group, -1);
        }
        AfterMove();
    }

    public void BatchMoveDevicesToGroupBefore(IEnumerable<TreeDeviceItemModel> devices, TreeItemModel target)
    {
        // Inserting each device right before the target keeps the devices in their given order.
        foreach (var device in devices.ToList())
        {
            MoveBeside(device, target, 0);
        }
        AfterMove();
    }

    public void BatchMoveDevicesToGroupAfter(IEnumerable<TreeDeviceItemModel> devices, TreeItemModel target)
    {
        // Each device goes after the previous one, so the given order is kept after the target.
        var anchor = target;
        foreach (var device in devices.ToList())
        {
            MoveBeside(device, anchor, 1);
            // The next device goes after the one just moved. For example, A then B moved after T
            // gives T, A, B.
            anchor = device;
        }
        AfterMove();
    }

    private void MoveBeside(TreeItemModel source, TreeItemModel target, int offset)
    {
        if (source == null || target == null || ReferenceEquals(source, target))
        {
            return;
        }

        // The parent comes from target.Pid, so the source joins the target's group.
        var parent = GetParentOrRoot(target.Pid);
        lock (_treeLock)
        {
            // Detaching first makes the target's index refer to the list without the source. For
            // example, with children [S, T] and offset 0, T is at 0 after removal and S is
            // inserted back at 0.
            DetachFromParent(source);
            int index = parent.Children.IndexOf(target);
            // If the target is not found under that parent, the source is appended at the end.
            MoveTo(source, parent, index < 0 ? -1 : index + offset);
        }
    }

    private void MoveTo(TreeItemModel source, TreeItemModel group, int index)
    {
        // A node cannot be moved into itself or into its own subtree, which would cut that subtree
        // off from the root.
        if (source == null || group == null || ReferenceEquals(source, group) || IsDescendant(group, source))
        {
            return;
        }

        lock (_treeLock)
        {
            var oldParent = DetachFromParent(source);
            // -1, or any index past the end, appends.
            if (index < 0 || index > group.Children.Count)
            {
                group.Children.Add(source);
            }
            else
            {
                group.Children.Insert(index, source);
            }

            // The moved node's Pid changes, and Level is rewritten through its whole subtree. The
            // affected parents' children get new OrderIndex values and are queued for the delayed
            // write.
            source.Pid = group.Id;
            SetLevel(source, group.Level + 1);
            Reindex(group);
            if (oldParent != null && !ReferenceEquals(oldParent, group))
            {
                Reindex(oldParent);
            }
        }
    }

    private TreeItemModel? DetachFromParent(TreeItemModel item)
    {
        var parent = GetParentOrRoot(item.Pid);
        // Tries the parent named by Pid first.
        if (parent.Children.Remove(item))
        {
            return parent;
        }

        // The item may sit under another node than its Pid says; search the groups.
        foreach (var group in _treeGroupDic.Values)
        {
            if (group.Children.Remove(item))
            {
                return group;
            }
        }

        return null;
    }

    /// <summary>
    /// Depth-first search of the ancestor's subtree, comparing nodes by reference.
    /// </summary>
    private static bool IsDescendant(TreeItemModel node, TreeItemModel ancestor)
    {
        foreach (var child in ancestor.Children)
        {
            if (ReferenceEquals(child, node) || IsDescendant(node, child))
            {
                return true;
            }
        }

        return false;
    }

    private static void SetLevel(TreeItemModel item, int level)
    {
        item.Level = level;
        foreach (var child in item.Children)
        {
            SetLevel(child, level + 1);
        }
    }

    /// <summary>
    /// OrderIndex becomes the position, so children [A, B, C] get 0, 1 and 2. Every child, device
    /// or group, is queued for writing.
    /// </summary>
    private void Reindex(TreeItemModel group)
    {
        for (int i = 0; i < group.Children.Count; i++)
        {
            var child = group.Children[i];
            child.OrderIndex = i;
            MarkDirty(child);
        }
    }

    private void MarkDirty(TreeItemModel item)
    {
        switch (item)
        {
            case TreeDeviceItemModel device:
                // Devices are keyed by serial number and groups by Id. Other item types are not
                // queued.
                _pendingDevices[device.DeviceModel.Sn] = device.DeviceModel;
                break;
            case TreeGroupItemModel group:
                _pendingGroups[group.Id] = group.DeviceGroupModel;
                break;
        }
    }

    private void AfterMove()
    {
        SchedulePersist();
        // Every move entry point schedules a write and notifies, even when MoveTo refused the
        // move.
        _callback?.Invoke(_root);
    }

    #endregion

    #region 落库

    private void SchedulePersist()
    {
        // Only the first caller since the last write starts a timer. Later callers inside the
        // window only add to the pending dictionaries.
        if (Interlocked.Exchange(ref _persistScheduled, 1) == 1)
        {
            return;
        }

        _ = Task.Run(async () =>
        {
            await Task.Delay(PersistDelayMilliseconds).ConfigureAwait(false);
            // The flag is cleared before writing, so a change that arrives during the write
            // schedules a new delayed write.
            Interlocked.Exchange(ref _persistScheduled, 0);
            PersistPending();
        });
    }

    private void PersistPending()
    {
        lock (_persistLock)
        {
            try
            {
                // Keys are copied first, and each entry is removed before it is written. An entry
                // added again concurrently stays queued for the next write.
                var devices = _pendingDevices.Keys.ToList()
                    .Select(sn => _pendingDevices.TryRemove(sn, out var d) ? d : null)
                    .Where(d => d != null)
                    .ToList();
                if (devices.Count > 0)
                {
                    // All devices go in one batch call. Groups are written one at a time.
                    DeviceManager.Instance.UpdateDeviceModel(devices);
                }

                foreach (var id in _pendingGroups.Keys.ToList())
                {
                    if (_pendingGroups.TryRemove(id, out var group))
                    {
                        DeviceManager.Instance.AddOrUpdateDeviceGroupModel(group);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown.
                NLogHelper.LogError("设备树落库失败", ex);
            }
        }
    }

    /// <summary>
    /// 立即写入尚未落库的设备与分组变更；超时后返回，不再等待
    /// </summary>
    public async Task FlushPendingDevicePersistAsync(TimeSpan timeout)
    {
        try
        {
            // WaitAsync limits only how long the caller waits. After a timeout, PersistPending
            // keeps running on the thread pool.
            await Task.Run(PersistPending).WaitAsync(timeout).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            NLogHelper.LogWarn($"设备树落库超时 timeout={timeout}", nameof(FlushPendingDevicePersistAsync));
        }
    }

    #endregion

    #region 登录

    /// <summary>
    /// 登录设备；成功时把账号、令牌、版本与功能配置写回设备并置为已登录
    /// </summary>
    public ConnectResult Connect(bool autoLogin, string password, DeviceModel deviceModel, bool isRetry)
    {
        IAuthRepository authRepository = new GatewayAuthRespository(deviceModel);
        var result = authRepository.Connect(autoLogin, password, isRetry: isRetry);
        // Only a ConnectSuccess updates DeviceManager. Any other result is returned to the caller
        // unchanged.
        if (result is ConnectSuccess success)
        {
            DeviceManager.Instance.UpdateDeviceStatusInfo(deviceModel.Sn,
                new DeviceUpdateModel(DeviceStatus.OnlineLogged, success.Token, success.Username, success.Password,
                    success.AutoLogin, success.SFConfig, success.Version));
        }

        // A null result is logged with an empty type name.
        NLogHelper.LogInfo($"登录设备 {deviceModel.Sn} 结果 {result?.GetType().Name}");
        return result;
    }

    public void LoginOut(DeviceModel deviceModel)
    {
        IAuthRepository authRepository = new GatewayAuthRespository(deviceModel);
        authRepository.DisConnect();
        // The auto-login state for this serial number is cleared after disconnecting.
        AutoLoginHelper.Instance.Reset(deviceModel.Sn);
    }

    public bool IsDeviceAutoLogining(string sn) => AutoLoginHelper.Instance.IsAutoLogining(sn);

    /// <summary>
    /// 设备正在自动登录时登记回调并返回 true，否则返回 false
    /// </summary>
    public bool CheckDeviceIsAutoLoginingAndCallback(string sn, Action<bool> callback, string scene)
    {
        return AutoLoginHelper.Instance.AddCallbackIfAutoLogining(sn, callback, scene);
    }

    public void UpdateLoginStateFromLanguage()
    {
        DeviceManager.Instance.UpdateLoginStateFromLanguage();
    }

    #endregion

    #region 屏幕尺寸

    /// <summary>
    /// 设置屏幕尺寸并落库；0 表示回退到显示分辨率
    /// </summary>
    public void ResetScreenSize(DeviceModel deviceModel, int width, int height)
    {
        if (deviceModel == null)
        {
            return;
        }

        // The values are stored even when 0.
        deviceModel.ScreenWidth = width;
        deviceModel.ScreenHeight = height;
        // Written immediately rather than through the delayed queue.
        DeviceManager.Instance.UpdateDeviceModel(new List<DeviceModel> { deviceModel });
        if (_treeDeviceDic.TryGetValue(deviceModel.Sn, out var item))
        {
            // The tree text is rebuilt from Width and Height, not from the values just passed in.
            item.Resolution = $"{deviceModel.Width}*{deviceModel.Height}";
        }
    }

    /// <summary>
    /// 设备上报的分辨率；与当前相同时不做处理
    /// </summary>
    public void ResetScreenSizeFromDevice(DeviceModel deviceModel, int width, int height)
    {
        // Skips the write when the device reports the size already stored.
        if (deviceModel == null || (deviceModel.ScreenWidth == width && deviceModel.ScreenHeight == height))
        {
            return;
        }

        ResetScreenSize(deviceModel, width, height);
    }

    /// <summary>
    /// 向设备读取实际分辨率并更新
    /// </summary>
    public void UpdateScreenSize(DeviceModel deviceModel)
    {
        var repository = new DeviceControlRepositories(deviceModel).ScreenControlRepository;
        // Nothing happens when there is no screen-control repository or the read fails; only a
        // successful result with data updates the size.
        repository?.GetRealScreenResolution(result =>
        {
            if (result is { IsSuccess: true, Data: not null })
            {
                ResetScreenSize(deviceModel, result.Data.Width, result.Data.Height);
            }
        });
    }

    #endregion
}
