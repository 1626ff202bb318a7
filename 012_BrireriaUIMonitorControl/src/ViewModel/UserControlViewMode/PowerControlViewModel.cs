/*
 * Drives the power-control settings page for the selected device by wrapping a
 * PowerCommonViewModel that holds the buttons and flags. ReadbackPower is the load path. It checks
 * function-power support, runs LoadPowerData (config, mode buttons, relay and function power, then
 * label policies) and reads the custom video-source mode. The outcome is mapped onto LoadType.
 * Commands either forward to the shared view model or open restart, timed-restart and
 * timing-policy dialogs, and a busy flag keeps loads from overlapping.
 */
using NPOI.HSSF.Record;
using Brireria.Base.Log;
using Brireria.Bll.Device.Control;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.ViewModel.Home;
using Brireria.UI.MonitorControl.View.UserControlView.ControlChildView;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Brireria.UI.Common.Enum;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device;
using Base.MessageCenter;
using System.Threading.Tasks;
using Brireria.UI.Common.Component;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.MonitorControl.View.UserControlView;
using brireria.Core.Device.Model.Protocol;
using Brireria.Bll.Device.Model.AMT.Enums;
using Brireria.Base.FrameRouter.Service;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class PowerControlViewModel : AbsSettingControlViewModel
    {
        /// <summary>
        /// Created once in the constructor with SetEnable as its enable callback, so it can switch
        /// this page's Enable.
        /// </summary>
        private readonly PowerCommonViewModel _powerCommonViewModel;
        public PowerCommonViewModel PowerCommonViewModel => _powerCommonViewModel;
        /// <summary>
        /// The device selected in the tree (set by OnTreeItemModelChanged).
        /// </summary>
        private DeviceModel? CurrentDeviceModel => amt;
        private bool _isMFNExsit;
        private LoadType _loadType = LoadType.Loaded;
        private bool _enable = true;
        private bool _powerModuleStatus;
        private bool _isPowerLabelEnable;
        /// <summary>
        /// Set while ReadbackPower runs, so a second call returns false instead of loading twice.
        /// </summary>
        private bool _isLoading;
        private bool _isdaptiveMode;
        /// <summary>
        /// Besides returning the title, it starts a relay info refresh, without awaiting it, when
        /// the service config has RelayPower.
        /// </summary>
        public override string GetTitle()
        {
            if (PowerService.Instance.GetPowerConfig()?.RelayPower == true)
            {
                _powerCommonViewModel.GetRelayPowerInfo();
            }
            return ResourceDictionaryManager.GetResource("PowerControlText");
        }
        /// <summary>
        /// Hides the parent's apply button, since OnApply only returns true. It then starts a
        /// readback that is not awaited, which moves the page to Loading and then to Loaded or
        /// Fail.
        /// </summary>
        protected override void OnUpdateDeviceModel(DeviceModel deviceModel)
        {
            OnUpdateParentHandle?.Invoke(new MonitorHomeSettingUpdateInfo() { IsShowApplyBtn = false});
            if (CurrentDeviceModel == null)
            {
                NLogHelper.LogInfo(LogModuleType.MonitorControl, "deviceModel is null");
                return;
            }
            ReadbackPower();
        }
        /// <summary>
        /// A readback requested by the parent keeps the current LoadType unless it is Fail, and
        /// reports failure through a result box instead.
        /// </summary>
        public override Task<bool> OnReadBack()
        {
           return ReadbackPower(false);
        }
        public override Task<bool> OnApply()
        {
            return Task.FromResult(true);
        }
        public PowerControlViewModel()
        {
            _powerCommonViewModel = new PowerCommonViewModel(SetEnable);
        }
        public bool IsMFNExsit
        {
            get { return _isMFNExsit; }
            set { SetProperty(ref _isMFNExsit, value); }
        }
        public LoadType LoadType
        {
            get { return _loadType; }
            set { SetProperty(ref _loadType, value); }
        }
        public bool PowerModuleStatus
        {
            get { return _powerModuleStatus; }
            set { SetProperty(ref _powerModuleStatus, value); }
        }

        public bool IsPowerLabelEnable
        {
            get { return _isPowerLabelEnable; }
            set { SetProperty(ref _isPowerLabelEnable, value); }
        }
        public bool Enable
        {
            get { return _enable; }
            set { SetProperty(ref _enable, value); }
        }
        public ICommand ModeSwitch
        {
            get { return new DelegateCommand<string>(_powerCommonViewModel.OnModeSwitch); }
        }
        public ICommand TimeingOpera
        {
            get { return new DelegateCommand<object>(OnTimeingOpera); }
        }
        public ICommand OpenCommand
        {
            get { return new DelegateCommand<PowerButtonModel>(_powerCommonViewModel.OnOpenCommand); }
        }
        public ICommand CloseCommand
        {
            get { return new DelegateCommand<PowerButtonModel>(_powerCommonViewModel.OnCloseCommand); }
        }
        public ICommand TimePolicyCheckCommand
        {
            get { return new DelegateCommand<PowerButtonModel>(_powerCommonViewModel.OnTimePolicyCheckCommand); }
        }

        public ICommand TimePolicyConfigCommand
        {
            get { return new DelegateCommand<PowerButtonModel>(_powerCommonViewModel.OnTimePolicyConfigCommand); }
        }

        public ICommand RestartCommand
        {
            get { return new DelegateCommand<object>(SendRestart, (arg) => true); }
        }
        public ICommand RestartTimeCommand
        {
            get { return new DelegateCommand<object>(SendTimeRestart, (arg) => true); }
        }
        public ICommand RetryCommand
        {
            get { return new DelegateCommand<object>(Retry, (arg) => true); }
        }

        private void Retry(object obj)
        {
            ReadbackPower();
        }
        public void SetEnable(bool enable)
        {
            Enable = enable;
        }
        /// <summary>
        /// With isUpdateLoadType true, the page shows Loading and ends Loaded or Fail. With false
        /// and a current state of Loaded, the only visible change is a failure box; from Fail it
        /// moves to Loading and then to the result, like a full load. LoadType is set before the
        /// busy check. An overlapping call may therefore switch to Loading and return false, and
        /// the running call then sets the final state because it sees Loading.
        /// </summary>
        public async Task<bool> ReadbackPower(bool isUpdateLoadType = true)
        {
            if (isUpdateLoadType || _loadType == LoadType.Fail)
            {
                LoadType = LoadType.Loading;
            }
            if (_isLoading)
            {
                return false;
            }
            _isLoading = true;
            IsMFNExsit = IsMFNSupport();
            bool isSuccess = await LoadPowerData();
            if (isSuccess)
            {
                // The video-source mode is read only after the power data loaded, and its failure
                // also fails the readback.
                isSuccess = await GetSwitchCustomVideoSourceMode();
            }
            _isLoading = false;
            if (isUpdateLoadType || _loadType == LoadType.Loading)
            {
                LoadType = isSuccess ?LoadType.Loaded : LoadType.Fail;
            }
            if (!isUpdateLoadType)
            {
                if (!isSuccess)
                {
                    ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("Common_ReadBackFailed"), ResourceDictionaryManager.GetResource("PowerControlText")), ResultType.Fail, 3);
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// False when the device, its SFConfig or its PowerManager is missing; true when either
        /// function-power flag is set.
        /// </summary>
        private bool IsMFNSupport()
        {
            return CurrentDeviceModel?.SFConfig?.ConfigInfo.PowerManager is { FunctionPowerManager: true } or { FunctionPower: true };
        }
        /// <summary>
        /// The steps run in a fixed order. The list is cleared, GetMode appends the base pair, the
        /// relay pair is merged, function power is read, and label policies are applied last to the
        /// finished list. The first failing step returns false, and later steps do not run.
        /// </summary>
        public async Task<bool> LoadPowerData()
        {
            PowerModuleStatus = true;
            _powerCommonViewModel.PowerConfig = PowerService.Instance.GetPowerConfig();
            // A missing config, or one with neither relay nor function power, is not a failure:
            // the module is hidden and the load counts as successful.
            if (_powerCommonViewModel.PowerConfig == null || (!_powerCommonViewModel.PowerConfig.RelayPower && !_powerCommonViewModel.PowerConfig.FunctionPower))
            {
                PowerModuleStatus = false;
                return true;
            }
            IsPowerLabelEnable = _powerCommonViewModel.PowerConfig.LabelEnable;
            SetEnable(true);
            _powerCommonViewModel.PowerButtonModels.Clear();
            if (!await _powerCommonViewModel.GetMode())
            {
                NLogHelper.LogError($"LoadPowerData GetMode Failed！");
                return false;
            }
            if (_powerCommonViewModel.PowerConfig.RelayPower)
            {
                if (!await _powerCommonViewModel.GetRelayPowerSwitchInfo())
                {
                    NLogHelper.LogError($"LoadPowerData GetRelayPowerSwitchInfo Failed！");
                    return false;
                }
            }
            else
            {
                NLogHelper.LogInfo($"LoadPowerData GetRelayPowerInfo RelayPower is not support");
            }
            if (_powerCommonViewModel.PowerConfig.FunctionPower)
            {
                if (!await _powerCommonViewModel.GetFunPowerInfo())
                {
                    NLogHelper.LogError($"LoadPowerData GetFunPowerInfo Failed！");
                    return false;
                }
            }
            else
            {
                NLogHelper.LogInfo($"LoadPowerData GetFunPowerInfo FunctionPower is not support");
            }
            if (IsPowerLabelEnable)
            {
                // A temporary PowerTimeSetVM is used only to fetch the policies, which are copied
                // into a new collection on the shared view model.
                PowerTimeSetVM powerTimeSetVM = new PowerTimeSetVM(null);
                if (!await powerTimeSetVM.GetPowerPolicyInfo())
                {
                    NLogHelper.LogError($"LoadPowerData GetPowerPolicyInfo Failed！");
                    return false;
                }
                _powerCommonViewModel.PowerLabelPolicyModel = new ObservableCollection<PowerLabelPolicyModel>(powerTimeSetVM.AllPowerLabelPolicyList.ToList());
                InitPowerButtonPowerPolicyStatus(_powerCommonViewModel.PowerLabelPolicyModel, _powerCommonViewModel.PowerButtonModels);
            }
            return true;
        }

        /// <summary>
        /// Each button takes Enable from the policy whose Type equals its PowerName, else false.
        /// For example, a list with Power enabled and no Standby entry gives Power true and Standby
        /// false. A null list or null button collection leaves the buttons as they are.
        /// </summary>
        private void InitPowerButtonPowerPolicyStatus(ObservableCollection<PowerLabelPolicyModel> powerTimingPolicyList, ObservableCollection<PowerButtonModel> powerButtonModels)
        {
            if (powerTimingPolicyList == null || powerButtonModels == null)
            {
                return;
            }
            foreach (PowerButtonModel buttonModel in powerButtonModels)
            {
                if (string.IsNullOrEmpty(buttonModel.PowerName))
                {
                    buttonModel.TimePolicyEnable = false;
                    continue;
                }
                PowerLabelPolicyModel? powerLabelModel = powerTimingPolicyList.FirstOrDefault(p => p.Type == buttonModel.PowerName);
                buttonModel.TimePolicyEnable = powerLabelModel != null ? powerLabelModel.Enable : false;
            }
        }

        private void SendRestart(object obj)
        {
            DialogWindow dialogWindow = new DialogWindow(true);
            DialogBoxViewModel dataContext = dialogWindow.DataContext as DialogBoxViewModel;
            if (dataContext != null)
            {
                dataContext.SetDialogType(DialogType.Confirm);
                dataContext.Content = ResourceDictionaryManager.GetResource("Control_ReStatrWarning");
                dataContext.ContentTip = ResourceDictionaryManager.GetResource("Control_ReStatrWarningTip");
                dataContext.TipsVisibility = System.Windows.Visibility.Visible;
                dataContext.ConfirmCallback = SendRestart;
                dialogWindow.ShowDialog();
            }
        }
        /// <summary>
        /// Serial number and device type are captured before the reboot request, so the callback
        /// acts on the device selected when it was sent. The tracking call reads CurrentDeviceModel
        /// at callback time.
        /// </summary>
        private void SendRestart()
        {
            string? snTemp = CurrentDeviceModel?.Sn;
            var deviceType = CurrentDeviceModel?.DeviceType;
            RebootService.Instance.Reboot(async (result) =>
            {
                bool isSuccess = result != null && result.IsSuccess;
                string errorMessage = result?.OriginalMessage ?? string.Empty;
                MonitorControlTrackingUtil.TrackReboot(ControlPageName.DeviceControl,CurrentDeviceModel, isSuccess, errorMessage);
                if (isSuccess)
                {
                    // For a virtual device the status is not simulated. For other devices the UI is
                    // marked disconnected after 3 seconds and a "Restarting" message is published.
                    if (deviceType != DeviceType.VirtualDevice)
                    {
                        await Task.Delay(3000);
                        if (!string.IsNullOrEmpty(snTemp))
                        {
                            //3s内不会更新，模拟重启状态
                            DeviceManager.Instance.UpdateDeviceStatusInfo(snTemp, new DeviceUpdateModel(DeviceStatus.Disconnected));
                            MessageCenter.Instance.Publish(this, new MessageEventArgs("Restarting", snTemp), System.Windows.Threading.DispatcherPriority.DataBind);
                        }
                    }
                }
                else
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RestartFailed"), ResultType.Fail, 3);
                }
            });
        }
        /// <summary>
        /// Data is loaded before the modal dialog opens; the cast throws if the view's DataContext
        /// is not a RestartTimeSetVM.
        /// </summary>
        private void SendTimeRestart(object obj)
        {
            RestartTimeSetView restartTimeSetView = new RestartTimeSetView();
            ((RestartTimeSetVM)restartTimeSetView.DataContext).LoadData();
            restartTimeSetView.ShowDialog();
        }

        /// <summary>
        /// Turns the callback-based service call into a Task through a TaskCompletionSource.
        /// Success writes DelayTime (0 when Data is null) but, unlike the async method on
        /// PowerCommonViewModel, does not refresh IsDelayMode or the tip flags.
        /// </summary>
        public Task<bool> GetFunDelayTime()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            PowerService.Instance.GetFunDelayTime((result) =>
            {
                if (result != null && result.IsSuccess)
                {
                    _powerCommonViewModel.DelayTime = result.Data?.DelayTime ?? 0;
                    tcs.SetResult(true);
                }
                else
                {
                    tcs.SetResult(false);
                }
            });
            return tcs.Task;
        }
        /// <summary>
        /// The dialog works on the live button collection, and ShowDialog blocks until it closes.
        /// Only a successful save turns timing mode on, and the IsTimingMode setter then recomputes
        /// button status and the delay flag.
        /// </summary>
        private void OnTimeingOpera(object obj)
        {
            PowerTimeSetView powerTimeSetView = new PowerTimeSetView();
            PowerTimeSetVM dataContext = (PowerTimeSetVM)powerTimeSetView.DataContext;
            dataContext.PowerTypeList = _powerCommonViewModel.PowerButtonModels;
            dataContext.LoadData();
            powerTimeSetView.ShowDialog();
            if (dataContext.IsSetSucceed)
            {
                _powerCommonViewModel.IsTimingMode = true;
            }
        }
        public ICommand PeripheralSettingCommand
        {
            get
            {
                // Opens the output-peripherals details view on its first tab; nothing happens when
                // no settings router is registered.
                return new DelegateCommand<object>((res) =>
                {
                    Dictionary<string, object> param = new Dictionary<string, object>() { { "ViewType", MonitorHomeSettingDetailsViewType.OutputPeripherals }, { "DisplayTab", 0 } };
                    RouterManager.Instance.MonitorHomeSettingRouter?.NavigateTo(MonitorHomeSettingNavigationRouterName.DetailsView, param);
                }, (arg) => true);
            }
        }
        public bool IsAdaptiveMode
        {
            get { return _isdaptiveMode; }
            set { SetProperty(ref _isdaptiveMode, value); }
        }

        /// <summary>
        /// Devices without custom video-source switching count as a successful read with adaptive
        /// mode off. Otherwise IsAdaptiveMode is true only when the service returns 2, and the
        /// service's success flag becomes the result.
        /// </summary>
        private async Task<bool> GetSwitchCustomVideoSourceMode() 
        {
            NLogHelper.LogDebug(LogModuleType.VPlayer, $"GetSwitchCustomVideoSourceMode start");
            if(CurrentDeviceModel?.SFConfig?.ConfigInfo.Resolution.CustomVideoSourceModeSwitching != true)
            {
                this.IsAdaptiveMode = false;
                return true;
            }
            var result = await VideoSourceService.Instance.GetVideoSouthModeAsync();
            this.IsAdaptiveMode = (result.Data == 2);
            return result.IsSuccess;
        }
    }
}
