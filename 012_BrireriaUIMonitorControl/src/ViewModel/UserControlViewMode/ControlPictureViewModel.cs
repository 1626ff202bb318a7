/*
 * Reads and sets the picture and sound settings of the current device `amt`: brightness mode and
 * value, colour temperature, black-screen mode and state, volume and custom video-source mode. It
 * exposes them as bindable properties and commands for the control panel. Each read turns a
 * callback-based service call into a task through a TaskCompletionSource, raced against a
 * 30-second delay, and AllReadBack runs the five reads in parallel when the device model changes
 * or a read-back is requested. Brightness, colour temperature and volume slider changes go through
 * 400 ms debouncers; the new value is shown at once and replaced by a remembered last-confirmed
 * value when the device rejects it. A brightness read sequence number, raised on device switch and
 * on unload, makes brightness callbacks that started earlier return false without touching the UI.
 * Modal dialogs for timed brightness, ambient brightness mapping and timed screen state open from
 * commands, or when a mode check finds no saved plan.
 */
using Base.MessageCenter;
using Brireria.Base.TrackingPoint.Models.Enums;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using brireria.Core.Device;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Control.CommonModel;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.View.UserControlView.ControlChildView;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using Brireria.UI.MonitorControl.ViewModel.Home;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class ControlPictureViewModel : AbsSettingControlViewModel
    {
        #region Bri

        /// <summary>
        /// Holds a whole number stored as float, because the setter truncates before storing;
        /// BrightnessValue, the debounced send and rollback all read this field.
        /// </summary>
        private float _brightnessValue;

        /// <summary>
        /// Read-generation counter for brightness. GetBrightModel, GetBrightValue and
        /// LightReadBackAsync capture it at start, and OnUnLoad and
        /// PrepareBrightnessSafeStateOnDeviceSwitch increment it. A callback whose captured number
        /// no longer matches is dropped. Example: a read starts with 3, the device switches and the
        /// counter becomes 4, so the late reply sees 3 != 4 and completes with false.
        /// </summary>
        private int _brightnessReadSeq;

        /// <summary>
        /// True only while LightReadBackAsync runs with isUpdateLoadType false, which is the manual
        /// read-back path. While it is true, brightness read failures leave the mode, error view
        /// and enable state as they are instead of applying the fallback; the finally block clears
        /// it.
        /// </summary>
        private bool _manualLightReadback;

        public float BrightnessValue
        {
            get
            {
                // 避免出现为0.00001的情况
                return (int)_brightnessValue;
            }
            set
            {
                // Compares the raw incoming value with the stored whole number, so 50.6 against a
                // stored 50 counts as a change and stores 50 after truncation toward zero.
                if (_brightnessValue != value)
                {
                    SetProperty(ref _brightnessValue, (int)value);
                }
            }
        }

        /// <summary>
        /// Enables the manual brightness slider. The BrightnessModelStr setter recomputes it on
        /// every assignment, and a device switch forces it false until a mode is read or set.
        /// </summary>
        private bool _manualBriEnable = true;

        public bool ManualBriEnable
        {
            get { return _manualBriEnable; }
            set { SetProperty(ref _manualBriEnable, value); }
        }

        /// <summary>
        /// Set from the device's SupportPeriod capability in OnUpdateDeviceModel; it controls
        /// whether the automatic brightness mode choice is visible.
        /// </summary>
        private System.Windows.Visibility _brightnessModelAutoVisibility;

        public System.Windows.Visibility BrightnessModelAutoVisibility
        {
            get { return _brightnessModelAutoVisibility; }
            set { SetProperty(ref _brightnessModelAutoVisibility, value); }
        }

        /// <summary>
        /// Holds an AdjustModel enum name as text; comparisons elsewhere use the enum's ToString,
        /// so the stored string must match that spelling exactly.
        /// </summary>
        private string _brightnessModelStr = CommonEnum.AdjustModel.MANUALLY.ToString();

        /// <summary>
        /// Mode shown before the latest mode request, restored when that request fails.
        /// </summary>
        private string _rollBackBrightnessModelStr = CommonEnum.AdjustModel.MANUALLY.ToString();

        /// <summary>
        /// 设置的目标亮度模式
        /// </summary>
        public string BrightnessModelStr
        {
            get { return _brightnessModelStr; }
            set
            {
                // Logs the transition with the device serial before the change, so mode flips
                // caused by read-backs, rollbacks and user choices can be told apart in the debug
                // log.
                NLogHelper.LogInfo(LogModuleType.Debug, $"{amt?.Sn} 更新BrightnessModelStr：{_brightnessModelStr} => {value}");
                SetProperty(ref _brightnessModelStr, value);
                // Only the MANUALLY name enables the manual slider. For example, an AUTO value, or
                // a rollback to AUTO, turns ManualBriEnable false.
                ManualBriEnable = value == CommonEnum.AdjustModel.MANUALLY.ToString();
            }
        }

        /// <summary>
        /// General enable for the brightness area. GetBrightModel and device switch clear it, and a
        /// successful value read, or a failed manual read-back, sets it again.
        /// </summary>
        private bool _briControlEnable = true;

        public bool BriControlEnable
        {
            get
            {
                return _briControlEnable;
            }
            set
            {
                SetProperty(ref _briControlEnable, value);
            }
        }

        /// <summary>
        /// Error/state view for the brightness section. Read paths drive it through SetWorking,
        /// SetSuccess and SetFail.
        /// </summary>
        private ErrorUcvm _briErrorViewMode =new ErrorUcvm();

        public ErrorUcvm BriErrorViewMode
        {
            get
            {
                return _briErrorViewMode;
            }
            set
            {
                SetProperty(ref _briErrorViewMode, value);
            }
        }

        /// <summary>
        /// Last brightness the device confirmed, read back or accepted. A successful set writes the
        /// field directly, without a change notification, and every failed set copies it back into
        /// BrightnessValue.
        /// </summary>
        private float _rollBACKbrightValue;

        public float RollBACKBrightValue
        {
            get
            {
                return (int)_rollBACKbrightValue;
            }
            set
            {
                if (_rollBACKbrightValue != value)
                {
                    SetProperty(ref _rollBACKbrightValue, (int)value);
                }
            }
        }

        private ICommand _brightnessModelSelectCommand;

        public ICommand BrightnessModelSelectCommand
        {
            get
            {
                // Created once and cached. The async lambda lets the command return at once while
                // the mode request and any follow-up read run on.
                return _brightnessModelSelectCommand ??
                       (_brightnessModelSelectCommand = new DelegateCommand<object>(async (res) => { await OnBrightnessModelSelectAction(res); }, (arg) => true));
            }
        }

        private async Task OnBrightnessModelSelectAction(object obj)
        {
            // A null command parameter sends nothing. Any other object is turned into text, and a
            // string that is not an AdjustModel name ends in SetBriMode's failure popup.
            if (obj == null)
            {
                return;
            }

            await SetBriMode(obj.ToString() ?? string.Empty);
        }

        private ICommand _valueChangeCommand;

        public ICommand ValueChangeCommand
        {
            get
            {
                // The command parameter is ignored. The value sent is whatever the slider binding
                // already wrote into BrightnessValue.
                return _valueChangeCommand ?? (_valueChangeCommand =
                   new DelegateCommand<object>(BrightnessValueChanged, (arg) => true));
            }
        }

        /// <summary>
        /// 设置亮度命令
        /// </summary>
        /// <param name="obj"></param>
        private void BrightnessValueChanged(object obj)
        {
            SetBrightnessValue();
        }

        #endregion
        #region  Color

        /// <summary>
        /// Set on each colour read from the device configuration's ColorTemperature flag. When it
        /// is false, the colour read returns success without contacting the device.
        /// </summary>
        private bool _isShowControlColorTemperatureView = true;
        /// <summary>
        /// 判断是否显示Control显示该界面
        /// </summary>
        public bool IsShowControlColorTemperatureView
        {
            get { return _isShowControlColorTemperatureView; }
            set { SetProperty(ref _isShowControlColorTemperatureView, value); }
        }

        /// <summary>
        /// Unit depends on SimpControlVisible. It holds kelvin when the full slider is shown, and a
        /// step index 0–2 when the simple three-step control is shown.
        /// </summary>
        private float _colorTemperature;

        /// <summary>
        /// Last confirmed colour value, in the same unit as _colorTemperature.
        /// SetColorTemperatureValue skips sending when the new value equals it, and a failed set
        /// restores it.
        /// </summary>
        private float _rollBACKColorTValue;

        public float ColorTemperature
        {
            get
            {
                // 避免出现为0.00001的情况
                return (int)_colorTemperature;
            }
            set
            {
                SetProperty(ref _colorTemperature, (int)value, false);
            }
        }

        /// <summary>
        /// Slider bounds, truncated to whole numbers. SimpleVisibility sets them first, and a
        /// successful range read then overwrites them with the device's min and max.
        /// </summary>
        private double _minColorTemperature;

        public double MinColorTemperature
        {
            get { return (int)_minColorTemperature; }
            set
            {
                if (_minColorTemperature != value)
                {
                    SetProperty(ref _minColorTemperature, (int)value);
                }
            }
        }

        private double _maxColorTemperature = 10000;

        public double MaxColorTemperature
        {
            get { return (int)_maxColorTemperature; }
            set
            {
                if (_maxColorTemperature != value)
                {
                    SetProperty(ref _maxColorTemperature, (int)value);
                }
            }
        }
        /// <summary>
        /// Visible means the three-step colour control is active. GetColorTempData and
        /// UpdateColorTemperature test the backing field to choose between index and kelvin.
        /// </summary>
        private Visibility _simpControlVisible;

        public Visibility SimpControlVisible
        {
            get { return _simpControlVisible; }
            set
            {
                SetProperty(ref _simpControlVisible, value);
            }
        }

        private Visibility _nomalControlVisible = Visibility.Collapsed;

        public Visibility NomalControlVisible
        {
            get { return _nomalControlVisible; }
            set
            {
                SetProperty(ref _nomalControlVisible, value);
            }
        }

        private ErrorUcvm _colorTempErrorViewMode =new ErrorUcvm();

        public ErrorUcvm ColorTempErrorViewMode
        {
            get
            {
                return _colorTempErrorViewMode;
            }
            set
            {
                SetProperty(ref _colorTempErrorViewMode, value);
            }
        }

        #endregion

        #region  Screen

        private ErrorUcvm _screenErrorViewMode =new ErrorUcvm();

        public ErrorUcvm ScreenErrorViewMode
        {
            get
            {
                return _screenErrorViewMode;
            }
            set
            {
                SetProperty(ref _screenErrorViewMode, value);
            }
        }

        /// <summary>
        /// True when the device reports the black-screen mode as AUTO. SetScreenInfo reads it to
        /// decide which mode to request next.
        /// </summary>
        private bool _screenStateAutoState = false;

        /// <summary>
        /// Gets or sets a value indicating whether the screen state auto is enabled.
        /// </summary>
        public bool ScreenStateAutoState
        {
            get
            {
                return _screenStateAutoState;
            }
            set
            {
                SetProperty(ref _screenStateAutoState, value);
            }
        }

        private bool _screenStateManualEnable = true;

        public bool ScreenStateManualEnable
        {
            get
            {
                return _screenStateManualEnable;
            }
            set
            {
                SetProperty(ref _screenStateManualEnable, value);
                // The manual enable is mirrored into ScreenControlStateEnable, so both bound
                // controls change together.
                ScreenControlStateEnable = value;
            }
        }

        /// <summary>
        /// BlackChecked and NormalChecked both start true and only become opposite after the first
        /// screen-state read.
        /// </summary>
        private bool _blackChecked = true;

        /// <summary>
        /// 黑屏
        /// </summary>
        public bool BlackChecked
        {
            get
            {
                return _blackChecked;
            }
            set
            {
                SetProperty(ref _blackChecked, value);
            }
        }

        private bool _normalChecked = true;

        /// <summary>
        /// 正常
        /// </summary>
        public bool NormalChecked
        {
            get
            {
                return _normalChecked;
            }
            set
            {
                SetProperty(ref _normalChecked, value);
            }
        }

        private bool _blackControlEnable = true;

        public bool BlackControlEnable
        {
            get
            {
                return _blackControlEnable;
            }
            set
            {
                SetProperty(ref _blackControlEnable, value);
            }
        }

        private bool _screenControlStateEnable = true;

        public bool ScreenControlStateEnable
        {
            get { return _screenControlStateEnable; }
            set { SetProperty(ref _screenControlStateEnable, value); }
        }

        private ICommand _modeCommand;

        public ICommand ScreenStateModelSelectCommand
        {
            get
            {
                // The parameter is ignored. SetScreenInfo toggles between AUTO and MANUALLY based
                // on the current ScreenStateAutoState.
                return _modeCommand ??
                     (_modeCommand = new DelegateCommand<object>(async (result) => {await SetScreenInfo(); }, (arg) => true));

            }
        }

        private ICommand _blackCommand;

        public ICommand BlackCommand
        {
            get
            {
                // Sends the current radio choice, which the binding has already written into
                // NormalChecked and BlackChecked.
                return _blackCommand ??
                   (_blackCommand = new DelegateCommand<object>(SetBlackValueCommand, (arg) => true));
            }
        }

        private ICommand _timeBrightnessSetCommand;
        public ICommand TimeBrightnessSetCommand
        {
            get
            {
                return _timeBrightnessSetCommand ??
                                  (_timeBrightnessSetCommand = new DelegateCommand<object>(OnTimeBrightCommand, (arg) => true));
            }
        }
        private ICommand _autoBrightnessSetCommand;
        public ICommand AutoBrightnessSetCommand
        {
            get 
            {
                return _autoBrightnessSetCommand ??
                                   (_autoBrightnessSetCommand = new DelegateCommand<object>(EnvironmentBrightnessCommand, (arg) => true));
            }
        }
        private ICommand _autoScreenSetCommand;
        public ICommand AutoScreenSetCommand
        {
            get
            {
                // Opens the timed screen-state dialog. Confirming it marks the screen state as
                // automatic.
                return _autoScreenSetCommand ??
                                   (_autoScreenSetCommand = new DelegateCommand<object>(AutoScreentCommand, (arg) => true));
            }
        }
        private TimeBrightnessSetView _timeBrightnessView;
        private TimeBrightnessSetVM _timeBrightnessVM;

        /// <summary>
        /// Each section has its own LoadType. AllReadBack reads them to decide whether a section
        /// that failed earlier should go back to the loading display.
        /// </summary>
        private LoadType _screenStateLoadType;

        /// <summary>
        /// 黑屏设置-ui
        /// </summary>
        public LoadType ScreenStateLoadType
        {
            get
            {
                return _screenStateLoadType;
            }
            set
            {
                SetProperty(ref _screenStateLoadType, value);
            }
        }

        private LoadType _lightLoadType;

        public LoadType LightLoadType
        {
            get
            {
                return _lightLoadType;
            }
            set
            {
                SetProperty(ref _lightLoadType, value);
            }
        }

        private LoadType _colorTemperatureLoadType;

        public LoadType ColorTemperatureLoadType
        {
            get { return _colorTemperatureLoadType; }
            set { SetProperty(ref _colorTemperatureLoadType, value); }
        }

        private LoadType _volumeLoadType;

        public LoadType VolumeLoadType
        {
            get
            {
                return _volumeLoadType;
            }
            set
            {
                SetProperty(ref _volumeLoadType, value);
            }
        }

        /// <summary>
        /// Each Show method overwrites the matching view and view-model pair with a new instance,
        /// so these keep only the most recent dialog.
        /// </summary>
        private BrightnessMappingTableView? _environmentBrightView;
        private BrightnessMappingTableVM? _environmentBrightVM;
        private ScreenStateTimeSetView? _autoScreenStatusView;
        private ScreenStateTimeSetVM? _autoScreenStatusVM;

        #endregion

        /// <summary>
        /// Separate 400 ms debouncers for brightness and colour temperature. Rapid slider movement
        /// in one does not affect the other.
        /// </summary>
        private readonly ActionDebouncer<float> _brightDebouncer = new ActionDebouncer<float>(TimeSpan.FromMilliseconds(400));
        private readonly ActionDebouncer<float> _colorTempDebouncer = new ActionDebouncer<float>(TimeSpan.FromMilliseconds(400));

        public ICommand ScreenStateReadBackCommand
        {
            get
            {
                // A new command instance is built on each get. It starts the screen read-back
                // without awaiting it and uses the load-state display.
                return new DelegateCommand<object>((res) =>
                {
                    _ = ScreenStateReadBackAsync();
                }, (arg) => true);
            }
        }

        /// <summary>
        /// 异步读取画面状态
        /// </summary>
        private async Task<bool> ScreenStateReadBackAsync(bool isUpdateLoadType = true)
        {
            // With isUpdateLoadType the section shows a loading state and then success or failure.
            // Without it, nothing changes on success and a failure popup appears.
            if (isUpdateLoadType)
            {
                ScreenStateLoadType = LoadType.IsLoading;
            }
            // Mode and state are read in parallel; the section fails if either read returns false,
            // including on a 30-second timeout. An exception set on either inner task propagates
            // out of WhenAll.
            var getStateTask = GetBlackScreenState();
            var getValueTask = GetBlackScreenValue();
            var results = await Task.WhenAll(getStateTask, getValueTask);
            bool isFail = results.Any(r => !r);

            if (isUpdateLoadType)
            {
                ScreenStateLoadType = isFail ? LoadType.IsFailed : LoadType.IsSuccessful;
            }
            else if (isFail)
            {
                ResultBox.Instance.ShowResult(
                    string.Format(
                        ResourceDictionaryManager.GetResource("Common_ReadBackFailed"),
                        ResourceDictionaryManager.GetResource("Control_ScreenControl")),
                    ResultType.Fail);
            }
            return !isFail;
        }

        public ICommand LightReadBackCommand
        {
            get
            {
                // Unlike the other read-back commands, this one passes false. The manual
                // brightness read-back therefore reports failure in a popup and keeps the current
                // mode and enable state.
                return new DelegateCommand<object>((res) =>
                {
                    _ = LightReadBackAsync(false);
                }, (arg) => true);
            }
        }

        /// <summary>
        /// 异步读取亮度
        /// </summary>
        private async Task<bool> LightReadBackAsync(bool isUpdateLoadType = true)
        {
            int seq = _brightnessReadSeq;
            var deviceSn = amt?.Sn;
            NLogHelper.LogInfo(LogModuleType.Debug, $"[{deviceSn}] LightReadBackAsync start seq={seq} isUpdateLoadType={isUpdateLoadType}");
            // Set before the two reads start and cleared in finally. Callbacks that arrive after a
            // 30-second timeout has already ended this method therefore see false and take the
            // non-manual failure path.
            _manualLightReadback = !isUpdateLoadType;
            try
            {
                // The sequence check keeps a read that has already been superseded from putting
                // the newer read's section back into the loading state.
                if (isUpdateLoadType && seq == _brightnessReadSeq)
                {
                    LightLoadType = LoadType.IsLoading;
                }

                var getModelTask = GetBrightModel();
                var getValueTask = GetBrightValue();
                // Mode and value are read in parallel. Any false result, including a dropped stale
                // callback or a timeout, marks the whole brightness read as failed.
                var results = await Task.WhenAll(getModelTask, getValueTask);
                bool isFail = results.Any(r => !r);

                if (isUpdateLoadType)
                {
                    // Only the read that still owns the current sequence number may write the
                    // final load state. Otherwise an old device's outcome could overwrite the
                    // spinner of the read that replaced it.
                    if (seq == _brightnessReadSeq)
                    {
                        LightLoadType = isFail ? LoadType.IsFailed : LoadType.IsSuccessful;
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.Debug, $"[{deviceSn}] LightReadBackAsync drop end seq={seq}, currentSeq={_brightnessReadSeq}");
                    }
                }
                else if (isFail)
                {
                    // A failed manual read re-enables the brightness controls, because
                    // GetBrightModel disabled them at the start.
                    BriControlEnable = true;
                    ResultBox.Instance.ShowResult(
                        string.Format(
                            ResourceDictionaryManager.GetResource("Common_ReadBackFailed"),
                            ResourceDictionaryManager.GetResource("Control_Light")),
                        ResultType.Fail);
                }
                return !isFail;
            }
            finally
            {
                _manualLightReadback = false;
            }
        }

        public ICommand ColorTemperatureReadBackCommand
        {
            get
            {
                return new DelegateCommand<object>((res) =>
                {
                    // New command instance on each get. It reads colour temperature without
                    // awaiting it and uses the load-state display.
                    _ = ColorTemperatureReadBackAsync();
                }, (arg) => true);
            }
        }

        /// <summary>
        /// 异步读取色温
        /// </summary>
        private async Task<bool> ColorTemperatureReadBackAsync(bool isUpdateLoadType = true)
        {
            // Same result handling as the other read-backs. The load state shows the outcome when
            // requested; otherwise only a failure produces a popup.
            if (isUpdateLoadType)
            {
                ColorTemperatureLoadType = LoadType.IsLoading;
            }
            bool isSuccess = await GetColorTemperatureData();

            if (isUpdateLoadType)
            {
                ColorTemperatureLoadType = isSuccess ? LoadType.IsSuccessful : LoadType.IsFailed;
            }
            else if (!isSuccess)
            {
                ResultBox.Instance.ShowResult(
                    string.Format(
                        ResourceDictionaryManager.GetResource("Common_ReadBackFailed"),
                        ResourceDictionaryManager.GetResource("Control_ColorTemperature")),
                    ResultType.Fail);
            }
            return isSuccess;
        }

        public ICommand VolumeReadBackCommand
        {
            get
            {
                return new DelegateCommand<object>((res) =>
                {
                    _ = VolumeReadBackAsync();
                }, (arg) => true);
            }
        }

        /// <summary>
        /// 异步读取音量
        /// </summary>
        private async Task<bool> VolumeReadBackAsync(bool isUpdateLoadType = true)
        {
            // An unsupported device counts as success here, because GetAudioValue returns true
            // without contacting it.
            if (isUpdateLoadType)
            {
                VolumeLoadType = LoadType.IsLoading;
            }
            bool isSuccess = await GetAudioValue();
            if (isUpdateLoadType)
            {
                VolumeLoadType = isSuccess ? LoadType.IsSuccessful : LoadType.IsFailed;
            }
            else if (!isSuccess)
            {
                ResultBox.Instance.ShowResult(
                    string.Format(
                        ResourceDictionaryManager.GetResource("Common_ReadBackFailed"),
                        ResourceDictionaryManager.GetResource("PlayControl_BaseAudioValue")),
                    ResultType.Fail);
            }
            return isSuccess;
        }

        public async Task<bool> AllReadBack(bool isUpdateLoadType = true)
        {
            NLogHelper.LogInfo(LogModuleType.Debug, $"{amt?.Sn} 回读全部声音与画面");
            // The five reads run concurrently, and the result is true only if all five return
            // true. A section that previously failed still uses the load-state display on a quiet
            // read-back. Example: AllReadBack(false) with LightLoadType IsFailed passes true for
            // brightness, so it shows the spinner again rather than a popup.
            var results = await Task.WhenAll(
                ScreenStateReadBackAsync(isUpdateLoadType || ScreenStateLoadType == LoadType.IsFailed),
                LightReadBackAsync(isUpdateLoadType || LightLoadType == LoadType.IsFailed),
                ColorTemperatureReadBackAsync(isUpdateLoadType || ColorTemperatureLoadType == LoadType.IsFailed),
                VolumeReadBackAsync(isUpdateLoadType || VolumeLoadType == LoadType.IsFailed),
                GetSwitchCustomVideoSourceMode()
            );
            return !results.Any(r => !r);
        }

        /// <summary>
        /// Accepts an AdjustModel enum name. Enum.TryParse without ignoreCase is case-sensitive,
        /// and text that does not parse sends nothing and shows the mode-set failure popup.
        /// </summary>
        public async Task SetBriMode(string modeStr)
        {
            BrightnessMode brightnessModel = new BrightnessMode();
            if (Enum.TryParse(modeStr, out CommonEnum.AdjustModel mode))
            {
                // The requested mode is shown right away, before the device answers.
                // SetBrightnessModel reapplies it on success and reverts it on failure.
                _rollBackBrightnessModelStr = BrightnessModelStr;
                // Goes through the property setter, so ManualBriEnable follows the requested mode
                // right away. Example: choosing MANUALLY enables the slider before the device
                // replies.
                BrightnessModelStr = modeStr;
                brightnessModel.AdjustModel = mode;
                await SetBrightnessModel(brightnessModel);
            }
            else
            {
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Control_Brightness_mode_Set_fail"),
                    ResultType.Fail);
            }
        }
        /// <summary>
        /// 环境亮度
        /// </summary>
        public async Task<bool> JudgingAutoModel(Action confirmAction)
        {
            // The service callback is wrapped in a task that the 2-second token limits. If no
            // reply arrives in time, WaitAsync throws OperationCanceledException instead of
            // returning false.
            CancellationTokenSource cts2 = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            try
            {
                var tcs = new TaskCompletionSource<bool>();
                BrightnessService.Instance.GetAutoAdjustSolution(result =>
                {
                    // True only when the device has at least one ambient-brightness segment.
                    // Otherwise the result is false and the mapping dialog opens with
                    // confirmAction attached, so confirming it can complete the caller's pending
                    // step.
                    if (result != null && result.IsSuccess && result.Data != null && result.Data.SegmentList.Count > 0)
                    {
                        tcs.SetResult(true);
                    }
                    else
                    {
                        tcs.SetResult(false);
                        ShowEnvironmentBrightnessView(confirmAction);
                    }
                });
                return await tcs.Task.WaitAsync(cts2.Token);
            }
            finally
            {
                cts2?.Dispose();
            }
        }

        /// <summary>
        /// 分时亮度
        /// </summary>
        public async Task<bool> JudgingTimeModel(Action confirmAction)
        {
            CancellationTokenSource cts2 = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            try
            {
                var tcs = new TaskCompletionSource<bool>();
                // Same pattern as JudgingAutoModel with the timed brightness plan. An empty
                // condition list or a failed reply returns false and opens the timed brightness
                // dialog.
                BrightnessService.Instance.GetTimesAdjustSolution(result =>
                {
                    if (result != null && result.IsSuccess && result.Data != null && result.Data.Conditions.Count > 0)
                    {
                        tcs.SetResult(true);
                    }
                    else
                    {
                        tcs.SetResult(false);
                        ShowOnTimeBrightView(confirmAction);
                    }

                });
                return await tcs.Task.WaitAsync(cts2.Token);
            }
            finally
            {
                cts2?.Dispose();
            }
        }

        /// <summary>
        /// 画面状态
        /// </summary>
        public async Task<bool> JudgingScreenTimeModel(Action confirmAction)
        {
            CancellationTokenSource cts2 = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            try
            {
                var tcs = new TaskCompletionSource<bool>();
                // Same pattern for the timed screen-state plan: a failed reply and a reply with no
                // conditions both return false and open the timed screen-state dialog.
                ScreenStatusService.Instance.GetTimingScreenState(result =>
                {

                    if (result != null && result.IsSuccess && result.Data != null)
                    {
                            if (result.Data?.Conditions.Count>0)
                            {
                            tcs.SetResult(true);
                            }
                            else
                            {
                            tcs.SetResult(false);
                            ShowAutoScreentView(confirmAction);
                            }
                       
                    }
                    else
                    {
                        tcs.SetResult(false);
                        ShowAutoScreentView(confirmAction);
                    }
                });
                return await tcs.Task.WaitAsync(cts2.Token);
            }
            finally
            {
                cts2?.Dispose();
            }
        }

        public void SetBrightnessValue()
        {
            // Re-sends the value the slider already stored. The overload below passes
            // isCheckParametersEquals as false only when the value is exactly 0, and true for
            // every other value.
            SetBrightnessValue(_brightnessValue);
        }
        /// <summary>
        /// 设置亮度值（带防抖功能）
        /// </summary>
        /// <param name="brightnessValue">要设置的亮度值（0-100）</param>
        public void SetBrightnessValue(float brightnessValue)
        {
            // 使用防抖器处理亮度设置
            _brightDebouncer.Debounce(
                action: ProcessNextBrightnessCommand,
                p: brightnessValue,
                isCheckParametersEquals: brightnessValue != 0);
        }

        /// <summary>
        /// 实际处理亮度设置命令
        /// </summary>
        /// <param name="brightnessValue">最终确定的亮度值</param>
        /// <param name="callback">处理完成后的回调</param>
        private void ProcessNextBrightnessCommand(float brightnessValue, Action? callback = null)
        {
            // Runs after the debounce delay with the last value received, then calls callback once
            // the device has answered.
            NLogHelper.LogInfo(LogModuleType.Debug, $"开始处理亮度值: {brightnessValue}");

            // The requested value is shown before the device answers.
            // CheckSetScreenBrightnessResult keeps it on success and restores the last confirmed
            // value on any failure.
            BrightnessValue = brightnessValue;
            BrightnessService.Instance.SetScreenBrightness(
                new BrightValue(brightnessValue),
                result =>
                {
                    CheckSetScreenBrightnessResult(result, brightnessValue);
                    callback?.Invoke();
                });
        }

        /// <summary>
        /// 检查设置亮度的结果
        /// </summary>
        /// <param name="result"></param>
        private void CheckSetScreenBrightnessResult(ResultData<BrightValue> result, float nextBrightnessValue)
        {
            // Decides the outcome from the result. Success ends early; codes 37 and 17 get their
            // own messages; a null result and any other failure fall through to the generic
            // failure at the end.
            void UiUpdateAction()
            {
                if (result != null)
                {
                    if (result.IsSuccess)
                    {
                        //设置成功，将新值给变量
                        _rollBACKbrightValue = nextBrightnessValue;
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);

                        NLogHelper.LogDebug($"亮度设置成功: {nextBrightnessValue}");
                        // Broadcasts the accepted value with the device serial as key. Subscribers
                        // listen on this topic, while this class subscribes to the _SCREENSHOT
                        // topics, so its own broadcast does not come back to it.
                        MessageCenter.Instance.Publish("DEVICE_BRIGHTNESS_CHANGED", new MessageEventArgs("DEVICE_BRIGHTNESS_CHANGED", new KeyValuePair<string, int>(amt?.Sn, (int)nextBrightnessValue)));
                        MonitorControlTrackingUtil.TrackBrightness(ControlPageName.DeviceControl, amt, (int)nextBrightnessValue, true);
                        return;
                    }

                    // Code 37 shows the Lora_SyncTip message instead of the generic failure, after
                    // restoring the last confirmed brightness.
                    if (result.Code == 37)
                    {
                        BrightnessValue = _rollBACKbrightValue;
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Lora_SyncTip"), ResultType.Fail);
                        NLogHelper.LogError($"亮度设置失败 Lora_SyncTip: {nextBrightnessValue}");
                        MonitorControlTrackingUtil.TrackBrightness(ControlPageName.DeviceControl, amt, (int)nextBrightnessValue, false, result.OriginalMessage ?? string.Empty);
                        return;
                    }

                    // Code 17 shows the ScreenShotText_HDRTooltip message, with the same rollback
                    // and failure tracking as the other failures.
                    if (result.Code == 17)
                    {
                        BrightnessValue = _rollBACKbrightValue;
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenShotText_HDRTooltip"), ResultType.Fail);
                        NLogHelper.LogError($"亮度设置失败 ScreenShotText_HDRTooltip: {nextBrightnessValue}");
                        MonitorControlTrackingUtil.TrackBrightness(ControlPageName.DeviceControl, amt, (int)nextBrightnessValue, false, result.OriginalMessage ?? string.Empty);
                        return;
                    }
                }

                // Reached for a null result or an unlisted failure code. Example: confirmed 40,
                // request 70 fails with another code, and the slider returns to 40.
                BrightnessValue = _rollBACKbrightValue;
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_Brightness_Set_fail"), ResultType.Fail);
                NLogHelper.LogError($"亮度设置失败: {nextBrightnessValue}");
                MonitorControlTrackingUtil.TrackBrightness(ControlPageName.DeviceControl, amt, (int)nextBrightnessValue, false, result?.OriginalMessage ?? string.Empty);
            }
            UiUpdateAction();
        }

        #region GetColorTemperatureData 获取色温数据

        /// <summary>
        /// 获取色温数据
        /// </summary>
        public async Task<bool> GetColorTemperatureData()
        {
            // When the device configuration lacks the colour flag, the section is hidden and
            // reports success so AllReadBack is not marked failed.
            IsShowControlColorTemperatureView = amt?.SFConfig?.ConfigInfo.ColorTemperature ?? false;
            if (!IsShowControlColorTemperatureView) { return true; }
            // The full kelvin slider needs both a configuration object and
            // CscParameters.ColorTemperature true. Any other case, including missing
            // configuration, uses the three-step control.
            if (DeviceInfoVerify() && amt?.SFConfig?.ConfigInfo.CscParameters != null && amt.SFConfig.ConfigInfo.CscParameters.ColorTemperature)
            {
                SimpleVisibility(false);
            }
            else
            {
                SimpleVisibility(true);
            }
            // The visibility mode is chosen before the value is read, so UpdateColorTemperature
            // converts the reply into the right unit.
            return await GetColorTempRange();
        }

        public async Task<bool> GetColorTempRange()
        {
            // Reads the range first and then, inside the same callback, the current value. The
            // returned task is true only when both succeed, and false after 30 seconds if the
            // range reply never comes.
            var tcs = new TaskCompletionSource<bool>();
            // 使用获取色温范围服务查询色温数据
            ColorTemperatureService.Instance.GetColorTemperatureRange(result =>
            {
                try
                {
                    if (result != null && result.IsSuccess && result.Data != null)
                    {
                        var data = result.Data;
                        // The setters truncate to whole numbers. These bounds replace the ones
                        // SimpleVisibility set just before.
                        MinColorTemperature = data.MinValue;
                        MaxColorTemperature = data.MaxValue;
                        // The value read is chained with ContinueWith instead of await, because it
                        // starts inside the service callback. A faulted value read maps to false
                        // rather than an exception.
                        GetColorTemp().ContinueWith(getColorTempTask =>
                        {
                            if (getColorTempTask.IsFaulted)
                            {
                                tcs.TrySetResult(false);
                            }
                            else
                            {
                                tcs.TrySetResult(getColorTempTask.Result);
                            }
                        });
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    // An exception thrown inside the callback, for example by a property setter,
                    // becomes the task's exception, so awaiting tcs.Task rethrows it to the
                    // caller.
                    tcs.TrySetException(ex);
                }
            });

            // If the delay wins the race, false is returned. A later callback can still complete
            // tcs, and TrySetResult keeps that late completion from throwing, but nothing awaits
            // it.
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            if (await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask)
            {
                return false;
            }
            return await tcs.Task;
        }

        /// <summary>
        /// 获取色温
        /// </summary>
        public async Task<bool> GetColorTemp()
        {
            // Reads the current value and stores it through UpdateColorTemperature, which converts
            // kelvin to a step index in simple mode. The task is false on failure or after 30
            // seconds.
            var tcs = new TaskCompletionSource<bool>();
            // 使用获取色温服务查询色温数据
            ColorTemperatureService.Instance.GetColorTemperature(result =>
            {
                try
                {
                    if (result != null && result.IsSuccess && result.Data != null)
                    {
                        UpdateColorTemperature(true, result.Data.Value);
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        UpdateColorTemperature(false);
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            if (await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask)
            {
                return false;
            }
            return await tcs.Task;
        }

        #endregion

        #region  SetColorTemperatureValue 设置色温值

        /// <summary>
        /// 设置色温值（带防抖功能）
        /// </summary>
        /// <param name="colorTemp">要设置的色温值（如6500K）</param>
        public void SetColorTemperatureValue(int colorTemp)
        {
            // Shows the new value at once, then sends only when it differs from the last confirmed
            // value. Example: confirmed 6500 and the user lands on 6500 again, so no request is
            // made.
            NLogHelper.LogInfo(LogModuleType.Debug, $"开始处理色温值: {ColorTemperature} => {colorTemp};记录的色温值:{_rollBACKColorTValue}");
            ColorTemperature = colorTemp;
            if (_rollBACKColorTValue != colorTemp)
            {
                // 使用防抖器处理色温设置
                _colorTempDebouncer.Debounce(
                action: SetColorTemperatureImpl,  // 自定义处理方法
                p: colorTemp,                // 传递值
                isCheckParametersEquals: false);    // 不比较参数：回滚后再设同一值也会发送
            }
        }

        /// <summary>
        /// 实际处理色温设置命令
        /// </summary>
        /// <param name="colorTemperature">最终确定的色温值</param>
        /// <param name="action">处理完成后的回调（可选）</param>
        private void SetColorTemperatureImpl(float colorTemperature, Action? action)
        {
            // The value sent comes from the current field through GetColorTempData, not from the
            // parameter, so in simple mode the index is turned into kelvin. Example: index 2 sends
            // 9300.
            NLogHelper.LogInfo(LogModuleType.Debug, $"开始处理色温值: {colorTemperature}");
            var date = new ColorTemperatureData() { Value = GetColorTempData() };
            ColorTemperatureService.Instance.SetColorTemperature(
                date,
                result =>
                {
                    // On success the parameter, in the UI's unit, becomes the confirmed value, and
                    // the kelvin value sent is broadcast and tracked.
                    if (result != null && result.IsSuccess)
                    {
                        //设置成功，将新值给变量
                        _rollBACKColorTValue = colorTemperature;
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);

                        MessageCenter.Instance.Publish("DEVICE_COLORTEMPERATURE_CHANGED",
                            new MessageEventArgs("DEVICE_COLORTEMPERATURE_CHANGED",
                                new KeyValuePair<string, int>(amt?.Sn, date.Value)));
                        MonitorControlTrackingUtil.TrackColorTemperature(ControlPageName.DeviceControl, amt, date.Value, true);
                    }
                    else
                    {
                        // On failure, or a null result, the control returns to the last confirmed
                        // value. The debouncer's callback is invoked after both branches.
                        ColorTemperature = _rollBACKColorTValue;
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Fail);
                        MonitorControlTrackingUtil.TrackColorTemperature(ControlPageName.DeviceControl, amt, date.Value, false, result?.OriginalMessage ?? string.Empty);
                    }
                    action?.Invoke();
                });
        }

        #endregion

        /// <summary>
        /// 黑屏状态
        /// </summary>
        public async Task<bool> GetBlackScreenState()
        {
            // Disables the black-screen buttons and shows the working state until UpdateBlackValue
            // re-enables them after a successful state read.
            BlackControlEnable = false;
            ScreenErrorViewMode.SetWorking();
            return await GetBlackScreenModel();
        }

        private async Task<bool> GetBrightModel()
        {
            // Brightness controls stay disabled from the start of the mode read until a successful
            // value read or a failed manual read-back enables them again.
            BriControlEnable = false;
            int seq = _brightnessReadSeq;
            var deviceSn = amt?.Sn;
            var tcs = new TaskCompletionSource<bool>();
            BrightnessService.Instance.GetModel((result) =>
            {
                try
                {
                    NLogHelper.LogInfo(LogModuleType.Debug, $"[{deviceSn}] 获取亮度模式回调 capturedSeq={seq} currentSeq={_brightnessReadSeq};msg:{result?.Message}");
                    // A reply for an older sequence is dropped: it completes with false, touches
                    // no property, and the drop is logged with both numbers.
                    if (seq != _brightnessReadSeq)
                    {
                        tcs.TrySetResult(false);
                        NLogHelper.LogInfo(LogModuleType.Debug, $"[{deviceSn}] 获取亮度模式回调丢弃 capturedSeq={seq} currentSeq={_brightnessReadSeq}");
                        return;
                    }

                    // Passes the reply to UpdateBrightModel, which sets BrightnessModelStr and,
                    // through its setter, the manual slider enable.
                    if (result != null && result.IsSuccess && result.Data != null)
                    {
                        UpdateBrightModel(true, result.Data);
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        UpdateBrightModel(false, null);
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });
            // 30-second race like the other reads. On timeout the method returns false while the
            // callback, if it arrives later, still applies its update.
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            if (await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask)
            {
                return false;
            }
            return await tcs.Task;
        }

        private void UpdateBrightModel(bool isSuccess, BrightnessMode mode)
        {
            // During a manual read-back a failed mode read keeps the mode already shown, instead
            // of forcing the MANUALLY fallback below.
            if (!isSuccess && _manualLightReadback)
            {
                return;
            }
            NLogHelper.LogInfo(LogModuleType.Debug, $"{amt?.Sn} 更新亮度模式：{BrightnessModelStr}=>{mode?.AdjustModel} ;isSuccess:{isSuccess}");
            if (isSuccess)
            {
                // A successful reply with no mode object also falls back to MANUALLY through the
                // null-coalescing default.
                BrightnessModelStr = mode?.AdjustModel.ToString() ?? CommonEnum.AdjustModel.MANUALLY.ToString();
            }
            else
            {
                // 读取失败兜底：回退到MANUALLY确保手动调节滑块可随时操作
                NLogHelper.LogInfo(LogModuleType.Debug, $"[{amt?.Sn}] 亮度模式回读失败，触发兜底模式 MANUALLY，capturedMode={BrightnessModelStr}");
                BrightnessModelStr = CommonEnum.AdjustModel.MANUALLY.ToString();
            }
        }

        private async Task<bool> GetBrightValue()
        {
            int seq = _brightnessReadSeq;
            var deviceSn = amt?.Sn;
            var tcs = new TaskCompletionSource<bool>();
            BrightnessService.Instance.GetScreenBrightness(result =>
            {
                // The sequence check runs before the try block, so a stale reply completes with
                // false even if logging or later steps would throw.
                NLogHelper.LogInfo(LogModuleType.Debug, $"[{deviceSn}] 获取亮度回调 capturedSeq={seq} currentSeq={_brightnessReadSeq};msg:{result?.Message}");
                if (seq != _brightnessReadSeq)
                {
                    tcs.TrySetResult(false);
                    NLogHelper.LogInfo(LogModuleType.Debug, $"[{deviceSn}] 获取亮度回调丢弃 capturedSeq={seq} currentSeq={_brightnessReadSeq}");
                    return;
                }

                try
                {
                    if (result != null && result.IsSuccess && result.Data != null)
                    {
                        UpdateBrightnessValue(true, result.Data.Ratio);
                        // Broadcasts the value read with the device serial, truncated to an
                        // integer. Example: ratio 63.8 is published as 63.
                        MessageCenter.Instance.Publish("DEVICE_BRIGHTNESS_CHANGED", new MessageEventArgs("DEVICE_BRIGHTNESS_CHANGED", new KeyValuePair<string, int>(amt?.Sn, (int)result.Data.Ratio)));
                        tcs.TrySetResult(true);
                    }
                    else if (_manualLightReadback)
                    {
                        tcs.TrySetResult(false);
                    }
                    else
                    {
                        // A failed non-manual read marks the section failed and keeps the
                        // brightness controls disabled.
                        BriErrorViewMode.SetFail();
                        BriControlEnable = false;
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            if (await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask)
            {
                return false;
            }
            return await tcs.Task;
        }

        /// <summary>
        /// Updates the displayed value, the confirmed value and the controls together, so a later
        /// failed set rolls back to the value last read from the device.
        /// </summary>
        private void UpdateBrightnessValue(bool isSuccess, float value)
        {
            NLogHelper.LogInfo(LogModuleType.Debug, $"{amt?.Sn} 更新亮度：{BrightnessValue} => {value} ;isSuccess:{isSuccess}");
            if (isSuccess)
            {
                // Success clears the error state and enables the brightness controls that
                // GetBrightModel or a device switch disabled.
                BriErrorViewMode.SetSuccess();
                BrightnessValue = value;
                BriControlEnable = true;
                RollBACKBrightValue = value;
            }
            else
            {
                BriErrorViewMode.SetFail();
                BrightnessValue = value;
                BriControlEnable = false;
                RollBACKBrightValue = value;
            }
        }

        private async Task SetBrightnessModel(BrightnessMode model)
        {
            //根据获取的数据显示到界面上
            BrightnessService.Instance.SetModel(model, async (result) =>
            {
                // On success the requested mode is written again. On a failure reply or a null
                // result, the mode shown before the request is restored and a failure popup
                // appears.
                if (result != null)
                {
                    if (result.IsSuccess)
                    {
                        BrightnessModelStr = model.AdjustModel.ToString();
                    }
                    else
                    {
                        BrightnessModelStr = _rollBackBrightnessModelStr;
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Fail);
                    }
                }
                else
                {
                    BrightnessModelStr = _rollBackBrightnessModelStr;
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Fail);
                }
            });
            // For MANUALLY the current brightness is read right after the mode request is issued,
            // so the manual slider shows the device's value; other modes skip this read.
            if (model.AdjustModel == CommonEnum.AdjustModel.MANUALLY)
            {
                NLogHelper.LogInfo(LogModuleType.Debug, $"{amt?.Sn} 设置亮度模式，手动模式主动获取亮度");
                await GetBrightValue();
            }
        }

        /// <summary>
        /// Defaults to 6500 when no value is given. Only the success branch uses the value, and in
        /// simple mode it becomes an index before both the shown and the confirmed value are set.
        /// </summary>
        private void UpdateColorTemperature(bool isSuccess, int data = 6500)
        {
            NLogHelper.LogInfo(LogModuleType.Debug, $"{amt?.Sn} 更新色温：{ColorTemperature} => {data} ;isSuccess:{isSuccess}");
            if (isSuccess)
            {
                ColorTempErrorViewMode.SetSuccess();
                if (_simpControlVisible == Visibility.Visible)
                {
                    // Example: the device reports 9300, so the three-step control shows index 2
                    // and the confirmed value also becomes 2, keeping both in the same unit.
                    ColorTemperature = ConvertSimpleTempUI(data);
                    _rollBACKColorTValue = ColorTemperature;
                }
                else
                {
                    ColorTemperature = data;
                    _rollBACKColorTValue = ColorTemperature;
                }
            }
            else
                ColorTempErrorViewMode.SetFail();
        }

        /// <summary>
        /// Maps kelvin to a step index: 4700→0, 6500→1, 9300→2. Any other kelvin value becomes 1,
        /// so an unlisted device value shows as the middle step.
        /// </summary>
        private int ConvertSimpleTempUI(int data)
        {
            switch (data)
            {
                case 4700:
                    return 0;
                case 6500:
                    return 1;
                case 9300:
                    return 2;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Inverse of ConvertSimpleTempUI: index 0→4700, 1→6500, 2→9300. Any other index sends
        /// 6500.
        /// </summary>
        private int ConvertUISimpleTemp(int data)
        {
            switch (data)
            {
                case 0:
                    return 4700;
                case 1:
                    return 6500;
                case 2:
                    return 9300;
                default:
                    return 6500;
            }
        }

        /// <summary>
        /// 根据Control界面获取色温
        /// </summary>
        /// <returns></returns>
        private int GetColorTempData()
        {
            // Reads the backing field, so it returns the value the UI last set even before any
            // debounce has fired.
            if (_simpControlVisible == Visibility.Visible)
            {
                return ConvertUISimpleTemp((int)_colorTemperature);
            }
            else
            {
                return (int)_colorTemperature;
            }
        }

        /// <summary>
        /// Switches the colour control between the three-step mode (bounds 0–2) and the kelvin
        /// slider (bounds 0–10000), and shows one of the two views.
        /// </summary>
        private void SimpleVisibility(bool isShow)
        {
            if (isShow)
            {
                SimpControlVisible = Visibility.Visible;
                MinColorTemperature = 0;
                MaxColorTemperature = 2;
                NomalControlVisible = Visibility.Collapsed;
            }
            else
            {
                SimpControlVisible = Visibility.Collapsed;
                MinColorTemperature = 0;
                MaxColorTemperature = 10000;//临时的
                NomalControlVisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// 设备信息验证
        /// </summary>
        private bool DeviceInfoVerify()
        {
            // True when both the device configuration and its ConfigInfo exist.
            // GetColorTemperatureData uses it before reading CscParameters.
            if (amt?.SFConfig != null && amt.SFConfig.ConfigInfo != null) { return true; }
            return false;
        }

        /// <summary>
        /// 设置无源黑屏命令
        /// </summary>
        /// <param name="obj"></param>
        private void SetBlackValueCommand(object obj)
        {
            // The parameter is ignored. The radio binding has already updated NormalChecked and
            // BlackChecked before this command runs.
            SetBlackScreenValue();
        }

        //设置开关和屏幕
        private async Task<bool> GetBlackScreenModel()
        {
            // Reads the black-screen mode. A failed reply passes MANUALLY, which
            // UpdateBlackScreenModel ignores on failure and only uses to mark the error view.
            var tcs = new TaskCompletionSource<bool>();
            ScreenStatusService.Instance.GetModel(result =>
            {
                try
                {
                    if (result != null && result.IsSuccess && result.Data != null)
                    {
                        UpdateBlackScreenModel(true, result.Data.AdjustModel);
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        UpdateBlackScreenModel(false, CommonEnum.AdjustModel.MANUALLY);
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            if (await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask)
            {
                return false;
            }
            return await tcs.Task;
        }

        private void UpdateBlackScreenModel(bool isSuccess, CommonEnum.AdjustModel mode)
        {
            if (isSuccess)
            {
                // MANUALLY re-enables the manual controls and clears auto. AUTO only sets the auto
                // flag and leaves the manual enable as it was. Any other mode clears the auto
                // flag.
                switch (mode)
                {
                    case CommonEnum.AdjustModel.MANUALLY:
                        ScreenStateManualEnable = true;
                        ScreenStateAutoState = false;
                        break;
                    case CommonEnum.AdjustModel.AUTO:
                        ScreenStateAutoState = true;
                        break;
                    default:
                        ScreenStateAutoState = false;
                        break;
                }
            }
            else
            {
                ScreenErrorViewMode.SetFail();
            }
        }

        /// <summary>
        /// 获取黑屏值
        /// </summary>
        private async Task<bool> GetBlackScreenValue()
        {
            // Reads the current screen status text. A failed reply passes an empty string, which
            // UpdateBlackValue treats as not NORMAL.
            var tcs = new TaskCompletionSource<bool>();
            ScreenStatusService.Instance.GetScreenState(result =>
            {
                try
                {
                    if (result != null && result.IsSuccess && result.Data != null)
                    {
                        UpdateBlackValue(true, result.Data.Status);
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        UpdateBlackValue(false, string.Empty);
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            if (await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask)
            {
                return false;
            }
            return await tcs.Task;
        }

        private void UpdateBlackValue(bool isSuccess, string value)
        {
            if (isSuccess)
            {
                ScreenErrorViewMode.SetSuccess();
                //判断选中状态
                NormalChecked =
                    value == CommonEnum.StatusModel.NORMAL.ToString().ToUpper() ? true : false;
                BlackChecked = !NormalChecked;
                BlackControlEnable = true;
            }
            else
            {
                ScreenErrorViewMode.SetFail();

                // On failure the value is empty, so BlackChecked ends false and NormalChecked
                // true, while the buttons stay disabled and the error view shows failure.
                BlackChecked =
                    value == CommonEnum.StatusModel.NORMAL.ToString().ToUpper() ? true : false;
                NormalChecked = !BlackChecked;
                BlackControlEnable = false;
            }
        }

        /// <summary>
        /// 设置
        /// </summary>
        /// <returns></returns>
        private async Task SetScreenInfo()
        {
            ScreenStatusMode screenStatusMode = new ScreenStatusMode();
            // Requests the opposite of the current state: auto on asks for MANUALLY, auto off asks
            // for AUTO. The flag itself changes only when the device accepts.
            if (ScreenStateAutoState)
            {
                screenStatusMode.AdjustModel = CommonEnum.AdjustModel.MANUALLY;
            }
            else
            {
                screenStatusMode.AdjustModel = CommonEnum.AdjustModel.AUTO;
            }
            await SetBlackScreenModel(screenStatusMode);
        }

        private async Task SetBlackScreenModel(ScreenStatusMode model)
        {
            // The callback updates ScreenStateAutoState only on success. A failure reply and a
            // null result both show the same failure popup and leave the state unchanged.
            ScreenStatusService.Instance.SetModel(model, async (result) =>
            {
                if (result != null)
                {
                    if (result.IsSuccess)
                    {
                        //设置成功
                        ScreenStateAutoState =
                            model.AdjustModel == CommonEnum.AdjustModel.AUTO
                                ? true
                                : false;
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                    }
                    else
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Fail);
                    }
                }
                else
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Fail);
                }
            });
            // After requesting manual mode, the current black or normal state is read so the radio
            // buttons match the device.
            if (model.AdjustModel == CommonEnum.AdjustModel.MANUALLY)
            {
                //是手动模式，获取下黑屏值
                await GetBlackScreenValue();
            }
        }

        /// <summary>
        /// 设置无源黑屏值
        /// </summary>
        private void SetBlackScreenValue()
        {
            ScreenStatusData statusData = new ScreenStatusData();
            // Sends the upper-cased enum name for the selected radio button. NORMAL when
            // NormalChecked is true, otherwise BLACK.
            if (NormalChecked)
            {
                statusData.Status = CommonEnum.StatusModel.NORMAL.ToString().ToUpper();
            }
            else
            {
                statusData.Status = CommonEnum.StatusModel.BLACK.ToString().ToUpper();
            }

            ScreenStatusService.Instance.SetScreenState(statusData,
                    result =>
                    {
                        // The outcome is tracked with the device's original message before the
                        // popup, for both success and failure.
                        bool isSuccess = result != null && result.IsSuccess;
                        MonitorControlTrackingUtil.TrackScreenStatus(ControlPageName.DeviceControl, amt, statusData, isSuccess, result?.OriginalMessage ?? string.Empty);
                        if (result == null || !result.IsSuccess)
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Fail);
                            return;
                        }

                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                    });
        }

        private void OnTimeBrightCommand(object obj)
        {
            ShowOnTimeBrightView();
        }

        /// <summary>
        /// Builds a new dialog on each call and attaches confirmAction only when one is given.
        /// LoadData runs on the dialog's own view model before ShowDialog, which blocks until the
        /// dialog closes.
        /// </summary>
        private void ShowOnTimeBrightView(Action? confirmAction = null)
        {
            _timeBrightnessView = new TimeBrightnessSetView();
            if (confirmAction != null)
            {
                _timeBrightnessView.ConfirmAction = confirmAction;
            }
            _timeBrightnessVM = (TimeBrightnessSetVM)_timeBrightnessView.DataContext;
            _timeBrightnessVM.LoadData();
            _timeBrightnessView.ShowDialog();
        }

        private void EnvironmentBrightnessCommand(object obj)
        {
            ShowEnvironmentBrightnessView();
        }

        /// <summary>
        /// Same steps as ShowOnTimeBrightView for the ambient brightness mapping table. The view's
        /// DataContext must be a BrightnessMappingTableVM, or the cast throws.
        /// </summary>
        private void ShowEnvironmentBrightnessView(Action? confirmAction = null)
        {
            _environmentBrightView = new BrightnessMappingTableView();
            if (confirmAction != null)
            {
                _environmentBrightView.ConfirmAction = confirmAction;
            }
            _environmentBrightVM = (BrightnessMappingTableVM)_environmentBrightView.DataContext;
            _environmentBrightVM.LoadData();
            _environmentBrightView.ShowDialog();
        }

        private void AutoScreentCommand(object obj)
        {
            ShowAutoScreentView(() => ScreenStateAutoState = true);
        }

        /// <summary>
        /// Same steps for the timed screen-state dialog. The DataContext cast requires a
        /// ScreenStateTimeSetVM.
        /// </summary>
        private void ShowAutoScreentView(Action? confirmAction = null)
        {
            _autoScreenStatusView = new ScreenStateTimeSetView();
            if (confirmAction != null)
            {
                _autoScreenStatusView.ConfirmAction = confirmAction;
            }
            _autoScreenStatusVM = (ScreenStateTimeSetVM)_autoScreenStatusView.DataContext;
            _autoScreenStatusVM.LoadData();
            _autoScreenStatusView.ShowDialog();
        }

        public override string GetTitle()
        {
            return ResourceDictionaryManager.GetResource("Control_ScreenControl");
        }

        #region Volume

        /// <summary>
        /// Set on each volume read from the device configuration's Voice flag. When it is false, no
        /// volume request is made.
        /// </summary>
        private bool _isSupportVolume;

        public bool IsSupportVolume
        {
            get { return _isSupportVolume; }
            set { SetProperty(ref _isSupportVolume, value); }
        }

        /// <summary>
        /// Volume stored as a whole number. The setter truncates, for example 37.9 becomes 37, and
        /// the getter truncates again.
        /// </summary>
        private double _audioValue;

        public double AudioValue
        {
            get
            {
                // 避免出现为0.00001的情况
                return (int)_audioValue;
            }
            set
            {
                SetProperty(ref _audioValue, (int)value);
            }
        }

        /// <summary>
        /// Last confirmed volume. A successful set writes the field directly, and a failed set
        /// copies it back into AudioValue.
        /// </summary>
        private double _audioValueBack;

        public double AudioValueBack
        {
            get
            {
                // 避免出现为0.00001的情况
                return (int)_audioValueBack;
            }
            set
            {
                SetProperty(ref _audioValueBack, (int)value);
            }
        }

        /// <summary>
        /// 400 ms volume debouncer built with an extra constructor argument of -1, unlike the
        /// brightness and colour debouncers.
        /// </summary>
        private readonly ActionDebouncer<int> _setVolumnValueDebouncer = new ActionDebouncer<int>(TimeSpan.FromMilliseconds(400), -1);

        public ICommand AudioChangeCommand
        {
            get
            {
                // New command instance on each get. The parameter is ignored, and
                // OnValueChangeCommand reads AudioValue instead.
                return new DelegateCommand<object>(OnValueChangeCommand, (arg) => true);
            }
        }

        public void OnValueChangeCommand(object obj)
        {
            NLogHelper.LogDebug($"设置音量:{AudioValue}");
            // Passes the truncated current volume to the debouncer with isCheckParametersEquals
            // true; SetAudioValue receives the value that is finally sent.
            _setVolumnValueDebouncer.Debounce(
                action: SetAudioValue,  // 自定义处理方法
                p: (int)AudioValue,                // 传递值
                isCheckParametersEquals: true);
        }

        /// <summary>
        /// 获取音量
        /// </summary>
        private async Task<bool> GetAudioValue()
        {
            // When volume is unsupported the read returns true, so AllReadBack is not marked
            // failed by devices without audio.
            IsSupportVolume = amt?.SFConfig?.ConfigInfo.Voice ?? false;
            NLogHelper.LogDebug($"{amt?.Sn}是否支持音量:{IsSupportVolume}");
            if (!IsSupportVolume)
            {
                return true;
            }
            var tcs = new TaskCompletionSource<bool>();
            PlayControlService.Instance.GetVolume(result =>
            {
                try
                {
                    if (result != null && result.IsSuccess && result.Data != null)
                    {
                        var tempModel = result.Data;
                        NLogHelper.LogDebug($"获取音量成功:{tempModel.Ratio}");
                        // A successful read sets both the shown and the confirmed volume, then
                        // broadcasts the value with the device serial.
                        AudioValue = AudioValueBack = (int)tempModel.Ratio;
                        MessageCenter.Instance.Publish("DEVICE_AUDIO_CHANGED", new MessageEventArgs("DEVICE_AUDIO_CHANGED", new KeyValuePair<string, int>(amt?.Sn, (int)tempModel.Ratio)));
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        NLogHelper.LogDebug("获取音量失败:");
                        // A failed read shows 0 but leaves AudioValueBack as it was, so a later
                        // failed set restores the older confirmed value.
                        AudioValue = 0;
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });
            // 30-second race like the other reads; the timeout branch also marks
            // ColorTempErrorViewMode failed before returning false.
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            if (await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask)
            {
                ColorTempErrorViewMode.SetFail();
                return false;
            }
            return await tcs.Task;
        }

        private void SetAudioValue(int audioValue, Action? action)
        {
            // Shows the requested volume right away. The device callback either confirms it or
            // puts back AudioValueBack.
            AudioValue = audioValue;
            PlayControlService.Instance.SetVolume(audioValue, (result) =>
            {
                // The debouncer's callback runs first, before the result is examined, for every
                // outcome including a null result.
                action?.Invoke();
                var message = ResourceDictionaryManager.GetResource("Volume_SetFail");
                // Success returns early after confirming and broadcasting. Code 37 only changes
                // the failure message, and the block that follows runs for every other outcome,
                // including a null result.
                if (result != null)
                {
                    if (result.IsSuccess)
                    {
                        //设置成功
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                        _audioValueBack = _audioValue;
                        MessageCenter.Instance.Publish("DEVICE_AUDIO_CHANGED", new MessageEventArgs("DEVICE_AUDIO_CHANGED", new KeyValuePair<string, int>(amt?.Sn, (int)_audioValue)));
                        MonitorControlTrackingUtil.TrackVolume(ControlPageName.DeviceControl, amt, audioValue, true);
                        return;
                    }

                    //37 表示被锁定
                    if (result.Code == 37)
                    {
                        message = ResourceDictionaryManager.GetResource("Lora_SyncTip");
                    }
                }
                {
                    // Rolls back to the last confirmed volume and shows either the generic volume
                    // failure text or the Lora_SyncTip text.
                    AudioValue = _audioValueBack;
                    ResultBox.Instance.ShowResult(message, ResultType.Fail);
                    MonitorControlTrackingUtil.TrackVolume(ControlPageName.DeviceControl, amt, audioValue, false, result?.OriginalMessage ?? string.Empty);
                }
            });
        }

        #endregion

        #region 自定义视频源切换
        /// <summary>
        /// True when the device reports video-source mode 2. Set false without a request when the
        /// device configuration does not enable custom video-source switching.
        /// </summary>
        private bool _isdaptiveMode;
        /// <summary>
        /// 是否是自适应模式
        /// </summary>
        public bool IsAdaptiveMode
        {
            get { return _isdaptiveMode; }
            set { SetProperty(ref _isdaptiveMode, value); }
        }
        private async Task<bool> GetSwitchCustomVideoSourceMode()
        {
            NLogHelper.LogDebug(LogModuleType.Bll, "GetSwitchCustomVideoSourceMode start");
            // The `!= true` comparison treats a null configuration chain the same as false, so
            // such devices skip the request and report success.
            if (amt?.SFConfig?.ConfigInfo.Resolution.CustomVideoSourceModeSwitching != true)
            {
                IsAdaptiveMode = false;
                return true;
            }

            var result = await VideoSourceService.Instance.GetVideoSouthModeAsync();
            // Only a Data value of exactly 2 turns adaptive mode on; success is taken from the
            // result's IsSuccess.
            IsAdaptiveMode = result.Data == 2;
            return result.IsSuccess;
        }
        #endregion

        #region  DeviceEvent

        /// <summary>
        /// Listens on the _SCREENSHOT topics, which differ from the topics this class publishes, so
        /// values changed from another screen reach this panel without echoing its own broadcasts.
        /// </summary>
        private void SubscribeDeviceValueChanged()
        {
            MessageCenter.Instance.Subscribe("DEVICE_BRIGHTNESS_CHANGED_SCREENSHOT", DeviceBrightnessChanged);
            MessageCenter.Instance.Subscribe("DEVICE_AUDIO_CHANGED_SCREENSHOT", DeviceAudioChanged);
            MessageCenter.Instance.Subscribe("DEVICE_COLORTEMPERATURE_CHANGED_SCREENSHOT", DeviceColortemperatureChanged);
        }

        /// <summary>
        /// Removes the same three handlers. OnUpdateDeviceModel calls this right before
        /// subscribing, so repeated device switches do not rely on the message center to ignore an
        /// already registered handler.
        /// </summary>
        private void UnSubscribeDeviceValueChanged()
        {
            MessageCenter.Instance.Unsubscribe("DEVICE_BRIGHTNESS_CHANGED_SCREENSHOT", DeviceBrightnessChanged);
            MessageCenter.Instance.Unsubscribe("DEVICE_AUDIO_CHANGED_SCREENSHOT", DeviceAudioChanged);
            MessageCenter.Instance.Unsubscribe("DEVICE_COLORTEMPERATURE_CHANGED_SCREENSHOT", DeviceColortemperatureChanged);
        }


        /// <summary>
        /// Handles only messages whose payload is a serial-and-integer pair for the current device;
        /// other payload types and serials are ignored. Only the shown value changes, not the
        /// confirmed value.
        /// </summary>
        private void DeviceBrightnessChanged(object data, MessageEventArgs message)
        {
            if (message.Data is KeyValuePair<string, int> kv)
            {
                if (kv.Key == amt?.Sn)
                {
                    this.BrightnessValue = kv.Value;
                }
            }
        }

        /// <summary>
        /// Same serial filter for volume. Only AudioValue changes, so the next failed set still
        /// rolls back to AudioValueBack.
        /// </summary>
        private void DeviceAudioChanged(object data, MessageEventArgs message)
        {
            if (message.Data is KeyValuePair<string, int> kv)
            {
                if (kv.Key == amt?.Sn)
                {
                    this.AudioValue = kv.Value;
                }
            }
        }

        /// <summary>
        /// Goes through UpdateColorTemperature, which turns the incoming kelvin into a step index
        /// in simple mode and also updates the confirmed value.
        /// </summary>
        private void DeviceColortemperatureChanged(object data, MessageEventArgs message)
        {
            if (message.Data is KeyValuePair<string, int> kv)
            {
                if (kv.Key == amt?.Sn)
                {
                    UpdateColorTemperature(true, kv.Value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Unsubscribes and bumps the brightness sequence, so brightness replies still in flight
        /// when the page unloads are dropped instead of updating a hidden panel.
        /// </summary>
        public override void OnUnLoad()
        {
            UnSubscribeDeviceValueChanged();
            _brightnessReadSeq++;
            NLogHelper.LogInfo(LogModuleType.Debug, $"[{amt?.Sn}] ControlPictureViewModel unload, invalidate brightness readback seq={_brightnessReadSeq}");
            base.OnUnLoad();
        }

        /// <summary>
        /// Quiet read-back: sections that are fine report failures by popup, while sections already
        /// in the failed state show the loading display again.
        /// </summary>
        public override Task<bool> OnReadBack()
        {
            NLogHelper.LogInfo(LogModuleType.UI, $"OnReadBack {amt?.Sn}");
            return AllReadBack(false);
        }

        /// <summary>
        /// The apply button is hidden (IsShowApplyBtn = false): every change here is sent at once.
        /// </summary>
        public override Task<bool> OnApply()
        {
            // Returns success without sending anything, because each change here is sent when it
            // is made.
            return Task.FromResult(true);
        }

        protected override void OnUpdateDeviceModel(DeviceModel deviceModel)
        {
            // Hides the parent's apply button on every device update, even when deviceModel is
            // null.
            OnUpdateParentHandle?.Invoke(new MonitorHomeSettingUpdateInfo()
            {
                IsShowApplyBtn = false
            });

            //暂时没有设置按钮的逻辑，无法显示默认
            if (deviceModel != null)
            {
                NLogHelper.LogInfo(LogModuleType.UI, $"OnDeviceModelChanged {deviceModel.Sn}");
                // Resets brightness before anything else: the sequence bump makes replies for the
                // previous device drop out, and the controls stay disabled until new data arrives.
                PrepareBrightnessSafeStateOnDeviceSwitch(deviceModel.Sn);
                UnSubscribeDeviceValueChanged();
                SubscribeDeviceValueChanged();

                // 亮度模式控件可见性：根据设备能力（SupportPeriod=true→显示）
                var supportPeriod = deviceModel.SFConfig?.ConfigInfo.BrightConfig.SupportPeriod ?? false;
                // The automatic brightness option is visible only when the device's brightness
                // configuration reports SupportPeriod true; a missing configuration hides it.
                BrightnessModelAutoVisibility = supportPeriod ? Visibility.Visible : Visibility.Collapsed;
                NLogHelper.LogInfo(LogModuleType.Debug,
                    $"[{deviceModel.Sn}] 亮度模式能力判定 SupportPeriod={supportPeriod}, AutoRadioVisibility={BrightnessModelAutoVisibility}, CurrentMode={BrightnessModelStr}");

                // Starts a full read-back with load-state display and does not await it, so the
                // device switch returns before the replies arrive.
                _ = AllReadBack(true);
            }
        }

        private void PrepareBrightnessSafeStateOnDeviceSwitch(string newDeviceSn)
        {
            // Keeps the current mode text but disables both brightness controls and shows loading
            // and working states. Only a successful read or a mode change for the new device
            // enables them again.
            _brightnessReadSeq++;
            LightLoadType = LoadType.IsLoading;
            BriControlEnable = false;
            ManualBriEnable = false;
            BriErrorViewMode.SetWorking();
            NLogHelper.LogInfo(LogModuleType.Debug, $"[{newDeviceSn}] 设备切换，亮度状态重置为安全态，readSeq={_brightnessReadSeq}, keepMode={BrightnessModelStr}, vmHash={this.GetHashCode()}");
        }
    }
}
