/*
 * View model for a device's screen brightness panel: it reads the adjust mode and brightness ratio
 * from BrightnessService, shows them, and sends slider changes and mode choices back to the
 * device. Reads run asynchronously through callbacks, and ErrorUCViewMode moves from working to
 * success or fail as replies arrive; its retry action repeats the whole read. Slider changes go
 * through a 400 ms debouncer to ProcessNextBrightnessCommand, and _rollBACKbrightValue keeps the
 * last value the device accepted or reported, so a failed set snaps the slider back.
 * JudgingAutoModel and JudgingTimeModel check whether the auto or timed mode has saved settings
 * and open a setup dialog when none exist.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.CommonModel;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.View.UserControlView.ControlChildView;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using static brireria.Core.Device.Control.CommonModel.CommonEnum;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class BrightUCVM : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Last brightness the device reported or accepted; every failed set copies it back into
        /// BrightnessValue.
        /// </summary>
        private double _rollBACKbrightValue;
        private double _brightnessValue;
        /// <summary>
        /// Starts as the MANUALLY name, so the slider is enabled before the first mode reply
        /// arrives.
        /// </summary>
        private string _brightnessModelStr = AdjustModel.MANUALLY.ToString();
        private Visibility _brightnessModelAutoVisibility;
        private bool _brightnessControlEnable = true;
        private ICommand _enterCommand;
        private ICommand _brightnessModelSelectCommand;
        private ICommand _valueChangeCommand;
        private ErrorUcvm _errorUCViewMode = new();

        private BrightnessMappingTableView _environmentBrightView;
        private BrightnessMappingTableVM _environmentBrightVM;
        private TimeBrightnessSetView _timeBrightnessView;
        private TimeBrightnessSetVM _timeBrightnessVM;

        public Action<EnterEnum> NavigateAction { get; set; }

        public double RollBACKBrightValue
        {
            // Reads and stores are truncated to whole numbers, e.g. 72.9 is stored and read back
            // as 72.
            get { return (int)_rollBACKbrightValue; }
            set
            {
                if (_rollBACKbrightValue != value)
                {
                    // The inequality test runs on the untruncated value, so 72.4 against a stored
                    // 72 still reaches SetProperty, which stores 72 again.
                    SetProperty(ref _rollBACKbrightValue, (int)value);
                }
            }
        }

        public double BrightnessValue
        {
            // Same truncation as RollBACKBrightValue: a slider position of 63.8 is shown and sent
            // as 63.
            get { return (int)_brightnessValue; }
            set
            {
                if (_brightnessValue != value)
                {
                    SetProperty(ref _brightnessValue, (int)value);
                }
            }
        }

        public string BrightnessModelStr
        {
            get { return _brightnessModelStr; }
            set
            {
                SetProperty(ref _brightnessModelStr, value);
                // The slider is enabled only while the mode text equals the MANUALLY name; AUTO or
                // any other text, including one that fails to parse, disables it.
                BrightnessControlEnable = value == AdjustModel.MANUALLY.ToString();
            }
        }

        public Visibility BrightnessModelAutoVisibility
        {
            get { return _brightnessModelAutoVisibility; }
            set { SetProperty(ref _brightnessModelAutoVisibility, value); }
        }

        public bool BrightnessControlEnable
        {
            get { return _brightnessControlEnable; }
            set { SetProperty(ref _brightnessControlEnable, value); }
        }

        public ICommand EnterCommand
        {
            get
            {
                // Every invocation navigates to the Picture entry, whatever the parameter; the
                // command is created on first read and reused.
                return _enterCommand ?? (_enterCommand = new DelegateCommand<object>(JumpPage, arg => true));
            }
        }

        public ICommand BrightnessModelSelectCommand
        {
            get
            {
                return _brightnessModelSelectCommand ??
                       (_brightnessModelSelectCommand = new DelegateCommand<object>(BrightnessModelSelectAction, arg => true));
            }
        }

        public ICommand ValueChangeCommand
        {
            get
            {
                // Sends the current BrightnessValue through the debounced set path; the command
                // parameter is ignored.
                return _valueChangeCommand ?? (_valueChangeCommand = new DelegateCommand<object>(BrightnessValueChanged, arg => true));
            }
        }

        private void BrightnessValueChanged(object obj)
        {
            SetBrightnessValue();
        }


        /// <summary>
        /// Hides the base member so bindings against this type see the instance whose RetryAction
        /// the constructor wires.
        /// </summary>
        public new ErrorUcvm ErrorUCViewMode
        {
            get { return _errorUCViewMode; }
            set { SetProperty(ref _errorUCViewMode, value); }
        }

        public BrightUCVM() : base(false)
        {
            _errorUCViewMode.RetryAction = RetryCommand;
        }

        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
        }

        private void JumpPage(object obj)
        {
            NavigateAction?.Invoke(EnterEnum.Picture);
        }

        private void RetryCommand()
        {
            // Retry repeats the full read of mode and brightness, not only the step that failed.
            GetBrightnessValue();
        }

        private void GetBrightModel()
        {
            // A failed or empty reply marks the panel failed and leaves BrightnessModelStr
            // unchanged.
            BrightnessService.Instance.GetModel((result) =>
            {
                if (result is { IsSuccess: true })
                {
                    var data = result.Data;
                    if (data != null)
                    {
                        BrightnessModelStr = data.AdjustModel.ToString();
                        return;
                    }
                }
                ErrorUCViewMode.SetFail();
            });
        }

        private void GetBrightValue()
        {
            BrightnessService.Instance.GetScreenBrightness((result) =>
            {
                if (result is { IsSuccess: true, Data: not null })
                {
                    // The ratio is cast to int before display, dropping any fraction.
                    UpdateBrightnessValue(true, (int)result.Data.Ratio);
                }
                else
                {
                    // On failure the slider is still moved to 50 and that 50 becomes the rollback
                    // value, so a later failed set returns to 50.
                    UpdateBrightnessValue(false, 50);
                }

            });
        }

        /// <summary>
        /// Both branches set the same values and re-derive the enable flag from the current mode
        /// text; only the error panel state differs, so an earlier disable from GetBrightnessValue
        /// is lifted either way.
        /// </summary>
        private void UpdateBrightnessValue(bool isSuccess, int value)
        {
            if (isSuccess)
            {
                ErrorUCViewMode.SetSuccess();
                BrightnessValue = value;
                RollBACKBrightValue = value;
                BrightnessControlEnable = BrightnessModelStr == AdjustModel.MANUALLY.ToString();
            }
            else
            {
                ErrorUCViewMode.SetFail();
                BrightnessValue = value;
                RollBACKBrightValue = value;
                BrightnessControlEnable = BrightnessModelStr == AdjustModel.MANUALLY.ToString();
            }
        }

        private void BrightnessModelSelectAction(object obj)
        {
            // Text that does not parse as an AdjustModel sends nothing to the device.
            if (!Enum.TryParse(BrightnessModelStr, out AdjustModel modeSelcet)) return;
            BrightnessMode model = new()
            {
                AdjustModel = modeSelcet
            };
            SetBrightnessModel(model);
        }

        private void SetAutoInfo(object obj)
        {
            BrightnessMode model = new();
            model.AdjustModel = AdjustModel.AUTO;
            SetBrightnessModel(model);
        }

        private void SetBrightnessModel(BrightnessMode model)
        {
            // Success is silent; result code 37 shows the Lora_SyncTip warning, while a null
            // result or any other code shows the generic mode-set failure.
            BrightnessService.Instance.SetModel(model, (result) =>
            {
                if (result != null)
                {
                    if (result.IsSuccess)
                    {
                        return;
                    }
                    else if (result.Code == 37)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Lora_SyncTip"), ResultType.Warning);
                        return;
                    }
                }
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Brightness_SetMode_Fail"), ResultType.Warning);
            });

            // The brightness read starts right after SetModel returns, not inside its callback, so
            // it does not wait for the mode change to be confirmed.
            if (model.AdjustModel == AdjustModel.MANUALLY)
            {
                GetBrightValue();
            }
        }

        public void GetBrightnessValue()
        {
            // The slider stays disabled until the brightness reply re-derives the flag; if the
            // mode reply comes later, the BrightnessModelStr setter updates the flag again.
            BrightnessControlEnable = false;
            ErrorUCViewMode.SetWorking();
            GetBrightModel();
            GetBrightValue();
        }


        /// <summary>设置亮度值</summary>
        public void SetBrightnessValue()
        {
            SetBrightnessValue((float)_brightnessValue);
        }

        /// <summary>
        /// 判断是做自动亮度模式  是否有保存配置亮度对应的环境亮度，没有则弹窗设置
        /// </summary>
        public async Task<bool> JudgingAutoModel(Action confirmAction)
        {
            // If the service has not answered within 2 seconds, WaitAsync throws
            // OperationCanceledException to the caller instead of returning a value.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            var tcs = new TaskCompletionSource<bool>();
            BrightnessService.Instance.GetAutoAdjustSolution((result) =>
             {
                 // A solution counts as saved only when it has at least one segment; a failure,
                 // null data or an empty list all return false.
                 if (result is { IsSuccess: true, Data: not null } && result.Data.SegmentList.Count > 0)
                 {
                     tcs.SetResult(true);
                     return;
                 }
                 tcs.SetResult(false);
                 // The dialog opens after the result is set, so the awaiting caller can resume
                 // with false while the modal dialog is still open.
                 ShowEnvironmentBrightnessView(confirmAction);
             });
            return await tcs.Task.WaitAsync(cts.Token);
        }

        /// <summary>
        /// 判断是做时间亮度模式  是否有亮度配置，没有则弹窗设置
        /// </summary>
        public async Task<bool> JudgingTimeModel(Action confirmAction)
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            var tcs = new TaskCompletionSource<bool>();
            BrightnessService.Instance.GetTimesAdjustSolution((result) =>
            {
                // Same rule as the auto check, using the Conditions count: zero conditions or a
                // failed reply return false and open the timed setup dialog.
                if (result is { IsSuccess: true, Data: not null } && result.Data.Conditions.Count > 0)
                {
                    tcs.SetResult(true);
                    return;
                }

                tcs.SetResult(false);
                ShowOnTimeBrightView(confirmAction);
            });
            return await tcs.Task.WaitAsync(cts.Token);
        }

        /// <summary>
        /// 设置环境光亮度弹窗
        /// </summary>
        private void ShowEnvironmentBrightnessView(Action confirmAction = null)
        {
            // A new view and view model are built on every call; ConfirmAction is replaced only
            // when one is given, and LoadData runs before ShowDialog blocks.
            _environmentBrightView = new BrightnessMappingTableView();
            if (confirmAction != null)
                _environmentBrightView.ConfirmAction = confirmAction;
            _environmentBrightVM = (BrightnessMappingTableVM)_environmentBrightView.DataContext;
            _environmentBrightVM.LoadData();
            _environmentBrightView.ShowDialog();
        }

        /// <summary>
        /// 设置分时亮度弹窗
        /// </summary>
        private void ShowOnTimeBrightView(Action confirmAction = null)
        {
            _timeBrightnessView = new TimeBrightnessSetView();

            if (confirmAction != null)
                _timeBrightnessView.ConfirmAction = confirmAction;
            _timeBrightnessVM = (TimeBrightnessSetVM)_timeBrightnessView.DataContext;
            _timeBrightnessVM.LoadData();
            _timeBrightnessView.ShowDialog();
        }
        // 防抖实例
        private ActionDebouncer<float> _setBrightnessValueDebouncer = new(TimeSpan.FromMilliseconds(400), 0f);
        /// <summary>
        /// The debounced delegate receives a completion callback that ProcessNextBrightnessCommand
        /// invokes only after the device reply has been checked.
        /// </summary>
        public void SetBrightnessValue(float brightnessValue)
        {
            _setBrightnessValueDebouncer.Debounce(
                (param, resultCallback) => ProcessNextBrightnessCommand(param, resultCallback), brightnessValue, true);
        }

        private void ProcessNextBrightnessCommand(float brightnessValue, Action callback = null)
        {
            NLogHelper.LogInfo($"开始处理亮度值: {brightnessValue}");
            // The slider shows the value being sent at once; a failed reply puts the rollback
            // value back.
            BrightnessValue = brightnessValue;
            BrightnessService.Instance.SetScreenBrightness(new BrightValue(brightnessValue), (result) =>
            {
                CheckSetScreenBrightnessResult(result, brightnessValue);
                // 执行回调
                callback?.Invoke();
            });
        }


        /// <summary>
        /// Three outcomes: success records the new rollback value; code 37 reverts and shows
        /// Lora_SyncTip; a null result or any other code reverts and shows the generic failure.
        /// Each outcome is also tracked with the truncated value.
        /// </summary>
        private void CheckSetScreenBrightnessResult(ResultData<BrightValue> result, double nextBrightnessValue)
        {
            var deviceModel = PlayControlService.Instance.DeviceModel;
            // The tracked value is truncated, e.g. 63.8 is reported as 63.
            var actTemp = (int)nextBrightnessValue;
            if (result != null)
            {
                if (result.IsSuccess)
                {
                    // Written to the field directly, so no change notification is raised for
                    // RollBACKBrightValue.
                    _rollBACKbrightValue = nextBrightnessValue;
                    NLogHelper.LogDebug($"亮度设置成功: {nextBrightnessValue}");
                    MonitorControlTrackingUtil.TrackBrightness(ControlPageName.DeviceControl, deviceModel, actTemp, true);
                    return;
                }
                else if (result.Code == 37)              // 不符合设置条件
                {
                    BrightnessValue = _rollBACKbrightValue;
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Lora_SyncTip"), ResultType.Warning);
                    NLogHelper.LogError($"亮度设置失败 Lora_SyncTip: {nextBrightnessValue}");
                    MonitorControlTrackingUtil.TrackBrightness(ControlPageName.DeviceControl, deviceModel, actTemp, false, result.OriginalMessage ?? string.Empty);
                    return;
                }

            }
            // Reached for a null result and for any failure code other than 37.
            BrightnessValue = _rollBACKbrightValue;
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_Brightness_Set_fail"), ResultType.Warning);
            NLogHelper.LogError($"亮度设置失败: {nextBrightnessValue}");
            MonitorControlTrackingUtil.TrackBrightness(ControlPageName.DeviceControl, deviceModel, actTemp, false, result?.OriginalMessage ?? string.Empty);
        }
    }
}
