/*
 * Backs the home settings page for the node selected in the tree. From the device's SFConfig and
 * the login level it derives visibility flags for history record, LED screen config, peripherals
 * and quick config, and it forwards each selection to the setting-item view models handed in
 * through InitializeAllViewModels. It also owns the quick config dialog. If a task is active when
 * the device changes or the page is left, the dialog is suspended into a static cache keyed by
 * serial number. It is restored when that device is selected again or the page is re-entered.
 * Dropping to a low-level login closes the dialog and empties the cache.
 */
using Base.MessageCenter;
using Brireria.Base.FrameRouter.ViewModel;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.Models;
using brireria.Core.Device.Model.Device;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using Brireria.UI.MonitorControl.ViewModel.Home.SettingItem;
using Brireria.UI.MonitorControl.ViewModel.QuickConfig;
using WPF.UI.Toolkit;

namespace Brireria.UI.MonitorControl.ViewModel.Home;

public class MonitorHomeSettingViewModel : UiDeviceSelectedViewModel, IRouterViewModelLifecycle
{
    /// <summary>
    /// Holds the last node passed to OnTreeItemSelectChanged. OnNavigatedTo reads it to restore a
    /// suspended dialog, and OnUnLoad clears it.
    /// </summary>
    private TreeItemModel? _currentTreeItemModel;

    private bool _isSupportLedScreenConifg;

    /// <summary>
    /// Computed from config on each read, so bindings learn of a change only through the
    /// PropertyChanged raised in OnIsHighLevelLoginMessage.
    /// </summary>
    public bool IsHighLevelLogin => Config.CommonAppConfig.IsHighLevelLogin;

    public bool IsSupportLedScreenConifg
    {
        get => _isSupportLedScreenConifg;
        // These flag setters raise PropertyChanged on every assignment, even when the value is
        // unchanged.
        set
        {
            _isSupportLedScreenConifg = value;
            RaisePropertyChanged(nameof(IsSupportLedScreenConifg));
        }
    }

    private bool _isHistoryRecord;
    public bool IsHistoryRecord
    {
        get => _isHistoryRecord;
        set
        {
            _isHistoryRecord = value;
            RaisePropertyChanged(nameof(IsHistoryRecord));
        }
    }

    private bool _isSupportQuickConfig;
    public bool IsSupportQuickConfig
    {
        get => _isSupportQuickConfig;
        set
        {
            _isSupportQuickConfig = value;
            RaisePropertyChanged(nameof(IsSupportQuickConfig));
        }
    }

    private bool _isSupportPeripheral;
    public bool IsSupportPeripheral
    {
        get => _isSupportPeripheral;
        set
        {
            _isSupportPeripheral = value;
            RaisePropertyChanged(nameof(IsSupportPeripheral));
        }
    }

    private bool _isQuickConfigDialogVisible;
    public bool IsQuickConfigDialogVisible
    {
        get => _isQuickConfigDialogVisible;
        set
        {
            _isQuickConfigDialogVisible = value;
            RaisePropertyChanged(nameof(IsQuickConfigDialogVisible));
        }
    }

    private QuickConfigViewModel? _quickConfigViewModel;
    public QuickConfigViewModel? QuickConfigViewModel
    {
        get => _quickConfigViewModel;
        set
        {
            _quickConfigViewModel = value;
            RaisePropertyChanged(nameof(QuickConfigViewModel));
        }
    }

    /// <summary>
    /// 保存应用设置中所有views的ViewModels，在离开该页面的时候可以统一销毁视图
    /// </summary>
    private List<ViewModelBase> _viewModelList = new List<ViewModelBase>();

    public MonitorHomeSettingViewModel() : base(false)
    {

    }

    /// <summary>
    /// The list is stored by reference, not copied, so the Clear in OnNavigatedAway empties the
    /// caller's list as well. Call this before SetQuickConfigDialogAction, which reaches only items
    /// already in the list.
    /// </summary>
    public void InitializeAllViewModels(List<ViewModelBase> viewModelList)
    {
        _viewModelList = viewModelList;
    }

    /// <summary>
    /// 保存快速配置对话框显示方法，供ViewModel调用
    /// </summary>
    public void SetQuickConfigDialogAction(Action<brireria.Core.Device.Model.Device.DeviceModel> action)
    {
        // 将action传递给相关的ViewModel
        foreach (var viewModel in _viewModelList)
        {
            // Only QuickConfigSettingItemViewModel entries receive the action; other items are
            // skipped.
            if (viewModel is QuickConfigSettingItemViewModel quickConfigVM)
            {
                quickConfigVM.SetShowQuickConfigDialogAction(action);
            }
        }
    }

    public void OnNavigatedTo(Dictionary<string, object> parameter = null)
    {
        EnsureHeightLevelLoginSubscription();

        // 检查是否有未完成的配置需要恢复
        if (_currentTreeItemModel is TreeDeviceItemModel deviceItemModel)
        {
            // On re-entry, the restore uses the node cached before leaving. After OnUnLoad that
            // node is null, and a missing or empty serial number skips the restore.
            string? deviceSN = deviceItemModel.DeviceModel?.Sn;
            if (!string.IsNullOrEmpty(deviceSN))
            {
                TryRestoreQuickConfigDialog(deviceSN);
            }
        }
    }

    public void OnPageShow()
    {

    }

    public void OnPageHide()
    {
    }

    public bool CanNavigatedAway()
    {
        return true;
    }

    public void OnNavigatedAway()
    {
        // 离开页面时，如果有正在进行的快速配置，挂起或关闭
        SuspendOrCloseQuickConfigDialog();
        // Clear empties the list shared with the caller. OnUnLoad instead swaps in a new list and
        // leaves the caller's list intact.
        _viewModelList.Clear();
        RemoveHeightLevelLoginSubscription();
    }

    public override void OnUnLoad()
    {
        RemoveHeightLevelLoginSubscription();
        _viewModelList = new List<ViewModelBase>();
        _currentTreeItemModel = null;
        base.OnUnLoad();
    }

    private void EnsureHeightLevelLoginSubscription()
    {
        // Unsubscribing before subscribing lets OnNavigatedTo run again and again while the single
        // Unsubscribe in RemoveHeightLevelLoginSubscription still undoes it.
        MessageCenter.Instance.Unsubscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
        MessageCenter.Instance.Subscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
    }

    private void RemoveHeightLevelLoginSubscription()
    {
        MessageCenter.Instance.Unsubscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
    }

    protected override void OnTreeItemSelectChanged(TreeItemModel treeItemModel)
    {
        // 在设备切换前，如果有正在进行的快速配置任务，挂起并切换
        SuspendOrCloseQuickConfigDialog();

        // 缓存当前选中的节点
        _currentTreeItemModel = treeItemModel;

        // 直接使用UiDispatcherHelper.Post异步执行，不阻塞设备切换
        UiDispatcherHelper.Post(() =>
        {
            // Posted at Background priority, so the selection change finishes first. A device node
            // reaches the children only when it is OnlineLogged, while other nodes are always
            // passed on. The lambda reads _viewModelList when it runs, so a list cleared or
            // replaced by then is the one enumerated.
            if (treeItemModel is TreeDeviceItemModel { Status: not brireria.Core.Device.Model.Device.DeviceStatus.OnlineLogged })
            {
                NLogHelper.LogInfo($"MonitorHomeSettingViewModel OnTreeItemSelectChanged device status {((TreeDeviceItemModel)treeItemModel).Status}, vmHash={this.GetHashCode()}");
                return;
            }

            foreach (var viewModel in _viewModelList)
            {
                if (viewModel is IDeviceChangedViewModel deviceChangedViewModel)
                {
                    deviceChangedViewModel.OnTreeItemModelChanged(treeItemModel);
                }
            }
        }, DispatcherPriority.Background);

        // Non-device selections skip this block, so these flags keep the previous device's values;
        // only IsSupportQuickConfig is recomputed below.
        if (treeItemModel is TreeDeviceItemModel deviceItemModel)
        {
            // Any null along the config path counts as no history record.
            IsHistoryRecord = deviceItemModel.DeviceModel?.SFConfig?.ConfigInfo?.Monitoring.HistoryRecord ?? false;

            // Needs both the screen config support bit and the model-id check; a null DeviceModel,
            // SFConfig or ConfigInfo gives false.
            IsSupportLedScreenConifg = deviceItemModel.DeviceModel != null
                && deviceItemModel.DeviceModel.SFConfig != null
                && deviceItemModel.DeviceModel.SFConfig.ConfigInfo != null
                && deviceItemModel.DeviceModel.SFConfig.ConfigInfo.ScreenConfig.IsSupport
                && brireria.Core.Device.Model.Device.DeviceModelExtension.IsSupportScreenConfigFromModelId(deviceItemModel.DeviceModel);
            // True when any one of power config, sensor board, radio frequency management or
            // traffic monitoring is supported.
            IsSupportPeripheral = deviceItemModel.DeviceModel != null
                && deviceItemModel.DeviceModel.SFConfig != null
                && deviceItemModel.DeviceModel.SFConfig.ConfigInfo != null
                && (deviceItemModel.DeviceModel.SFConfig.ConfigInfo.PowerManager.FunctionPowerConfig || deviceItemModel.DeviceModel.SFConfig.ConfigInfo.SensorBoard.IsSupportProduct || deviceItemModel.DeviceModel.SFConfig.ConfigInfo.RadioFrequencyManage.IsSupportProduct ||deviceItemModel.DeviceModel.SFConfig.ConfigInfo.Traffic.Monitoring_Control);

            // 检查是否有未完成的配置需要恢复
            string? deviceSN = deviceItemModel.DeviceModel?.Sn;
            if (!string.IsNullOrEmpty(deviceSN))
            {
                TryRestoreQuickConfigDialog(deviceSN);
            }
        }

        // 设备切换时更新快速配置可见性
        UpdateIsSupportQuickConfig();
    }

    private void OnIsHighLevelLoginMessage(object sender, MessageEventArgs e)
    {
        // Raised by hand because IsHighLevelLogin is computed and has no setter.
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsHighLevelLogin)));

        // 低等级登录时隐藏快速配置对话框
        if (!IsHighLevelLogin)
        {
            // On losing high level, the open dialog is dropped without being suspended.
            // ClearQuickConfigCache with no argument then removes the entries for every device
            // from the static cache, which all instances share.
            IsQuickConfigDialogVisible = false;
            QuickConfigViewModel = null;
            // 低等级登录时清空缓存
            ClearQuickConfigCache();
        }

        // 权限变化时更新可见性
        UpdateIsSupportQuickConfig();
    }

    /// <summary>
    /// 更新快速配置按钮可见性
    /// 可见性 = 高级用户登录 + 选中设备 + 设备支持备份回读功能
    /// </summary>
    private void UpdateIsSupportQuickConfig()
    {
        // 先检查高级登录状态和设备选择
        bool canShow = _currentTreeItemModel is TreeDeviceItemModel && IsHighLevelLogin;

        // canShow is false, for example, when a non-device node is selected or the login is low
        // level.
        if (!canShow)
        {
            IsSupportQuickConfig = false;
            return;
        }

        // 再检查设备是否支持备份回读功能
        bool isSupportBackAndRecover = false;
        if (_currentTreeItemModel is TreeDeviceItemModel deviceModel)
        {
            // Example: a high-level login on a device node whose
            // ConfigParam.IsSupportBackAndRecover is true gives true. A null anywhere along the
            // path gives false.
            isSupportBackAndRecover = deviceModel.DeviceModel?.SFConfig?.ConfigInfo?.ConfigParam?.IsSupportBackAndRecover ?? false;
        }

        IsSupportQuickConfig = canShow && isSupportBackAndRecover;
    }

    /// <summary>
    /// 显示快速配置对话框
    /// </summary>
    public void ShowQuickConfigDialog(DeviceModel deviceModel)
    {
        // 只响应在线设备
        if (deviceModel == null || deviceModel.Status != DeviceStatus.OnlineLogged)
            return;

        // 检查是否有缓存的配置（支持恢复未完成的快捷配置）
        if (_quickConfigViewModelCache.TryGetValue(deviceModel.Sn, out var cachedViewModel))
        {
            // 恢复挂起的配置
            _quickConfigViewModelCache.Remove(deviceModel.Sn);
            // A cached dialog for this serial number is taken out of the cache and shown as it is;
            // a device without one gets a new QuickConfigViewModel.
            QuickConfigViewModel = cachedViewModel;
            IsQuickConfigDialogVisible = true;
        }
        else
        {
            // 创建新的快速配置ViewModel
            QuickConfigViewModel = new QuickConfigViewModel(deviceModel);
            IsQuickConfigDialogVisible = true;
        }
    }

    /// <summary>
    /// 隐藏快速配置对话框
    /// </summary>
    public void HideQuickConfigDialog()
    {
        // 清除缓存（用户手动关闭时不保留挂起的配置）
        if (QuickConfigViewModel != null)
        {
            // Removing the entry for DeviceSN drops any suspended copy for this device, so
            // selecting it later restores nothing.
            _quickConfigViewModelCache.Remove(QuickConfigViewModel.DeviceSN);
        }

        IsQuickConfigDialogVisible = false;
        QuickConfigViewModel = null;
        
    }

    /// <summary>
    /// 挂起或关闭快速配置对话框
    /// 如果有正在进行的配置任务，则挂起保存到缓存；否则直接关闭
    /// </summary>
    private void SuspendOrCloseQuickConfigDialog()
    {
        // Does nothing when no dialog is open.
        if (!IsQuickConfigDialogVisible || QuickConfigViewModel == null)
            return;

        // 检查是否有正在进行的任务
        if (QuickConfigViewModel.HasActiveTask)
        {
            // 挂起：保存到缓存
            _quickConfigViewModelCache[QuickConfigViewModel.DeviceSN] = QuickConfigViewModel;
        }

        // A dialog with an active task was stored above under its DeviceSN, replacing any earlier
        // entry for that device. A dialog without one is simply dropped.
        IsQuickConfigDialogVisible = false;
        QuickConfigViewModel = null;
    }

    /// <summary>
    /// 尝试恢复挂起的配置任务
    /// </summary>
    private void TryRestoreQuickConfigDialog(string deviceSN)
    {
        // Restoring removes the entry, so each suspended dialog comes back at most once even
        // though both OnNavigatedTo and OnTreeItemSelectChanged try to restore.
        if (_quickConfigViewModelCache.TryGetValue(deviceSN, out var cachedViewModel))
        {
            _quickConfigViewModelCache.Remove(deviceSN);

            // 重新注册事件处理器（因为之前被取消了）
            cachedViewModel.RegisterHandlers();

            // 刷新命令状态
            cachedViewModel.RefreshCommandStates();

            QuickConfigViewModel = cachedViewModel;
            IsQuickConfigDialogVisible = true;
        }
    }

    /// <summary>
    /// 清空所有挂起的快速配置任务
    /// 在登录状态改变等情况下调用
    /// </summary>
    private void ClearQuickConfigCache(string? deviceSN = null)
    {
        // A serial number removes only that device's entry, and an unknown one is ignored. Null
        // empties the whole static cache.
        if (deviceSN != null)
        {
            // 清空指定设备的挂起任务
            _quickConfigViewModelCache.Remove(deviceSN);
        }
        else
        {
            // 清空所有挂起任务
            _quickConfigViewModelCache.Clear();
        }
    }

    // 挂起的快速配置任务缓存（设备SN -> ViewModel）
    private static readonly Dictionary<string, QuickConfigViewModel> _quickConfigViewModelCache = new();
}
