/*
 * Drives the monitor home page and manages a quick configuration dialog for each device. A static
 * dictionary keyed by device serial number holds dialog view models that still have an active
 * task. Because it is static, every instance of this class shares it. Selecting a device hides the
 * dialog, storing it if a task is running. It then clears the previous device's program list
 * cache, forwards the selection to the program view model, and restores any stored dialog for the
 * new device. OnLoaded and OnUnLoad pair the high-level login subscription with restoring and
 * suspending the dialog. A logout message discards the visible dialog and the whole cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.View.Home;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.UI.MonitorControl.ViewModel.Home;
using Brireria.Base.Utils.Models;
using Brireria.Base.FrameRouter.Navigation;
using Brireria.Base.FrameRouter.Service;
using BLL.Program;
using Base.MessageCenter;
using Brireria.UI.MonitorControl.ViewModel.QuickConfig;
using System.Windows.Threading;

namespace Brireria.UI.MonitorControl.ViewModel
{
    public class MonitorHomeViewModel : UiDeviceSelectedViewModel
    {
        // 用于暂存并恢复弹窗状态（跨设备切换时仅在同一 SN 回到时恢复）。
        private static readonly Dictionary<string, QuickConfigViewModel> _quickConfigViewModelCache = [];
        /// <summary>
        /// Holds the serial number of the selected device, or null when a non-device node is
        /// selected. It decides which program cache to clear and which dialog to restore.
        /// </summary>
        private string _currentDeviceSN;
        /// <summary>
        /// This flag keeps repeated OnLoaded calls from subscribing twice. It also lets OnUnLoad
        /// unsubscribe only when a subscription exists.
        /// </summary>
        private bool _isHeightLevelLoginSubscribed;
        private bool _isQuickConfigDialogVisible;
        private QuickConfigViewModel _quickConfigViewModel;
        public MonitorHomeViewModel()
            : base(false)
        {
        }
        /// <summary>
        /// 高等级登录状态变化
        /// </summary>
        /// <param name="sender">消息发送者</param>
        /// <param name="e">消息事件参数</param>
        private void OnIsHighLevelLoginMessage(object sender, global::Base.MessageCenter.MessageEventArgs e)
        {
            // Only a boxed false triggers cleanup; true or non-bool data is ignored.
            if (e.Data is bool isLogin && !isLogin)
            {
                // 高等级退出后清理弹窗内容，避免残留旧状态。
                IsQuickConfigDialogVisible = false;
                QuickConfigViewModel = null;
                // Called without an argument, this empties the whole shared cache, including
                // dialogs suspended for other devices.
                ClearQuickConfigCache();
            }
        }
        /// <summary>
        /// 首页节目控制  ViewModel
        /// </summary>
        public MonitorHomeProgramViewModel HomeProgramViewModel { get; set; }
        /// <summary>
        /// 显示快速发送弹窗的回调
        /// </summary>
        public Action<DeviceModel> ShowQuickConfigDialogAction { get; set; }
        /// <summary>
        /// 快速配置弹窗是否可见
        /// </summary>
        public bool IsQuickConfigDialogVisible
        {
            get => _isQuickConfigDialogVisible;
            set
            {
                _isQuickConfigDialogVisible = value;
                RaisePropertyChanged("IsQuickConfigDialogVisible");
            }
        }
        /// <summary>
        /// 快速配置弹窗 ViewModel
        /// </summary>
        public QuickConfigViewModel QuickConfigViewModel
        {
            get => _quickConfigViewModel;
            set
            {
                _quickConfigViewModel = value;
                RaisePropertyChanged("QuickConfigViewModel");
            }
        }
        /// <summary>
        /// 显示快速发送弹窗（由外部调用）
        /// </summary>
        /// <param name="deviceModel">设备模型</param>
        public void ShowQuickConfigDialog(DeviceModel deviceModel)
        {
            // Devices that are null or not in OnlineLogged status are ignored. Whatever dialog is
            // currently shown stays as it is.
            if (deviceModel == null || deviceModel.Status != DeviceStatus.OnlineLogged)
            {
                return;
            }
            // 若有暂存则直接复用暂存实例。
            if (_quickConfigViewModelCache.TryGetValue(deviceModel.Sn, out var cachedViewModel))
            {
                // The entry is taken out of the cache so that only the visible dialog holds it.
                // This path assigns the instance directly, without the RegisterHandlers and
                // RefreshCommandStates calls made on restore.
                _quickConfigViewModelCache.Remove(deviceModel.Sn);
                QuickConfigViewModel = cachedViewModel;
            }
            else
            {
                QuickConfigViewModel = new QuickConfigViewModel(deviceModel);
            }
            IsQuickConfigDialogVisible = true;
        }
        /// <summary>
        /// 关闭快速配置弹窗
        /// </summary>
        public void HideQuickConfigDialog()
        {
            // 用户主动关闭时仍清理缓存，避免违背点击“取消”后不应恢复的交互预期。
            if (QuickConfigViewModel != null)
            {
                // Closing through this method drops any cached entry for that serial number. The
                // dialog is not stored for later.
                _quickConfigViewModelCache.Remove(QuickConfigViewModel.DeviceSN);
            }
            IsQuickConfigDialogVisible = false;
            QuickConfigViewModel = null;
        }
        /// <summary>
        /// 关闭弹窗前处理挂起逻辑：有任务挂起缓存，无任务直接关闭。
        /// </summary>
        private void SuspendOrCloseQuickConfigDialog()
        {
            // Returns without effect when no dialog is showing, so calling this twice is harmless.
            if (!IsQuickConfigDialogVisible || QuickConfigViewModel == null)
            {
                return;
            }
            // With an active task, the instance is stored, overwriting any earlier entry for the
            // same serial number. Without one, it is simply discarded. Either way the dialog is
            // hidden below.
            if (QuickConfigViewModel.HasActiveTask)
            {
                // 本次切换/离开暂存实例，后续切回时只隐藏恢复并置于前方。
                _quickConfigViewModelCache[QuickConfigViewModel.DeviceSN] = QuickConfigViewModel;
            }
            IsQuickConfigDialogVisible = false;
            QuickConfigViewModel = null;
        }
        /// <summary>
        /// 若目标设备存在弹窗暂存，则恢复弹窗显示。
        /// </summary>
        /// <param name="deviceSN">目标设备序列号</param>
        private void TryRestoreQuickConfigDialog(string deviceSN)
        {
            if (_quickConfigViewModelCache.TryGetValue(deviceSN, out var cachedViewModel))
            {
                _quickConfigViewModelCache.Remove(deviceSN);
                // The instance is taken out of the cache, its handlers are registered again, and
                // its commands are refreshed before it becomes the visible dialog.
                cachedViewModel.RegisterHandlers();
                cachedViewModel.RefreshCommandStates();
                QuickConfigViewModel = cachedViewModel;
                IsQuickConfigDialogVisible = true;
            }
        }
        /// <summary>
        /// 清理弹窗暂存缓存。
        /// </summary>
        /// <param name="deviceSN">序列号为空时清理全部缓存</param>
        private void ClearQuickConfigCache(string deviceSN = null)
        {
            // Only null clears everything. An empty string is removed as an ordinary key.
            if (deviceSN != null)
            {
                _quickConfigViewModelCache.Remove(deviceSN);
                return;
            }
            _quickConfigViewModelCache.Clear();
        }
        /// <summary>
        /// 处理设备树选择切换：挂起弹窗 + 删除旧设备节目缓存。
        /// </summary>
        /// <param name="model">设备树节点模型</param>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            // This must run first, while QuickConfigViewModel still belongs to the device being
            // left.
            SuspendOrCloseQuickConfigDialog();
            var previousDeviceSN = _currentDeviceSN;
            string currentDeviceSN = null;
            if (model is TreeDeviceItemModel deviceItemModel)
            {
                // This stays null when the node has no DeviceModel.
                currentDeviceSN = deviceItemModel.DeviceModel?.Sn;
            }
            // Example: switching from device A to device B clears A's program list cache.
            // Reselecting A clears nothing. Moving from A to a non-device node (current null) also
            // clears A.
            if (!string.IsNullOrEmpty(previousDeviceSN) &&
                previousDeviceSN != currentDeviceSN)
            {
                NormalSingleton<DeviceProgramManager>.Instance.ClearDeviceProgramListCacheBySn(previousDeviceSN);
            }
            _currentDeviceSN = currentDeviceSN;
            (HomeProgramViewModel as IDeviceChangedViewModel)?.OnTreeItemModelChanged(model);
            if (!string.IsNullOrEmpty(currentDeviceSN))
            {
                // The restore runs after the program view model has been updated, so a reappearing
                // dialog opens with the new device already selected.
                TryRestoreQuickConfigDialog(currentDeviceSN);
            }
        }
        /// <summary>
        /// 当前界面加载中所需要默认的的路由信息
        /// 1、需要在NavigationRouter上注册路由；    
        /// 2、并设置上Navigation的默认页面
        /// </summary>
        public override void OnLoaded()
        {
            base.OnLoaded();
            EnsureHeightLevelLoginSubscription();
            RouterManager.Instance.MonitorHomeSettingRouter?.RegisterRoute(MonitorHomeSettingNavigationRouterName.Setting, typeof(MonitorHomeSettingView), RouterPageStartType.Single);
            RouterManager.Instance.MonitorHomeSettingRouter?.RegisterRoute(MonitorHomeSettingNavigationRouterName.SettingDetails, typeof(MonitorHomeSettingDetailsView), RouterPageStartType.Multiple);
            RouterManager.Instance.MonitorHomeSettingRouter?.SetHomeRoute(MonitorHomeSettingNavigationRouterName.Setting, false);
            // On reload, a dialog that was stored during unload for the still-selected device is
            // shown again.
            if (!string.IsNullOrEmpty(_currentDeviceSN))
            {
                TryRestoreQuickConfigDialog(_currentDeviceSN);
            }
        }
        /// <summary>
        /// 主页面卸载时全局清理节目缓存
        /// </summary>
        public override void OnUnLoad()
        {
            RemoveHeightLevelLoginSubscription();
            if (!string.IsNullOrEmpty(_currentDeviceSN))
            {
                // Only the current device's program list is cleared. Earlier devices were already
                // cleared when the selection moved away from them.
                NormalSingleton<DeviceProgramManager>.Instance.ClearDeviceProgramListCacheBySn(_currentDeviceSN);
            }
            // Suspending here lets a dialog with an active task survive unload in the static
            // cache, so the next OnLoaded can bring it back.
            SuspendOrCloseQuickConfigDialog();
            base.OnUnLoad();
        }
        /// <summary>
        /// 订阅高等级登录消息。
        /// </summary>
        private void EnsureHeightLevelLoginSubscription()
        {
            if (_isHeightLevelLoginSubscribed)
            {
                return;
            }
            // The handler is dispatched on the main thread at DataBind priority, so it can set
            // bound properties directly.
            global::Base.MessageCenter.MessageCenter.Instance.Subscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage, false, DispatcherPriority.DataBind, MessageDispatchMode.MainThread);
            _isHeightLevelLoginSubscribed = true;
        }
        /// <summary>
        /// 取消高等级登录消息订阅。
        /// </summary>
        private void RemoveHeightLevelLoginSubscription()
        {
            if (!_isHeightLevelLoginSubscribed)
            {
                return;
            }
            global::Base.MessageCenter.MessageCenter.Instance.Unsubscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
            _isHeightLevelLoginSubscribed = false;
        }
    }
}
