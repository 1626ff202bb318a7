/*
 * Builds and keeps in step the power buttons (Power and Standby) shown for a device, plus the
 * timing, delay, relay and function-power flags bound beside them. GetMode picks a builder by
 * device type. The builder reads standby and power switch data from PowerService, takes the timing
 * mode from the first standby record and appends two buttons. DealPowerData may then merge relay
 * data into the list. UpdatePowerMode, UpdatePowerButtonDelayOn and SetTipStatus derive each
 * button's Status, IsDelayCloud and TimePolicyEnable from these shared flags. Builders only
 * append, so LoadPowerData and GetPowerInfo clear PowerButtonModels before calling GetMode.
 */
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Brireria.Base.Log;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Device.Model.AMT;
using Brireria.UI.MonitorControl.View.UserControlView;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Device.Model.AMT.Enums;
using brireria.Core.Device;
using Base.MessageCenter;
using Brireria.UI.Common.Component;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.Device.ViewModel;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    /// <summary>
    /// 电源控制  供设备监控部分展示使用
    /// </summary>
    public partial class PowerCommonViewModel
    {
        /// <summary>
        /// Supplies the SwitchConfig display text and the LabelEnable switch; the button builders
        /// add no buttons while it is null.
        /// </summary>
        private brireria.Core.Device.Model.Device.PowerManager? _powerConfig;
        private bool _isOn;
        private bool _relayPowerStatus;
        private bool _funPowerStatus;
        private bool _powerLabelStatus;
        /// <summary>
        /// Backs IsDelayMode; SetTipStatus sets it whenever DelayTime is positive.
        /// </summary>
        private bool _isDelayOpen;
        private bool _isPowerTimeout;

        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        private readonly Action<bool> _enableSetAction;

        public PowerCommonViewModel()
        {
            _powerButtonModels = new ObservableCollection<PowerButtonModel>();
        }
        /// <summary>
        /// Keeps the callback both in the readonly field and in SetEnableAction;
        /// PowerControlViewModel passes its SetEnable here.
        /// </summary>
        public PowerCommonViewModel(Action<bool> enableSetAction)
        {
            _powerButtonModels = new ObservableCollection<PowerButtonModel>();
            _enableSetAction = enableSetAction;
            this.SetEnableAction = enableSetAction;
        }
        #region public property

        /// <summary>
        /// 电源配置
        /// </summary>
        public brireria.Core.Device.Model.Device.PowerManager? PowerConfig
        {
            get
            {
                return _powerConfig;
            }
            set
            {
                SetProperty(ref _powerConfig, value);
            }
        }

        /// <summary>
        /// 维保时间
        /// </summary>
        public int DelayTime { get; set; }

        /// <summary>
        /// Setting this re-derives button state. UpdatePowerMode runs first because
        /// UpdatePowerButtonDelayOn reads the Power button's Status, which UpdatePowerMode may just
        /// have changed. Both calls follow SetProperty unconditionally, so they run even when the
        /// value is unchanged. The builders write _isTimingMode directly, which skips both calls
        /// and the change notification.
        /// </summary>
        public bool IsTimingMode
        {
            get
            {
                return _isTimingMode;
            }
            set
            {
                SetProperty(ref _isTimingMode, value);
                UpdatePowerMode();
                UpdatePowerButtonDelayOn();
            }
        }

        public bool IsDelayMode
        {
            get
            {
                return _isDelayOpen;
            }
            set
            {
                SetProperty(ref _isDelayOpen, value);
            }
        }
        public bool IsPowerTimeout
        {
            get
            {
                return _isPowerTimeout;
            }
            set
            {
                SetProperty(ref _isPowerTimeout, value);
            }
        }


        /// <summary>
        /// 中继电源状态
        /// </summary>
        public bool RelayPowerStatus
        {
            get { return _relayPowerStatus; }
            set { SetProperty(ref _relayPowerStatus, value); }
        }
        /// <summary>
        /// Mfn电源状态
        /// </summary>
        public bool FunPowerStatus
        {
            get { return _funPowerStatus; }
            set { SetProperty(ref _funPowerStatus, value); }
        }
        /// <summary>
        /// 定时开关机管理状态
        /// </summary>
        public bool PowerLabelStatus
        {
            get { return _powerLabelStatus; }
            set { SetProperty(ref _powerLabelStatus, value); }
        }
        /// <summary>
        /// DealPowerData sets this to true when the relay Power switch is not reported as ON.
        /// </summary>
        public bool IsOn
        {
            get
            {
                return _isOn;
            }
            set
            {
                SetProperty(ref _isOn, value);
            }
        }


        #endregion


        /// <summary>
        /// Runs the same handler as TimePolicyConfigCommand; like the other command getters, each
        /// read creates a new DelegateCommand.
        /// </summary>
        public ICommand PowerTimingCommand
        {
            get
            {
                return new DelegateCommand<PowerButtonModel>(OnTimePolicyConfigCommand);
            }
        }

        public ICommand TimePolicyCheckCommand
        {
            get { return new DelegateCommand<PowerButtonModel>(OnTimePolicyCheckCommand); }
        }

        public ICommand TimePolicyConfigCommand
        {
            get { return new DelegateCommand<PowerButtonModel>(OnTimePolicyConfigCommand); }
        }

        public ICommand RestartCommand
        {
            get
            {
                return new DelegateCommand<object>(SendRestart);
            }
        }

        /// <summary>
        /// Only opens the confirmation box with the restart texts and hands SendRestart to it as
        /// ConfirmCallback. Nothing is shown if the window's DataContext is not a
        /// DialogBoxViewModel.
        /// </summary>
        private void SendRestart(object obj)
        {
            DialogWindow dialogWindow = new DialogWindow(true);
            DialogBoxViewModel dataContext = dialogWindow.DataContext as DialogBoxViewModel;
            if (dataContext != null)
            {
                dataContext.SetDialogType(Common.Enum.DialogType.Confirm);
                dataContext.Content = ResourceDictionaryManager.GetResource("Control_ReStatrWarning");
                dataContext.ContentTip = ResourceDictionaryManager.GetResource("Control_ReStatrWarningTip");
                dataContext.TipsVisibility =  Visibility.Visible;
                dataContext.ConfirmCallback = SendRestart;
                dialogWindow.ShowDialog();
            }
        }
       

        #region private method


        public async Task<bool> GetMode() 
        {
            // Builder table by device type: terminals (and virtual devices) get the Power and
            // Standby buttons with statuses and label policies. A missing device fails the load.
            Dictionary<DeviceType, Func<Task<bool>>> taskMap = new Dictionary<DeviceType, Func<Task<bool>>>()
            {
                { DeviceType.Terminal, SetCP5035APowerButtonModels },
                { DeviceType.VirtualDevice, SetCP5035APowerButtonModels }
            };
            // A null device model also ends here, and the log line then shows an empty type.
            if (CurrentDeviceModel == null || !taskMap.TryGetValue(CurrentDeviceModel.DeviceType, out Func<Task<bool>> taskFunc))
            {
                NLogHelper.LogError($"GetMode  deviceType is{CurrentDeviceModel?.DeviceType}");
                return false;
            }
            // A builder's false result fails the whole load; the builder in the table returns true
            // even when no button was added.
            if (!await taskFunc())
            {
                NLogHelper.LogError($"GetMode TaskException start");
                return false;
            }
            return true;
        }
        /// <summary>
        /// 封装内部自行判断当前模式并且更新PowerButtonModel
        /// </summary>
        public void UpdatePowerMode()
        {
            UpdatePowerMode(PowerButtonModels, _isTimingMode, PowerLabelPolicyModel);
        }


        /// <summary>
        /// Reads only the standby switch. Both buttons get ShowStatus false and no Status, and no
        /// mode update follows. UpdatePowerMode's non-timing branch would later leave both Status
        /// values false.
        /// </summary>
        private async Task<bool> SetCP6878sPowerButtonModels()
        {
            var standbyResult = await PowerService.Instance.GetSwitchUserData(SwitchType.Standby);
            NLogHelper.LogDebug(LogModuleType.VPlayer, $"GetSwitchUserData res:{standbyResult?.Data}");
            if (standbyResult != null && standbyResult.Data != null)
            {
                // Timing mode comes from the first standby record only. PowerMode 1 turns it on;
                // any other value or an empty list turns it off. A null result leaves the previous
                // value.
                _isTimingMode = standbyResult.Data.FirstOrDefault()?.PowerMode == 1;
            }
            if (_powerConfig != null)
            {
                PowerButtonModels.Add(new PowerButtonModel
                {
                    PowerName = "Power",
                    DisplayName =ResourceDictionaryManager.GetResource("Device_DeviceState"),
                    ShowStatus = false,
                    PowerType = 1,
                    NameDisplay = _powerConfig.SwitchConfig
                });
                PowerButtonModels.Add(new PowerButtonModel
                {
                    PowerName = "Standby",
                    DisplayName = ResourceDictionaryManager.GetResource("BtSwitch_Standby"),
                    ShowStatus = false,
                    PowerType = 3,
                    NameDisplay = _powerConfig.SwitchConfig,
                });
            }
            
            return true;
        }
        /// <summary>
        /// Same steps as the CP5035A builder, except the Power button uses the device-state caption
        /// instead of the power caption.
        /// </summary>
        private async Task<bool> SetCP5625PowerButtonModels()
        {
            var standbyResult = await PowerService.Instance.GetSwitchUserData(SwitchType.Standby);
            NLogHelper.LogDebug(LogModuleType.VPlayer, $"GetSwitchUserData result1:{standbyResult?.Data}");
            var powerResult = await PowerService.Instance.GetSwitchUserData(SwitchType.Power);
            NLogHelper.LogDebug(LogModuleType.VPlayer, $"GetSwitchUserData result2:{powerResult?.Data}");
            if (standbyResult != null && standbyResult.Data != null) {
                _isTimingMode = standbyResult.Data.FirstOrDefault()?.PowerMode == 1;
            }
            if(_powerConfig != null)
            {
                PowerButtonModels.Add(new PowerButtonModel
                {
                    PowerName = "Power",
                    DisplayName = ResourceDictionaryManager.GetResource("Device_DeviceState"),
                    ShowStatus = true,
                    PowerType = 1,
                    NameDisplay = _powerConfig.SwitchConfig,
                    Status = powerResult != null && powerResult.Data != null && powerResult.Data.FirstOrDefault()?.IsCurrent == true
                });
                PowerButtonModels.Add(new PowerButtonModel
                {
                    PowerName = "Standby",
                    DisplayName = ResourceDictionaryManager.GetResource("BtSwitch_Standby"),
                    ShowStatus = true,
                    PowerType = 3,
                    NameDisplay = _powerConfig.SwitchConfig,
                    Status = standbyResult != null && standbyResult.Data != null && standbyResult.Data.FirstOrDefault()?.IsCurrent == true
                });
            }
           
            UpdatePowerMode();
            return true;
        }
        private async Task<bool> SetCP5035APowerButtonModels()
        {
            // Standby is read before Power. Both results are only logged and null-checked, so a
            // failed read yields buttons whose Status is false rather than a failed load.
            var standbyResult = await PowerService.Instance.GetSwitchUserData(SwitchType.Standby);
            NLogHelper.LogDebug(LogModuleType.VPlayer, $"GetSwitchUserData result1:{standbyResult?.Data}");
            var powerResult = await PowerService.Instance.GetSwitchUserData(SwitchType.Power);
            NLogHelper.LogDebug(LogModuleType.VPlayer, $"GetSwitchUserData result2:{powerResult?.Data}");
            if (standbyResult != null && standbyResult.Data != null)
            {
                // Written to the field, not the property, so the mode update runs once at the end,
                // after the buttons exist.
                _isTimingMode = standbyResult.Data.FirstOrDefault()?.PowerMode == 1;
            }
            if (_powerConfig != null)
            {
                // Status is the first record's IsCurrent; a null result, null Data or an empty
                // list all give false.
                PowerButtonModels.Add(new PowerButtonModel
                {
                    PowerName = "Power",
                    DisplayName = ResourceDictionaryManager.GetResource("BtSwitch_Power"),
                    ShowStatus = true,
                    PowerType = 1,
                    NameDisplay = _powerConfig.SwitchConfig,
                    Status = powerResult != null && powerResult.Data != null && powerResult.Data.FirstOrDefault()?.IsCurrent == true
                });
                PowerButtonModels.Add(new PowerButtonModel
                {
                    PowerName = "Standby",
                    DisplayName = ResourceDictionaryManager.GetResource("BtSwitch_Standby"),
                    ShowStatus = true,
                    PowerType = 3,
                    NameDisplay = _powerConfig.SwitchConfig,
                    Status = standbyResult != null && standbyResult.Data != null && standbyResult.Data.FirstOrDefault()?.IsCurrent == true
                });
            }
            
            // Must follow the Add calls, since UpdatePowerMode returns early on an empty
            // collection. With timing off, this ends with Power true and Standby false.
            UpdatePowerMode();
            return true;
        }

        /// <summary>
        /// Same as the CP5035A builder, but it finishes with UpdatePowerModeCore, so label policies
        /// are not consulted.
        /// </summary>
        private async Task<bool> SetCP5630PowerButtonModels()
        {
            var standbyResult = await PowerService.Instance.GetSwitchUserData(SwitchType.Standby);
            NLogHelper.LogDebug(LogModuleType.VPlayer, $"SetCP5630PowerButtonModels result1:{standbyResult?.Data}");
            var powerResult = await PowerService.Instance.GetSwitchUserData(SwitchType.Power);
            NLogHelper.LogDebug(LogModuleType.VPlayer, $"SetCP5630PowerButtonModels result2:{powerResult?.Data}");
            if (standbyResult != null && standbyResult.Data != null)
            {
                _isTimingMode = standbyResult.Data.FirstOrDefault()?.PowerMode == 1;
            }
            if (_powerConfig != null)
            {
                PowerButtonModels.Add(new PowerButtonModel
                {
                    PowerName = "Power",
                    DisplayName = ResourceDictionaryManager.GetResource("BtSwitch_Power"),
                    ShowStatus = true,
                    PowerType = 1,
                    NameDisplay = _powerConfig.SwitchConfig,
                    Status = powerResult != null && powerResult.Data != null && powerResult.Data.FirstOrDefault()?.IsCurrent == true
                });
                PowerButtonModels.Add(new PowerButtonModel
                {
                    PowerName = "Standby",
                    DisplayName = ResourceDictionaryManager.GetResource("BtSwitch_Standby"),
                    ShowStatus = true,
                    PowerType = 3,
                    NameDisplay = _powerConfig.SwitchConfig,
                    Status = standbyResult != null && standbyResult.Data != null && standbyResult.Data.FirstOrDefault()?.IsCurrent == true
                });
            }
           
            UpdatePowerModeCore(PowerButtonModels, _isTimingMode);
            return true;
        }

        /// <summary>
        /// Behaves like the CP5630 builder apart from its log text.
        /// </summary>
        private async Task<bool> SetCP5631PowerButtonModels()
        {
            var standbyResult = await PowerService.Instance.GetSwitchUserData(SwitchType.Standby);
            NLogHelper.LogDebug(LogModuleType.VPlayer, $"SetCP5631PowerButtonModels result1:{standbyResult?.Data}");
            var powerResult = await PowerService.Instance.GetSwitchUserData(SwitchType.Power);
            NLogHelper.LogDebug(LogModuleType.VPlayer, $"SetCP5631PowerButtonModels result2:{powerResult?.Data}");
            if (standbyResult != null && standbyResult.Data != null)
            {
                _isTimingMode = standbyResult.Data.FirstOrDefault()?.PowerMode == 1;
            }
            if (_powerConfig != null)
            {
                PowerButtonModels.Add(new PowerButtonModel
                {
                    PowerName = "Power",
                    DisplayName = ResourceDictionaryManager.GetResource("BtSwitch_Power"),
                    ShowStatus = true,
                    PowerType = 1,
                    NameDisplay = _powerConfig.SwitchConfig,
                    Status = powerResult != null && powerResult.Data != null && powerResult.Data.FirstOrDefault()?.IsCurrent == true
                });
                PowerButtonModels.Add(new PowerButtonModel
                {
                    PowerName = "Standby",
                    DisplayName = ResourceDictionaryManager.GetResource("BtSwitch_Standby"),
                    ShowStatus = true,
                    PowerType = 3,
                    NameDisplay = _powerConfig.SwitchConfig,
                    Status = standbyResult != null && standbyResult.Data != null && standbyResult.Data.FirstOrDefault()?.IsCurrent == true
                });
            }
            
            UpdatePowerModeCore(PowerButtonModels, _isTimingMode);
            return true;
        }

        /// <summary>
        /// Builds a fresh Power/Standby pair from the relay switch data and hands it to
        /// DealPowerData, which merges it and refreshes the tip flags. When PowerConfig or the data
        /// is missing, it returns false without touching the buttons.
        /// </summary>
        public async Task<bool> GetRelayPowerSwitchInfo()
        {
            if (PowerConfig == null)
            {
                return false;
            }
            var data = await PowerService.Instance.GetSwitchData(SwitchType.RelayPower);
            if (data == null)
            {
                NLogHelper.LogError("GetRelayPowerInfo Failed:data is null!");
                return false;
            }
            // A switch counts as on only when its text equals "ON" exactly (ordinal comparison);
            // any other text, including other casing, is off.
            var relayPowerButtons = new List<PowerButtonModel>
            {
                new PowerButtonModel {PowerName = "Power", DisplayName =ResourceDictionaryManager.GetResource("BtSwitch_Power") ,Status = data.Power == "ON",PowerType = 1,ShowStatus = true,NameDisplay = PowerConfig.SwitchConfig},
                new PowerButtonModel {PowerName = "Standby", DisplayName =ResourceDictionaryManager.GetResource("BtSwitch_Standby") ,Status = data.Standby == "ON",PowerType = 3,ShowStatus = true,NameDisplay = PowerConfig.SwitchConfig},
            };
            // With no SwitchConfig text, each button shows its own caption as NameDisplay.
            if (string.IsNullOrEmpty(PowerConfig.SwitchConfig))
            {
                foreach (var item in relayPowerButtons)
                {
                    item.NameDisplay = item.DisplayName;
                }
            }
            return DealPowerData(relayPowerButtons);
        }

        public async Task<bool> GetFunPowerSwitchInfo()
        {
            var data = await PowerService.Instance.GetSwitchData(SwitchType.CurPower);
            if (data == null)
            {
                NLogHelper.LogError("GetFunPowerInfo Failed:data is null!");
                return false;
            }
            // Only FunPowerStatus changes here; the button list is left as it is.
            FunPowerStatus = data.CurrentPower == "ON";
            return true;
        }

        public async Task<bool> GetFunDelayTime()
        {
            NLogHelper.LogDebug(LogModuleType.VPlayer,"GetFunDelayTime Start");
            // On success, a missing Data gives DelayTime 0, which turns IsDelayMode off in
            // SetTipStatus. A failed or null result leaves DelayTime and the flags unchanged and
            // returns false.
            var result = await PowerService.Instance.GetFunDelayTimeAsync();
            if (result is { IsSuccess: true })
            {
                DelayTime = result.Data?.DelayTime ?? 0;
                SetTipStatus();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Relay buttons are merged only when the service config has RelayPower set. Otherwise the
        /// list is left alone, but the tip flags are still refreshed and true is returned. An empty
        /// input is the only false case.
        /// </summary>
        private bool DealPowerData(List<PowerButtonModel> relayPowerButtons)
        {
            if (relayPowerButtons.Count == 0)
            {
                return false;
            }
            // The DistinctBy below only removes duplicates when RelayPower is true.
            if (PowerService.Instance.GetPowerConfig() is { RelayPower: true })
            {
                PowerButtonModels.AddRange(relayPowerButtons);
                // DistinctBy keeps the first item per PowerName, so buttons already built by
                // GetMode win over the relay ones. Example: the builder's [Power, Standby] plus
                // relay [Power, Standby] gives four items, reduced back to the builder's two. The
                // property then holds a new collection instance, and references taken earlier keep
                // pointing at the old one.
                PowerButtonModels = new ObservableCollection<PowerButtonModel>(PowerButtonModels.DistinctBy(m => m.PowerName));
                // Reads the relay pair, not the merged list. IsOn is true when the relay Power
                // status is not ON; it would also be true if no Power button were present.
                IsOn = relayPowerButtons.FirstOrDefault(m => m.PowerName == "Power") is not { Status: true };
            }
            SetTipStatus();
            return true;
        }
        /// <summary>
        /// 封装UpdatePowerMode方法，确保是MFW正常的
        /// </summary>
        public void UpdatePowerModeCore(ObservableCollection<PowerButtonModel> powerItemModels, bool isTiming)
        {
            // Follows the private UpdatePowerMode rules without label policies. In timing mode, a
            // Power button that is on is always switched off, and an off one is left as is.
            if (powerItemModels == null || powerItemModels.Count == 0)
            {
                return;
            }
            if (isTiming)
            {
                this.PowerLabelStatus = true;
                // When no Power button exists, the fallback instance is not in the collection, so
                // nothing visible changes.
                PowerButtonModel powerButtonModel =powerItemModels.FirstOrDefault(m => m.PowerName == "Power") ??new PowerButtonModel();
                if (powerButtonModel.Status == false)
                {
                    return;
                }
                powerButtonModel.Status = false;
            }
            else
            {
                this.PowerLabelStatus = false;
                foreach (var item in powerItemModels)
                {
                    // Outside timing mode only a shown Power button is on. For example, Power and
                    // Standby both with ShowStatus true end as true and false; any button with
                    // ShowStatus false ends false.
                    item.Status = item.ShowStatus?item.PowerName == "Power":false;
                }
            }
        }
        /// <summary>
        /// Only an off Power button is affected, and only its IsDelayCloud changes. Timing mode
        /// clears it, delay mode keeps its current value, and otherwise it is set. A missing or on
        /// Power button is not touched.
        /// </summary>
        public void UpdatePowerButtonDelayOn()
        {
            PowerButtonModel? powerButtonModel = PowerButtonModels.FirstOrDefault(m => m.PowerName == "Power");
            if (powerButtonModel == null || powerButtonModel.Status == true)
            {
                return;
            }
            if (IsTimingMode)
            {
                powerButtonModel.IsDelayCloud = false;
                return;
            }
            if (IsDelayMode)
            {
                return;
            }
            powerButtonModel.IsDelayCloud = true;
        }
        /// <summary>
        /// 重构UpdatePowerMode方法，支持传入参数
        /// </summary>
        private void UpdatePowerMode(ObservableCollection<PowerButtonModel> powerItemModels,bool isTiming, ObservableCollection<PowerLabelPolicyModel> powerLabelList)
        {
            if (powerItemModels == null || powerItemModels.Count == 0)
            {
                return;
            }
            if (isTiming)
            {
                this.PowerLabelStatus = true;
                PowerButtonModel powerButtonModel = powerItemModels.FirstOrDefault(m => m.PowerName == "Power") ?? new PowerButtonModel();
                if (powerButtonModel.Status== false)
                {
                    return;
                }
                // A null policy list, a missing ScreenOff entry or a disabled one all fall through
                // to the else branch.
                if (powerLabelList?.FirstOrDefault(m => m.Type == "ScreenOff")?.Enable == true)
                {
                    powerButtonModel.Status= false;
                }
                else
                {
                    if (this.RelayPowerStatus)
                    {
                        powerButtonModel.Status= true;
                    }
                }
            }
            else
            {
                this.PowerLabelStatus =false;
                foreach (var item in powerItemModels)
                {
                    item.Status = item.ShowStatus ? item.PowerName == "Power" : false;
                }
            }
        }
        //加载下拉框状态
        private void SetTipStatus()
        {
            // Runs before the null check, so the delay flag is refreshed even without a power
            // config. For example, DelayTime 30 gives true, and 0 or a negative value gives false.
            this.IsDelayMode = DelayTime > 0; //是否显示

            if (_powerConfig == null)
            {
                return;
            }
            // With labels enabled, only Standby and Power follow IsTimingMode. Every other button,
            // and every button when labels are disabled, gets false. In LoadPowerData this runs
            // before InitPowerButtonPowerPolicyStatus, which then overwrites TimePolicyEnable from
            // the policy list.
            if (_powerConfig.LabelEnable)
            {
                foreach (var powerType in PowerButtonModels)
                {
                    if (powerType.PowerName is not ("Standby" or "Power"))
                    {
                        powerType.TimePolicyEnable = false;
                    }
                    else
                    {
                        powerType.TimePolicyEnable = IsTimingMode;
                    }
                }
            }
            else
            {
                foreach (var powerType in PowerButtonModels)
                {
                    powerType.TimePolicyEnable = false;
                }
            }
        }
        #endregion



    }
}
