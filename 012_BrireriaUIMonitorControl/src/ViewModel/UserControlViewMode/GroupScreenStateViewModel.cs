/*
 * Pushes display settings from a group control panel to the devices in _deviceModels: backlight
 * brightness and its manual, timed or automatic mode, a three-step color temperature, normal or
 * black screen state and its mode, and volume. Each property or command builds a request and
 * passes it to an On... method, which picks localized names, an optional device predicate and a
 * tracking value. That method then hands a static SetSingle... function to the inherited
 * BatchOperation. The *Back fields keep the last value a batch accepted, so a failed send can
 * restore the bound property. OnUpdateDeviceModelList must run first: it stores the list and
 * resets all settings to fixed defaults.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.CommonModel;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Model.Device;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.View.UserControlView.ControlChildView;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using static brireria.Core.Device.Control.CommonModel.CommonEnum;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class GroupScreenStateViewModel : GroupViewModelBase
    {
        /// <summary>
        /// Last brightness a batch accepted. SetBrightnessValue restores BrightnessValue from it
        /// when a send fails, and LoadData seeds it with 50.
        /// </summary>
        private float _brightnessValueBack;
        private float _brightnessValue;
        private double _colorTemperatureBack;
        private double _colorTemperature;
        /// <summary>
        /// True while the screen state is in AUTO (timed) mode. SelectedAutoScreenState flips it,
        /// and the timing dialog sets it after a successful send.
        /// </summary>
        private bool _screenStateAutoState;
        private double _audioValueBack;
        private double _audioValue;
        /// <summary>
        /// Each debouncer is built with a 400 ms window and a zero start value. Every action given
        /// to them here calls the supplied callback after its batch finishes.
        /// </summary>
        private readonly ActionDebouncer<float> _brightDebouncer = new ActionDebouncer<float>(TimeSpan.FromMilliseconds(400), 0f);
        private readonly ActionDebouncer<float> _colorTempDebouncer = new ActionDebouncer<float>(TimeSpan.FromMilliseconds(400), 0f);
        private readonly ActionDebouncer<int> _setVolumnValueDebouncer = new ActionDebouncer<int>(TimeSpan.FromMilliseconds(400), 0);

        /// <summary>
        /// The panel title is the same localized string used as the item name for screen-state
        /// operations.
        /// </summary>
        public override string GetTitle()
        {
            return ResourceDictionaryManager.GetResource("Control_ScreenState");
        }

        /// <summary>
        /// Nothing is read from the devices here. The method only logs amt?.Sn, which adds an empty
        /// suffix when amt is null, and reports true.
        /// </summary>
        public override Task<bool> OnReadBack()
        {
            NLogHelper.LogInfo(LogModuleType.Ui, "OnReadBack " + amt?.Sn);
            return Task.FromResult(true);
        }

        protected override void OnUpdateDeviceModelList(List<DeviceModel> deviceModelList)
        {
            // Hides the parent's apply and read-back buttons. Settings in this panel are sent
            // immediately by their own commands and setters.
            OnUpdateParentHandle?.Invoke(new MonitorHomeSettingUpdateInfo
            {
                IsShowApplyBtn = false,
                IsShowReadBackBtn = false
            });
            // The list is stored before LoadData, so later batches and
            // IsAnyDeviceSupportAutoBrightness see the new devices.
            _deviceModels = deviceModelList;
            LoadData();
        }

        /// <summary>
        /// Resets every control to fixed defaults rather than device values: auto screen state off,
        /// normal screen selected, brightness 50 in manual mode, color step 1 (sent as 6500) and
        /// volume 50. The back fields are set alongside, so a first failed send reverts to these
        /// defaults.
        /// </summary>
        public void LoadData()
        {
            ScreenStateAutoState = false;
            NormalChecked = true;
            _brightnessValueBack = 50;
            BrightnessValue = 50;
            ManualBriEnable = true;
            BrightnessModelStr = CommonEnum.AdjustModel.MANUALLY.ToString();
            _colorTemperatureBack = 1;
            ColorTemperature = 1;
            _audioValueBack = 50;
            AudioValue = 50;
        }

        #region 亮度调节

        public float BrightnessValue
        {
            //注意：这里获取到会计算小数点后一位，因为Core处理四舍五入，显示上只截取整数部分
            get
            {
                // Both accessors truncate toward zero, so the float field only ever holds whole
                // numbers. A slider value of 55.7 is stored and shown as 55, and -0.5 becomes 0.
                return (int)_brightnessValue;
            }
            set
            {
                SetProperty(ref _brightnessValue, (int)value);
            }
        }

        private bool _manualBriEnable = true;
        public bool ManualBriEnable
        {
            get { return _manualBriEnable; }
            set
            {
                SetProperty(ref _manualBriEnable, value);
            }
        }

        private string _brightnessModelStr = CommonEnum.AdjustModel.MANUALLY.ToString();
        public string BrightnessModelStr
        {
            get { return _brightnessModelStr; }
            set
            {
                SetProperty(ref _brightnessModelStr, value);
                // ManualBriEnable follows the mode string and is true only for the MANUALLY name.
                // Switching to TIMES or AUTO turns it off for anything bound to it.
                ManualBriEnable = value == CommonEnum.AdjustModel.MANUALLY.ToString();
            }
        }

        public ICommand BrightnessModelSelectCommand
        {
            get
            {
                // A new DelegateCommand is built on each get, and its can-execute always returns
                // true. Every command in this class follows the same pattern.
                return new DelegateCommand<object>(OnBrightnessModelSelectAction, (arg) => { return true; });
            }
        }

        /// <summary>
        /// 处理模式选择响应
        /// </summary>
        private async void OnBrightnessModelSelectAction(object obj)
        {
            // Only MANUALLY is sent right away. TIMES and AUTO open their dialogs, and the
            // dialogs' confirm actions set the mode string. A non-string argument, or a name
            // TryParse rejects, shows the failure box.
            var modeStr = obj as string;
            if (modeStr == null)
            {
                NLogHelper.LogError($"obj is not string modeStr:{obj}");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_Brightness_mode_Set_fail"), ResultType.Failed);
                return;
            }

            var bm = new BrightnessMode();
            // Enum.TryParse is case-sensitive here, so "manually" fails. A numeric string parses
            // even when no member has that value, and it then falls to the default branch and does
            // nothing.
            if (Enum.TryParse<AdjustModel>(modeStr, out var mode))
            {
                bm.AdjustModel = mode;

                var state = false;

                switch (mode)
                {
                    case AdjustModel.MANUALLY:
                        // The mode string changes only after a successful batch. A failed send
                        // leaves BrightnessModelStr and ManualBriEnable as they were.
                        state = await OnSetBrightnessModel(bm);
                        if (state)
                        {
                            BrightnessModelStr = modeStr;
                        }
                        break;
                    case AdjustModel.TIMES:
                        OnTimeBright();
                        break;
                    case AdjustModel.AUTO:
                        OnAutoBright();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_Brightness_mode_Set_fail"), ResultType.Failed);
            }
        }

        /// <summary>
        /// 设置手动亮度模式
        /// </summary>
        private async Task<bool> OnSetBrightnessModel(BrightnessMode info)
        {
            // Manual mode uses the same item and operation names as brightness values, with no
            // device predicate or tracking type.
            var opName = ResourceDictionaryManager.GetResource("Control_SetBrightnessDetail");
            var itemName = ResourceDictionaryManager.GetResource("Control_Light");
            return await BatchOperation(SetSingleBrightnessModel, info, itemName, opName);
        }

        private static async Task<(DeviceModel Device, int Result)> SetSingleBrightnessModel(DeviceModel deviceModel, BrightnessMode info)
        {
            // A DeviceControlRepositories is created from the given device on each call.
            var repositories = new DeviceControlRepositories(deviceModel);
            return await repositories.BrightnessRepository.SetBrightnessModel(info);
        }

        #endregion

        /// <summary>
        /// 设置定时亮度
        /// </summary>
        public ICommand SetTimeBrightnessCommand
        {
            get
            {
                return new DelegateCommand<object>(res =>
                {
                    OnTimeBright();
                }, (arg) => { return true; });
            }
        }

        /// <summary>
        /// Opens the timed-brightness dialog. Confirming with a solution sends it and, on success,
        /// sets the mode string to TIMES. Confirming with null sends manual mode to the devices but
        /// leaves BrightnessModelStr unchanged.
        /// </summary>
        private void OnTimeBright()
        {
            NLogHelper.LogInfo("配置定时亮度");
            var childView = new TimeBrightnessSetView();
            var timeBrightnessSetVM = new GroupTimeBrightnessSetViewModel();
            childView.DataContext = timeBrightnessSetVM;
            timeBrightnessSetVM.CloseAction = childView.Confirm;
            timeBrightnessSetVM.ConfirmAction = async screenStatusSolution =>
            {
                if (screenStatusSolution != null)
                {
                    var res = await OnSetTimeBright(screenStatusSolution);
                    if (res)
                    {
                        //重新给亮度模式赋值
                        BrightnessModelStr = AdjustModel.TIMES.ToString();
                    }
                }
                else
                {
                    var brightnessMode = new BrightnessMode()
                    {
                        AdjustModel = AdjustModel.MANUALLY
                    };
                    // Clearing the schedule with null still switches the devices to manual mode,
                    // and the result of that send is ignored.
                    await OnSetBrightnessModel(brightnessMode);
                }
            };
            childView.ShowDialog();
        }

        /// <summary>
        /// 定时亮度
        /// </summary>
        private async Task<bool> OnSetTimeBright(TimesBrightSolution info)
        {
            var opName = ResourceDictionaryManager.GetResource("Control_SetBrightnessDetail");
            var itemName = ResourceDictionaryManager.GetResource("Control_Light");
            return await BatchOperation(SetSingleTimeBright, info, itemName, opName);
        }

        private static async Task<(DeviceModel Device, int Result)> SetSingleTimeBright(DeviceModel deviceModel, TimesBrightSolution info)
        {
            var repositories = new DeviceControlRepositories(deviceModel);
            return await repositories.BrightnessRepository.SetBrightnessTime(info);
        }

        /// <summary>
        /// 设置自动亮度
        /// </summary>
        public ICommand SetAutoBrightnessCommand
        {
            get
            {
                return new DelegateCommand<object>(res =>
                {
                    OnAutoBright();
                }, (arg) => { return true; });
            }
        }

        private void OnAutoBright()
        {
            NLogHelper.LogInfo("配置自动亮度");

            // The check passes when at least one device is OnlineLogged and reports SupportPeriod;
            // otherwise no dialog opens.
            if (!IsAnyDeviceSupportAutoBrightness())
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_Operation_NotSupport"), ResultType.Failed);
                return;
            }
            var childView = new BrightnessMappingTableView();
            var viewModel = new GroupBrightnessMappingTableViewModel();
            childView.DataContext = viewModel;
            viewModel.CloseAction = childView.Confirm;
            viewModel.ConfirmAction = async (autoBrightSolution, brightnessAcquicent) =>
            {
                // An empty segment list is taken as turning automatic brightness off, so manual
                // mode is sent instead. The action expects a non-null solution with a non-null
                // SegmentList.
                if (autoBrightSolution.SegmentList.Count > 0)
                {
                    var ok = await OnSetAutoBright(autoBrightSolution, brightnessAcquicent);
                    if (ok)
                    {
                        //重新给亮度模式赋值
                        BrightnessModelStr = AdjustModel.AUTO.ToString();
                    }
                }
                else
                {
                    var brightnessMode = new BrightnessMode()
                    {
                        AdjustModel = AdjustModel.MANUALLY
                    };
                    await OnSetBrightnessModel(brightnessMode);
                }
            };
            childView.ShowDialog();
        }

        private async Task<bool> OnSetAutoBright(AutoBrightSolution autoBrightSolution, BrightnessAcquicent brightnessAcquicent)
        {
            var opName = ResourceDictionaryManager.GetResource("Control_SetBrightnessDetail");
            var itemName = ResourceDictionaryManager.GetResource("Control_Light");
            // IsSupportAutoBrightness is given to BatchOperation as the config predicate. It is
            // the same test OnAutoBright applied before opening the dialog.
            return await BatchOperation(SetSingleAutoBright, (autoBrightSolution, brightnessAcquicent), itemName, opName,
                IsSupportAutoBrightness);
        }

        private bool IsAnyDeviceSupportAutoBrightness()
        {
            // An unset or empty list counts as no support, so OnAutoBright shows the not-supported
            // box.
            if (_deviceModels == null || _deviceModels.Count == 0)
            {
                return false;
            }

            return _deviceModels.Any(device =>
                device.Status == DeviceStatus.OnlineLogged &&
                IsSupportAutoBrightness(device.SFConfig));
        }

        private static bool IsSupportAutoBrightness(SupportedFunctionConfig? sfConfig)
        {
            // Comparing with true turns a null anywhere in the chain into false, so a device
            // missing any config level counts as unsupported.
            return sfConfig?.ConfigInfo?.BrightConfig?.SupportPeriod == true;
        }

        private static async Task<(DeviceModel Device, int Result)> SetSingleAutoBright(DeviceModel deviceModel, (AutoBrightSolution, BrightnessAcquicent) info)
        {
            var repositories = new DeviceControlRepositories(deviceModel);
            // The tuple from OnSetAutoBright is unpacked into its two parts for SetBrightnessAuto.
            return await repositories.BrightnessRepository.SetBrightnessAuto(info.Item1, info.Item2);
        }

        #region 背光亮度调节

        /// <summary>
        /// 设置值变动指令
        /// </summary>
        public ICommand ValueChangeCommand
        {
            get
            {
                return new DelegateCommand<object>(res =>
                {
                    // Ignores the command argument and sends the current _brightnessValue, which
                    // the BrightnessValue setter has already truncated.
                    SetBrightnessValue(_brightnessValue);
                }, (arg) => { return true; });
            }
        }

        /// <summary>
        /// 设置背光值
        /// </summary>
        /// <param name="brightnessValue"></param>
        public void SetBrightnessValue(float brightnessValue)
        {
            NLogHelper.LogInfo($"配置手动亮度:{brightnessValue}");
            // On success the sent value becomes the new fallback. On failure BrightnessValue is
            // set back to the last accepted value, so a failed move from 50 to 80 puts the slider
            // back at 50.
            _brightDebouncer.Debounce(async (req, callback) =>
            {
                var result = await OnSetBrightness(new BrightValue(req));
                if (result)
                {
                    _brightnessValueBack = req;
                }
                else
                {
                    BrightnessValue = _brightnessValueBack;
                }
                callback.Invoke();
            }, brightnessValue);
        }

        /// <summary>
        /// 设置背光亮度
        /// </summary>
        private async Task<bool> OnSetBrightness(BrightValue info)
        {
            var opName = ResourceDictionaryManager.GetResource("Control_SetBrightnessDetail");
            var itemName = ResourceDictionaryManager.GetResource("Control_Light");
            // The tracking JSON holds Ratio truncated to an int. For example, a Ratio of 72.0
            // gives {"Brightness":72}.
            return await BatchOperation<BrightValue>(SetSingleBrightness, info, itemName, opName, null,
                TerminalControlOperationType.Brightness, customTrackValueBuilder: v => JsonConvert.SerializeObject(new
                {
                    Brightness = (int)v.Ratio,
                }));
        }

        private static async Task<(DeviceModel Device, int Result)> SetSingleBrightness(DeviceModel deviceModel, BrightValue info)
        {
            var repositories = new DeviceControlRepositories(deviceModel);
            return await repositories.BrightnessRepository.SetBrightness(info);
        }

        #endregion

        #region 色温调节

        /// <summary>
        /// 色温
        /// </summary>
        public double ColorTemperature
        {
            // Holds a step index that ConvertUISimpleTemp maps for the device, where 0, 1 and 2
            // are recognized. Both accessors truncate, so 1.9 becomes 1.
            get
            {
                return (int)_colorTemperature;
            }
            set
            {
                SetProperty(ref _colorTemperature, (int)value, false);
            }
        }

        /// <summary>
        /// 设置色温值
        /// </summary>
        /// <param name="colorTemp"></param>
        public void SetColorTemperatureValue(int colorTemp)
        {
            NLogHelper.LogInfo($"色温值变化: {colorTemp}");
            // The int is widened to float for the debouncer and then to double when passed on to
            // SetColorTemperature.
            _colorTempDebouncer.Debounce(async (param, resultCallback) =>
            {
                await SetColorTemperature(param);
                resultCallback.Invoke();
            }, colorTemp, false);
        }

        /// <summary>
        /// 处理色温值
        /// </summary>
        /// <param name="colorTemperature"></param>
        private async Task SetColorTemperature(double colorTemperature)
        {
            NLogHelper.LogInfo($"开始处理色温值: {colorTemperature}");
            // The property is set before the send, so the shown step changes at once and reverts
            // to _colorTemperatureBack only if the batch fails.
            ColorTemperature = colorTemperature;
            var data = new ColorTemperatureData
            {
                Value = ConvertUISimpleTemp((int)_colorTemperature)
            };
            bool result = await OnSetColorTemperature(data);
            if (result)
            {
                _colorTemperatureBack = colorTemperature;
            }
            else
            {
                ColorTemperature = _colorTemperatureBack;
            }
        }

        /// <summary>
        /// 设置色温值
        /// </summary>
        /// <param name="colorTemperatureData">色温数据</param>
        /// <returns>是否设置成功</returns>
        private async Task<bool> OnSetColorTemperature(ColorTemperatureData colorTemperatureData)
        {
            var opName = ResourceDictionaryManager.GetResource("Control_SetColorTemperatureDetail");
            var itemName = ResourceDictionaryManager.GetResource("Control_ColorTemperature");
            // The predicate requires a non-null config with ConfigInfo.ColorTemperature set.
            // Tracking records the converted value, such as 6500, not the step index.
            return await BatchOperation<ColorTemperatureData>(SetSingleColorTemperature, colorTemperatureData, itemName, opName,
                 req => req != null && req.ConfigInfo.ColorTemperature,
                 TerminalControlOperationType.ColorTemperature,
                 customTrackValueBuilder: data => JsonConvert.SerializeObject(new
                 {
                     ColorTemperature = data.Value,
                 }));
        }

        private static async Task<(DeviceModel Device, int Result)> SetSingleColorTemperature(
            DeviceModel deviceModel, ColorTemperatureData colorTemperatureData)
        {
            var repositories = new DeviceControlRepositories(deviceModel);
            return await repositories.ColorTemperatureRepository.SetColorTemperature(colorTemperatureData);
        }

        /// <summary>
        /// 换算本地简易色温对应值
        /// </summary>
        /// <param name="data">本地色温</param>
        /// <returns>共有色温值</returns>
        private int ConvertUISimpleTemp(int data)
        {
            // Unrecognized indices fall back to 6500, the same value as step 1, so -1 or 5 both
            // send 6500.
            return data switch
            {
                0 => 4700,
                1 => 6500,
                2 => 9300,
                _ => 6500
            };
        }

        #endregion

        #region 屏幕状态

        private bool _blackChecked = true;

        public bool BlackChecked
        {
            get { return _blackChecked; }
            set
            {
                SetProperty(ref _blackChecked, value);
            }
        }

        /// <summary>
        /// Picks which state BlackCommand sends: true means NORMAL and false means BLACK. LoadData
        /// sets it to true.
        /// </summary>
        private bool _normalChecked = true;

        public bool NormalChecked
        {
            get { return _normalChecked; }
            set
            {
                SetProperty(ref _normalChecked, value);
            }
        }

        public ICommand BlackCommand
        {
            get
            {
                return new DelegateCommand<object>(async res =>
                {
                    var statusData = new ScreenStatusData();
                    // NormalChecked selects the state to send. Status names are upper-cased, so
                    // NORMAL is sent as "NORMAL".
                    if (NormalChecked)
                    {
                        statusData.Status = StatusModel.NORMAL.ToString().ToUpper();
                    }
                    else
                    {
                        statusData.Status = StatusModel.BLACK.ToString().ToUpper();
                    }
                    // The batch result is not used here, so the screen-state properties stay
                    // unchanged whether the send succeeds or fails.
                    await OnSetScreenState(statusData);
                }, (arg) => { return true; });
            }
        }

        private async Task OnSetScreenState(ScreenStatusData statusData)
        {
            var opName = ResourceDictionaryManager.GetResource("Control_SetScreenStateDetail");
            var itemName = ResourceDictionaryManager.GetResource("Control_ScreenState");
            // BuildScreenStatusTrackValue compares the status to NORMAL ignoring case. The
            // upper-cased NORMAL therefore maps to ScreenStatus.On, and any other status,
            // including BLACK, maps to Off.
            await BatchOperation(SetSingleScreenState, statusData, itemName, opName, null, TerminalControlOperationType.ScreenStatus,
                BuildScreenStatusTrackValue);
        }

        private static async Task<(DeviceModel Device, int Result)> SetSingleScreenState(
            DeviceModel deviceModel, ScreenStatusData statusData)
        {
            var repositories = new DeviceControlRepositories(deviceModel);
            return await repositories.ScreenStatusRepository.SetScreenStatus(statusData);
        }

        public bool ScreenStateAutoState
        {
            get { return _screenStateAutoState; }
            set
            {
                SetProperty(ref _screenStateAutoState, value);
            }
        }

        public ICommand SelectedAutoScreenState
        {
            get
            {
                // Toggles the mode: when ScreenStateAutoState is true MANUALLY is sent, otherwise
                // AUTO. The flag flips only if the batch succeeds, so false sends AUTO and becomes
                // true on success.
                return new DelegateCommand<object>(async result =>
                {
                    var mode = new ScreenStatusMode();
                    if (ScreenStateAutoState == true)
                    {
                        mode.AdjustModel = AdjustModel.MANUALLY;
                    }
                    else
                    {
                        mode.AdjustModel = AdjustModel.AUTO;
                    }
                    bool ok = await OnSetScreenStateMode(mode);
                    if (ok)
                    {
                        ScreenStateAutoState = !ScreenStateAutoState;
                    }
                }, (arg) => { return true; });
            }
        }

        private async Task<bool> OnSetScreenStateMode(ScreenStatusMode mode)
        {
            var opName = ResourceDictionaryManager.GetResource("Control_SetScreenStateDetail");
            var itemName = ResourceDictionaryManager.GetResource("Control_ScreenState");
            // BuildScreenStatusModeTrackValue gives AUTO the same label the timing path uses, and
            // every other mode a second label.
            return await BatchOperation(SetSingleScreenStateMode, mode, itemName, opName, null,
                TerminalControlOperationType.ScreenStatus, BuildScreenStatusModeTrackValue);
        }

        private static async Task<(DeviceModel Device, int Result)> SetSingleScreenStateMode(DeviceModel deviceModel,
            ScreenStatusMode mode)
        {
            var repositories = new DeviceControlRepositories(deviceModel);
            return await repositories.ScreenStatusRepository.SetScreenStatusMode(mode);
        }

        /// <summary>
        /// 设置定时屏幕状态
        /// </summary>
        public ICommand AutoScreenSetCommand
        {
            get
            {
                // Unlike the brightness dialogs, the close action here is wired to the view's
                // Close method. Confirming with a solution sends it and sets ScreenStateAutoState
                // on success. Confirming with null sends MANUALLY but leaves the flag unchanged.
                return new DelegateCommand<object>((res) =>
                {
                    var childView = new ScreenStateTimeSetView();
                    var screenStatusTimeSetVm = new GroupScreenStateTimeSetViewModel();
                    childView.DataContext = screenStatusTimeSetVm;
                    screenStatusTimeSetVm.CloseAction = childView.Close;

                    screenStatusTimeSetVm.ConfirmAction = async screenStatusSolution =>
                    {
                        if (screenStatusSolution != null)
                        {
                            var result = await OnSetTimingScreenState(screenStatusSolution);
                            if (result)
                            {
                                //重新给定时状态赋值
                                ScreenStateAutoState = true;
                            }
                        }
                        else
                        {
                            var mode = new ScreenStatusMode()
                            {
                                AdjustModel = AdjustModel.MANUALLY
                            };
                            await OnSetScreenStateMode(mode);
                        }
                    };
                    childView.ShowDialog();
                }, (arg) => { return true; });
            }
        }

        /// <summary>
        /// 设置定时屏幕状态
        /// </summary>
        private async Task<bool> OnSetTimingScreenState(ScreenStatusSolution brightSolution)
        {
            var opName = ResourceDictionaryManager.GetResource("Control_SetScreenStateDetail");
            var itemName = ResourceDictionaryManager.GetResource("Control_ScreenState");
            // Tracking records a fixed label whatever the solution holds. It is the same label
            // BuildScreenStatusModeTrackValue uses for AUTO.
            return await BatchOperation(OnSetSingleTimingScreenState, brightSolution, itemName, opName,
                null, TerminalControlOperationType.ScreenStatus,
                customTrackValueBuilder: _ => JsonConvert.SerializeObject(new
                {
                    ScreenStatus = "定时",
                }));
        }

        /// <summary>
        /// 设置定时屏幕状态
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <param name="brightSolution"></param>
        private static async Task<(DeviceModel Device, int Result)> OnSetSingleTimingScreenState(DeviceModel deviceModel, ScreenStatusSolution brightSolution)
        {
            var reps = new DeviceControlRepositories(deviceModel);
            return await reps.ScreenStatusRepository.SetTimingScreenStatus(brightSolution);
        }

        #endregion

        #region 音量

        public double AudioValue
        {
            get
            {
                // Both accessors truncate to a whole number, as BrightnessValue does.
                return (int)_audioValue;
            }
            set
            {
                SetProperty(ref _audioValue, (int)value);
            }
        }

        public ICommand AudioChangeCommand
        {
            get
            {
                return new DelegateCommand<object>(OnValueChangeCommand, (arg) => { return true; });
            }
        }

        public void OnValueChangeCommand(object obj)
        {
            NLogHelper.LogDebug($"设置音量:{AudioValue}");
            // Uses the latest AudioValue, truncated again for the int debouncer, as the request.
            // Rapid volume changes collapse within the 400 ms window.
            _setVolumnValueDebouncer.Debounce(SetAudioValue, (int)AudioValue, true);
        }

        /// <summary>
        /// Matches the debouncer's action shape, with the callback as a nullable Action that is
        /// invoked after the outcome is applied. On failure AudioValue returns to _audioValueBack,
        /// so a failed change from 50 to 30 shows 50 again.
        /// </summary>
        private async void SetAudioValue(int audioValue, Action? action)
        {
            AudioValue = audioValue;
            var result = await OnSetVolume(audioValue);
            if (result)
            {
                // _audioValue is already truncated, so the new fallback is the whole number that
                // was sent.
                _audioValueBack = _audioValue;
            }
            else
            {
                AudioValue = _audioValueBack;
            }
            action?.Invoke();
        }

        /// <summary>
        /// 设置音量
        /// </summary>
        /// <param name="volumeNum"></param>
        private async Task<bool> OnSetVolume(int volumeNum)
        {
            var opName = ResourceDictionaryManager.GetResource("Control_SetVolumeDetail");
            var itemName = ResourceDictionaryManager.GetResource("Control_Volume");
            // Only a non-null config with ConfigInfo.Voice set passes the predicate. Tracking logs
            // the sent integer as Volume.
            return await BatchOperation<int>(SetSingleVolume, volumeNum, itemName, opName,
                req => req != null && req.ConfigInfo.Voice, TerminalControlOperationType.Volume, customTrackValueBuilder: v => JsonConvert.SerializeObject(new
                {
                    Volume = v
                }));
        }

        private static async Task<(DeviceModel Device, int Result)> SetSingleVolume(DeviceModel deviceModel, int volumeNum)
        {
            var repositories = new DeviceControlRepositories(deviceModel);
            return await repositories.VolumeRepository.SetVolume(volumeNum);
        }

        #endregion
        // Helper methods for tracking
        private static string BuildScreenStatusTrackValue(ScreenStatusData data)
            => JsonConvert.SerializeObject(new
            {
                ScreenStatus = OperationTypeConverter.ToChineseString(string.Equals(data.Status, StatusModel.NORMAL.ToString(), StringComparison.OrdinalIgnoreCase)
                    ? ScreenStatus.On
                    : ScreenStatus.Off)
            });

        /// <summary>
        /// Maps AUTO to the timed label, and every other mode, including MANUALLY, to the manual
        /// label.
        /// </summary>
        private static string BuildScreenStatusModeTrackValue(ScreenStatusMode mode)
            => JsonConvert.SerializeObject(new
            {
                ScreenStatus = mode.AdjustModel == AdjustModel.AUTO ? "定时" : "手动"
            });

    }

}
