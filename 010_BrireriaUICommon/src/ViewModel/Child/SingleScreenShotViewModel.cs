/*
 * Drives the controls shown beside a single-device screenshot. Selecting a device tree item makes
 * that device the only entry in _deviceModels and requests a screenshot. It then fetches the
 * brightness value and brightness adjust mode from the device services in parallel, and also
 * volume, color temperature and video source mode when each is supported. One slider, SliderValue,
 * serves both brightness and volume: IsSetVolume picks which debounced command SetSliderValue
 * sends, and a failed set puts the slider back to the last confirmed value. Successful sets
 * publish *_SCREENSHOT messages keyed by the device Sn, while handlers on the plain DEVICE_*
 * topics update cached values for the selected device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base.MessageCenter;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.ColorTemperature.Model;
using static brireria.Core.Device.Control.CommonModel.CommonEnum;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;

namespace Brireria.UI.Common.ViewModel.Child
{
    public class SingleScreenShotViewModel : ScreenShotViewModel
    {
        /// <summary>
        /// Last known brightness adjust mode of the selected device, read by
        /// RefreshBrightnessSliderEnabled and the tooltip. It is set by GetBrightnessMode, which
        /// falls back to MANUALLY, and by DeviceBrightnessModeChanged. Before any fetch it holds
        /// the enum's default value.
        /// </summary>
        private AdjustModel _currentBrightnessAdjustModel;
        /// <summary>
        /// Backing field for IsSetVolume; true means the shared slider sends volume instead of
        /// brightness.
        /// </summary>
        private bool _isSetVolume;

        /// <summary>
        /// Passes true to the ScreenShotViewModel constructor.
        /// </summary>
        public SingleScreenShotViewModel() : base(true)
        {
        }

        /// <summary>
        /// async void, so the awaited device load at the end runs after the caller has returned,
        /// and any exception it throws does not reach the caller. Setting IsAdaptiveMode to false
        /// already runs RefreshBrightnessSliderEnabled through its setter, before the new device's
        /// mode and settings are known.
        /// </summary>
        protected override async void OnTreeItemSelectChanged(TreeItemModel model)
        {
            NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"开始切换截图 {GetHashCode()}");
            base.OnTreeItemSelectChanged(model);
            IsAdaptiveMode = false;
            if (model is TreeDeviceItemModel device)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"选中设备 {device.DeviceModel.Sn} {GetHashCode()}");
                // Clear runs before Add so _deviceModels holds just this device.
                // _deviceModels[0].Sn is then the Sn used in every publish, and the Sn the message
                // handlers match against.
                Clear();
                _deviceModels.Add(device.DeviceModel);
                UpdatePageInfo();
                OnGetScreenShot();
                // Awaited last, so the screenshot request is not held up by the device setting
                // queries, each of which can wait up to 30 seconds.
                await LoadSingleDeviceInfo(device.DeviceModel);
            }
            else
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"其他类型，理论不应该出现 {model} {GetHashCode()}");
            }

            NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"完成截图切换 {GetHashCode()}");
        }

        /// <summary>
        /// IsOnLoaded is cleared before the base unload runs. The handlers are unsubscribed
        /// afterwards so DEVICE_* messages no longer update this instance.
        /// </summary>
        public override void OnUnLoad()
        {
            IsOnLoaded = false;
            base.OnUnLoad();
            NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"{GetHashCode()} OnUnLoad");
            UnSubscribeDeviceValueChanged();
        }

        /// <summary>
        /// Returns one bool per query, in the order the tasks are added: brightness value,
        /// brightness mode, then color temperature, audio and video source mode when each applies.
        /// For example, a device with Voice and CustomVideoSourceModeSwitching set yields four
        /// results, [value, mode, audio, videoSourceMode]. When SFConfig is null it returns an
        /// empty array without subscribing to anything, and only IsSupportAudio is reset.
        /// </summary>
        private async Task<bool[]> LoadSingleDeviceInfo(DeviceModel deviceModel)
        {
            if (deviceModel.SFConfig == null)
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.Device, $"LoadSingleDeviceInfo {deviceModel.Sn} SFConfig is null");
                IsSupportAudio = false;
                return [];
            }

            // Each handler is unsubscribed right before it is subscribed again. Selecting another
            // device therefore goes through the same pair of calls and does not add a second
            // registration of the same handlers.
            UnSubscribeDeviceValueChanged();
            SubscribeDeviceValueChanged();
            // 目前屏幕预览模组不支持色温调节
            IsSupportColorTemperature = false;
            // A null ConfigInfo or a null Voice both leave audio unsupported.
            IsSupportAudio = deviceModel.SFConfig.ConfigInfo?.Voice ?? false;
            List<Task<bool>> tasks =
            [
                GetBrightnessValue(),
                GetBrightnessMode(),
            ];
            // IsSupportColorTemperature was set to false two lines above, so this branch is
            // skipped on this path.
            if (IsSupportColorTemperature)
            {
                tasks.Add(GetColorTemperatureValue());
            }

            if (IsSupportAudio)
            {
                tasks.Add(GetAudioValue());
            }

            // ConfigInfo may be null here, as in the Voice read above.
            if (deviceModel.SFConfig.ConfigInfo?.Resolution.CustomVideoSourceModeSwitching == true)
            {
                tasks.Add(GetSwitchCustomVideoSourceMode());
            }

            // An exception stored in any query's TaskCompletionSource is rethrown here. In that
            // case RefreshBrightnessSliderEnabled below is not reached. A query that times out
            // only contributes false to the results.
            var results = await Task.WhenAll(tasks);
            // Runs once all queries are done, so the enabled state uses both the fetched adjust
            // mode and any adaptive mode set by GetSwitchCustomVideoSourceMode.
            RefreshBrightnessSliderEnabled();
            return results;
        }

        #region 亮度调节

        private bool _isBrightnessSliderEnabled = true;

        public bool IsBrightnessSliderEnabled
        {
            get => _isBrightnessSliderEnabled;
            set => SetProperty(ref _isBrightnessSliderEnabled, value);
        }

        private bool _isBrightnessButtonEnabled = true;

        public bool IsBrightnessButtonEnabled
        {
            get => _isBrightnessButtonEnabled;
            set => SetProperty(ref _isBrightnessButtonEnabled, value);
        }

        private string _brightnessButtonToolTip = string.Empty;

        public string BrightnessButtonToolTip
        {
            get => _brightnessButtonToolTip;
            set => SetProperty(ref _brightnessButtonToolTip, value);
        }

        /// <summary>
        /// The value the single slider shows and sends, whether brightness or volume. Failed sets
        /// put it back to BrightnessValue or AudioValue.
        /// </summary>
        private int _sliderValue = 50;

        public int SliderValue
        {
            get => _sliderValue;
            set => SetProperty(ref _sliderValue, value);
        }

        public bool IsSetVolume
        {
            get => _isSetVolume;
            set
            {
                // Switching between volume and brightness re-evaluates the slider state right
                // away. In volume mode the slider unlocks even while brightness is locked.
                SetProperty(ref _isSetVolume, value);
                RefreshBrightnessSliderEnabled();
            }
        }

        /// <summary>
        /// The slider is shared by brightness and volume. In volume mode it stays enabled even when
        /// brightness is locked by adaptive mode or a non-manual adjust model, but the brightness
        /// button still follows the brightness rule.
        /// </summary>
        public void RefreshBrightnessSliderEnabled()
        {
            //选中高级自适应模式 或者 定时模式  不允许滑动进度调整
            var enabled = !IsAdaptiveMode && _currentBrightnessAdjustModel == AdjustModel.MANUALLY;
            //调整音量 就不控制了 亮度不允许的情况下 滑动进度条可以调整音量
            if (IsSetVolume)
            {
                IsBrightnessSliderEnabled = true;
            }
            else
            {
                IsBrightnessSliderEnabled = enabled;
            }

            // Must be assigned before the tooltip is built, because GetBrightnessButtonToolTip
            // reads IsBrightnessButtonEnabled. Example: IsAdaptiveMode false, mode AUTO and
            // IsSetVolume true gives slider enabled, button disabled, and the auto-disabled
            // tooltip.
            IsBrightnessButtonEnabled = enabled;
            BrightnessButtonToolTip = GetBrightnessButtonToolTip();
        }

        /// <summary>
        /// An enabled button always gets the Control_Light text. A disabled one gets a
        /// mode-specific text for AUTO or TIMES. Any other reason, such as adaptive mode with a
        /// MANUALLY adjust model, falls back to Control_Light.
        /// </summary>
        private string GetBrightnessButtonToolTip()
        {
            if (IsBrightnessButtonEnabled)
            {
                return ResourceDictionaryManager.GetResource("Control_Light");
            }

            switch (_currentBrightnessAdjustModel)
            {
                case AdjustModel.AUTO:
                    return ResourceDictionaryManager.GetResource("ScreenShotText_BrightnessAutoDisabledTooltip");
                case AdjustModel.TIMES:
                    return ResourceDictionaryManager.GetResource("ScreenShotText_BrightnessTimingDisabledTooltip");
                default:
                    return ResourceDictionaryManager.GetResource("Control_Light");
            }
        }

        /// <summary>
        /// Entry point for the slider. It sends SliderValue as volume or as brightness depending on
        /// IsSetVolume, each through its own debouncer.
        /// </summary>
        public void SetSliderValue()
        {
            if (IsSetVolume)
            {
                SetVolume();
                return;
            }

            SetBrightness();
        }

        #endregion

        #region 色温调节

        private bool _isSupportColorTemperature;

        public bool IsSupportColorTemperature
        {
            get => _isSupportColorTemperature;
            set => SetProperty(ref _isSupportColorTemperature, value);
        }

        private bool _isColorTemperature;

        public bool IsColorTemperature
        {
            get => _isColorTemperature;
            set => SetProperty(ref _isColorTemperature, value);
        }

        /// <summary>
        /// Last confirmed color temperature as a UI index (0, 1 or 2), defaulting to 1. A failed
        /// set restores ColorTemperature from this value.
        /// </summary>
        public float ColorTemperatureValue { get; set; } = 1;
        private float _colorTemperature;

        public float ColorTemperature
        {
            // Both getter and setter drop the fraction by casting to int, so a value of 1.7 is
            // stored and read as 1.
            get => (float)(int)_colorTemperature;
            set => SetProperty(ref _colorTemperature, (float)(int)value);
        }

        /// <summary>
        /// Given a 400 ms window and an initial value of 0. Debounce hands SetColorTemperatureImpl
        /// the value along with an action that the handler invokes once the device replies.
        /// </summary>
        private readonly ActionDebouncer<float> _colorTempDebouncer = new(TimeSpan.FromMilliseconds(400), 0);

        private async Task<bool> GetColorTemperatureValue()
        {
            // The service answers through a callback. The TaskCompletionSource turns that callback
            // into an awaitable result, and TrySet* keeps a second completion from throwing.
            var tcs = new TaskCompletionSource<bool>();
            NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"GetColorTemperatureValue start");
            ColorTemperatureService.Instance.GetColorTemperature(result =>
            {
                try
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"GetColorTemperatureValue end {result?.Message}");
                    if (result is { IsSuccess: true } && result.Data is { } data)
                    {
                        ColorTemperatureValue = ConvertSimpleTempUI(data.Value);
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        // On failure or missing data the cached value returns to index 1, the same
                        // index that 6500 maps to.
                        ColorTemperatureValue = 1;
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(Base.Log.LogModuleType.ScreenShot, "GetColorTemperatureValue ex ", ex);
                    tcs.TrySetException(ex);
                }
            });
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            // If the 30 second delay finishes first the query yields false, and a callback that
            // comes later still updates ColorTemperatureValue. Otherwise awaiting tcs.Task gives
            // the result or rethrows the exception stored in the catch block.
            return await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask ? false : await tcs.Task;
        }

        public void SetColorTemperatureValue()
        {
            _colorTempDebouncer.Debounce(SetColorTemperatureImpl, ColorTemperature);
        }

        private void SetColorTemperatureImpl(float colorTemperature, Action action)
        {
            NLogHelper.LogInfo($"开始处理色温值: {colorTemperature}");
            // Sends the backing field _colorTemperature, converted to the device value, rather
            // than the debounced colorTemperature parameter. The parameter is only used to log and
            // to cache on success.
            var data = new ColorTemperatureData() { Value = ConvertUISimpleTemp((int)_colorTemperature), };
            ColorTemperatureService.Instance.SetColorTemperature(data, result =>
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"SetColorTemperatureImpl end {result?.Message}");
                if (result is { IsSuccess: true })
                {
                    ColorTemperatureValue = colorTemperature;
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                    // The published value is the device value, such as 6500, not the UI index.
                    // _deviceModels[0] requires a device to have been selected.
                    MessageCenter.Instance.Publish("DEVICE_COLORTEMPERATURE_CHANGED_SCREENSHOT", new MessageEventArgs(
                        "DEVICE_COLORTEMPERATURE_CHANGED_SCREENSHOT", new KeyValuePair<string, int>(_deviceModels[0].Sn, data.Value)));
                }
                else
                {
                    ColorTemperature = ColorTemperatureValue;
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Error);
                }

                // Called on both success and failure, so the debouncer is always handed back the
                // completion action.
                action?.Invoke();
            });
        }

        /// <summary>
        /// Maps device color temperature values to slider indices, 4700→0, 6500→1 and 9300→2. Any
        /// other value shows as 1, so a device reporting 5000 displays index 1 and would be written
        /// back as 6500.
        /// </summary>
        private int ConvertSimpleTempUI(int data)
        {
            return data switch
            {
                4700 => 0,
                6500 => 1,
                9300 => 2,
                _ => 1,
            };
        }

        /// <summary>
        /// Inverse of ConvertSimpleTempUI. Indices outside 0 to 2 are sent as 6500.
        /// </summary>
        private int ConvertUISimpleTemp(int data)
        {
            return data switch
            {
                0 => 4700,
                1 => 6500,
                2 => 9300,
                _ => 6500,
            };
        }

        #endregion

        #region 音量调节

        private bool _isSupportAudio;

        public bool IsSupportAudio
        {
            get => _isSupportAudio;
            set => SetProperty(ref _isSupportAudio, value);
        }

        /// <summary>
        /// Last confirmed volume, defaulting to 50. It is the value the slider returns to when a
        /// volume set fails.
        /// </summary>
        public float AudioValue { get; set; } = 50;

        private async Task<bool> GetAudioValue()
        {
            var tcs = new TaskCompletionSource<bool>();
            NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"GetAudioValue start");
            PlayControlService.Instance.GetVolume(result =>
            {
                try
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"GetAudioValue end {result?.Message}");
                    if (result is { IsSuccess: true } && result.Data is { } data)
                    {
                        NLogHelper.LogInfo($"获取音量成功:{data.Ratio}");
                        // The reply's Ratio is stored directly as the volume value.
                        AudioValue = (float)data.Ratio;
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        NLogHelper.LogInfo("获取音量失败:");
                        AudioValue = 50;
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(Base.Log.LogModuleType.ScreenShot, "GetAudioValue ex ", ex);
                    tcs.TrySetException(ex);
                }
            });
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            // Same 30 second timeout pattern as the other getters. An exception caught in the
            // callback is rethrown when tcs.Task is awaited, which in turn makes Task.WhenAll
            // throw in LoadSingleDeviceInfo.
            return await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask ? false : await tcs.Task;
        }

        /// <summary>
        /// A separate debouncer from brightness, so volume and brightness commands are not merged
        /// with each other.
        /// </summary>
        private readonly ActionDebouncer<float> _setVolumnValueDebouncer = new(TimeSpan.FromMilliseconds(400), 0);

        private void SetVolume()
        {
            // Sends SliderValue, so the slider must already hold the new volume when
            // SetSliderValue is called.
            _setVolumnValueDebouncer.Debounce(SetAudioValue, SliderValue);
        }

        private void SetAudioValue(float audioValue, Action action)
        {
            NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"SetAudioValue start");
            PlayControlService.Instance.SetVolume((int)audioValue, result =>
            {
                NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"SetAudioValue end {result?.Message}");
                // Unlike the brightness path, the debouncer's action runs before the result is
                // examined.
                action?.Invoke();
                // Default failure text, used when result is null or its code has no specific text.
                var errorStr = ResourceDictionaryManager.GetResource("Brightness_SetMode_Fail");
                if (result != null)
                {
                    if (result.IsSuccess)
                    {
                        AudioValue = audioValue;
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                        MessageCenter.Instance.Publish("DEVICE_AUDIO_CHANGED_SCREENSHOT", new MessageEventArgs(
                            "DEVICE_AUDIO_CHANGED_SCREENSHOT", new KeyValuePair<string, int>(_deviceModels[0].Sn, (int)audioValue)));
                        return;
                    }

                    // Only code 37 switches the text, to Lora_SyncTip. Every failure, whatever its
                    // code, still resets the slider below.
                    if (result.Code == 37)
                    {
                        errorStr = ResourceDictionaryManager.GetResource("Lora_SyncTip");
                    }
                }

                // Reverts the slider to the last confirmed volume. For example, a failed set to 80
                // with AudioValue 50 puts the slider back at 50.
                SliderValue = (int)AudioValue;
                ResultBox.Instance.ShowResult(errorStr, ResultType.Error);
            });
        }

        #endregion

        #region 亮度

        /// <summary>
        /// 获得亮度模式
        /// </summary>
        /// <returns></returns>
        private async Task<bool> GetBrightnessMode()
        {
            var tcs = new TaskCompletionSource<bool>();
            NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"GetBrightnessMode start");
            BrightnessService.Instance.GetModel(result =>
            {
                try
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"GetBrightnessMode end {result?.Message}");
                    if (result is { IsSuccess: true, Data: not null })
                    {
                        // Takes the mode reported by the device. RefreshBrightnessSliderEnabled is
                        // not called here; LoadSingleDeviceInfo calls it after all queries finish.
                        _currentBrightnessAdjustModel = result.Data.AdjustModel;
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        _currentBrightnessAdjustModel = AdjustModel.MANUALLY;
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(Base.Log.LogModuleType.ScreenShot, "GetBrightnessMode ex ", ex);
                    _currentBrightnessAdjustModel = AdjustModel.MANUALLY;
                    tcs.TrySetResult(false);
                }
            });
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            // Unlike the other getters, every failure here falls back to MANUALLY and completes with
            // false. A bad mode reply therefore never faults the batch, and brightness stays
            // adjustable.
            return await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask ? false : await tcs.Task;
        }

        /// <summary>
        /// 获得当前亮度
        /// </summary>
        /// <returns></returns>
        private async Task<bool> GetBrightnessValue()
        {
            var tcs = new TaskCompletionSource<bool>();
            NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"GetBrightnessValue start");
            BrightnessService.Instance.GetScreenBrightness(result =>
            {
                try
                {
                    NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"GetBrightnessValue end {result?.Message}");
                    if (result is { IsSuccess: true } && result.Data is { } data)
                    {
                        // BrightnessValue is an auto-property, so this updates the cached value
                        // without touching SliderValue.
                        BrightnessValue = data.Ratio;
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        BrightnessValue = 50;
                        tcs.TrySetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(Base.Log.LogModuleType.ScreenShot, "GetBrightnessValue ex ", ex);
                    tcs.TrySetException(ex);
                }
            });
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            // A timeout yields false. An exception caught in the callback is rethrown here and
            // faults the whole batch in LoadSingleDeviceInfo.
            return await Task.WhenAny(tcs.Task, timeoutTask) == timeoutTask ? false : await tcs.Task;
        }

        /// <summary>
        /// Last confirmed brightness, defaulting to 50. Failed brightness sets restore SliderValue
        /// from it.
        /// </summary>
        public float BrightnessValue { get; set; } = 50f;
        private readonly ActionDebouncer<float> _brightDebouncer = new(TimeSpan.FromMilliseconds(400), 0);

        /// <summary>
        /// 设置当前亮度
        /// </summary>
        private void SetBrightness()
        {
            // Like SetVolume, it sends the slider's current value through its own 400 ms
            // debouncer.
            _brightDebouncer.Debounce(ProcessNextBrightnessCommand, SliderValue);
        }


        /// <summary>
        /// 处理设置亮度当前亮度
        /// </summary>
        private void ProcessNextBrightnessCommand(float brightnessValue, Action callback = null)
        {
            NLogHelper.LogInfo($"开始处理亮度值: {brightnessValue}");
            // The float passes straight into BrightValue without rounding here; the published
            // value below is truncated to int.
            var brightValue = new BrightValue(brightnessValue);
            BrightnessService.Instance.SetScreenBrightness(brightValue, result =>
            {
                CheckSetScreenBrightnessResult(result, brightnessValue);
                // Called after the result is handled, so the debouncer is handed back the
                // completion action only after the slider has been updated or restored.
                callback?.Invoke();
            });
        }

        /// <summary>
        /// A null result skips every code check and ends with the generic failure text. Codes 37
        /// and 17 each get their own message, and every failure path resets the slider to
        /// BrightnessValue. Example: a set to 80 rejected with code 17 while BrightnessValue is 50
        /// puts the slider back at 50 and shows the HDR tooltip text.
        /// </summary>
        private void CheckSetScreenBrightnessResult(ResultData<BrightValue> result, float nextBrightnessValue)
        {
            if (result != null)
            {
                if (result.IsSuccess)
                {
                    BrightnessValue = nextBrightnessValue;
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                    NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"亮度设置成功: {nextBrightnessValue}");
                    // The topic ends in _SCREENSHOT, while this instance subscribes to
                    // DEVICE_BRIGHTNESS_CHANGED, so its own publish does not reach
                    // DeviceBrightnessChanged under these topic names.
                    MessageCenter.Instance.Publish("DEVICE_BRIGHTNESS_CHANGED_SCREENSHOT", new MessageEventArgs(
                        "DEVICE_BRIGHTNESS_CHANGED_SCREENSHOT", new KeyValuePair<string, int>(_deviceModels[0].Sn, (int)nextBrightnessValue)));
                    return;
                }

                if (result.Code == 37)
                {
                    SliderValue = (int)BrightnessValue;
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Lora_SyncTip"), ResultType.Error);
                    NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"亮度设置失败 Lora_SyncTip: {nextBrightnessValue}");
                    return;
                }

                if (result.Code == 17)
                {
                    SliderValue = (int)BrightnessValue;
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenShotText_HDRTooltip"), ResultType.Error);
                    NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"亮度设置失败 ScreenShotText_HDRTooltip: {nextBrightnessValue}");
                    return;
                }
            }

            SliderValue = (int)BrightnessValue;
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_Brightness_Set_fail"), ResultType.Error);
            NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"亮度设置失败: {nextBrightnessValue}");
        }

        #endregion

        #region 自适应平区模式

        private bool _isAdaptiveMode;

        public bool IsAdaptiveMode
        {
            get => _isAdaptiveMode;
            set
            {
                // The setter refreshes the slider and button state every time, including the
                // forced false on device selection.
                SetProperty(ref _isAdaptiveMode, value);
                RefreshBrightnessSliderEnabled();
            }
        }

        private async Task<bool> GetSwitchCustomVideoSourceMode()
        {
            NLogHelper.LogInfo(Base.Log.LogModuleType.ScreenShot, $"GetSwitchCustomVideoSourceMode start");
            // This query has no timeout or try/catch, unlike the callback-based getters; it
            // returns once the service task completes.
            var response = await VideoSourceService.Instance.GetVideoSouthModeAsync();
            // A Data value of 2 turns adaptive mode on and any other value turns it off. The
            // setter then refreshes the enabled state.
            IsAdaptiveMode = response.Data == 2;
            return response.IsSuccess;
        }

        #endregion

        #region vm订阅东西

        /// <summary>
        /// Registers the four handlers for the plain DEVICE_* topics; each handler checks the
        /// payload against the selected device's Sn.
        /// </summary>
        private void SubscribeDeviceValueChanged()
        {
            MessageCenter.Instance.Subscribe("DEVICE_BRIGHTNESS_CHANGED", DeviceBrightnessChanged);
            MessageCenter.Instance.Subscribe("DEVICE_AUDIO_CHANGED", DeviceAudioChanged);
            MessageCenter.Instance.Subscribe("DEVICE_COLORTEMPERATURE_CHANGED", DeviceColortemperatureChanged);
            MessageCenter.Instance.Subscribe("DEVICE_BRIGHTNESS_MODE_CHANGED", DeviceBrightnessModeChanged);
        }

        private void UnSubscribeDeviceValueChanged()
        {
            MessageCenter.Instance.Unsubscribe("DEVICE_BRIGHTNESS_CHANGED", DeviceBrightnessChanged);
            MessageCenter.Instance.Unsubscribe("DEVICE_AUDIO_CHANGED", DeviceAudioChanged);
            MessageCenter.Instance.Unsubscribe("DEVICE_COLORTEMPERATURE_CHANGED", DeviceColortemperatureChanged);
            MessageCenter.Instance.Unsubscribe("DEVICE_BRIGHTNESS_MODE_CHANGED", DeviceBrightnessModeChanged);
        }

        /// <summary>
        /// Acts only on a KeyValuePair&lt;string, int&gt; payload whose key matches a device in
        /// _deviceModels. It updates the cached brightness only and leaves SliderValue unchanged.
        /// </summary>
        private void DeviceBrightnessChanged(object data, MessageEventArgs message)
        {
            if (message.Data is KeyValuePair<string, int> kv)
            {
                var device = _deviceModels.FirstOrDefault(x => x.Sn == kv.Key);
                if (device != null)
                {
                    BrightnessValue = kv.Value;
                }
            }
        }

        /// <summary>
        /// Same Sn filter as the brightness handler; the received volume becomes the value a failed
        /// volume set will restore.
        /// </summary>
        private void DeviceAudioChanged(object data, MessageEventArgs message)
        {
            if (message.Data is KeyValuePair<string, int> kv)
            {
                var device = _deviceModels.FirstOrDefault(x => x.Sn == kv.Key);
                if (device != null)
                {
                    AudioValue = kv.Value;
                }
            }
        }

        private void DeviceColortemperatureChanged(object data, MessageEventArgs message)
        {
            if (message.Data is KeyValuePair<string, int> kv)
            {
                var device = _deviceModels.FirstOrDefault(x => x.Sn == kv.Key);
                if (device != null)
                {
                    // The payload holds the device value, which is converted to a UI index here.
                    // For example, 9300 becomes 2, and an unlisted value becomes 1.
                    ColorTemperatureValue = ConvertSimpleTempUI(kv.Value);
                }
            }
        }

        /// <summary>
        /// 亮度模式改变
        /// </summary>
        /// <param name="data"></param>
        /// <param name="message"></param>
        private void DeviceBrightnessModeChanged(object data, MessageEventArgs message)
        {
            if (message.Data is KeyValuePair<string, int> kv)
            {
                var device = _deviceModels.FirstOrDefault(x => x.Sn == kv.Key);
                if (device != null)
                {
                    // The int payload is cast straight to AdjustModel, and the enabled state is
                    // recomputed right away, so a mode change from elsewhere can lock or unlock
                    // the slider immediately.
                    _currentBrightnessAdjustModel = (AdjustModel)kv.Value;
                    RefreshBrightnessSliderEnabled();
                }
            }
        }

        #endregion
    }
}
