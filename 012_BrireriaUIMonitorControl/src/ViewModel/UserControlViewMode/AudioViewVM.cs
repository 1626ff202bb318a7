/*
 * Holds a device's volume for a monitor-control page and keeps the on-screen value in step with
 * the device. GetAudio disables the control and reads the volume through PlayControlService, and
 * the reply fills AudioValue and RollBACKValue. User changes arrive through ValueChangeCommand, go
 * through a 400 ms debouncer, and are sent with SetVolume. A confirmed send moves the rollback
 * value forward; a failed one restores AudioValue from it and shows an error box. ErrorUcvm shows
 * the working, success and fail states, and its retry calls GetAudio again.
 */
using brireria.Core.Device.Control.CommonModel;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.Helper;
using System;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class AudioViewVM : UiDeviceSelectedViewModel
    {
        #region 属性
        private double _audioValue;
        public double AudioValue
        {
            get { return (int)_audioValue; }
            set
            {
                // The comparison uses the raw incoming double, but the stored value is truncated,
                // so setting 37.8 after 37 still calls SetProperty, which stores 37 again.
                if (_audioValue != value)
                    SetProperty(ref _audioValue, (int)value);
            }
        }
        /// <summary>
        /// Last volume the device confirmed; a failed SetVolume restores AudioValue to it.
        /// </summary>
        private double _rollBACKValue;
        public double RollBACKValue
        {
            get { return (int)_rollBACKValue; }
            set
            {
                if (_rollBACKValue != value)
                    SetProperty(ref _rollBACKValue, (int)value);
            }
        }
        private bool _controlEnable = true;
        public bool ControlEnable
        {
            get { return _controlEnable; }
            set { SetProperty(ref _controlEnable, value); }
        }
        private ErrorUcvm _errorUCViewMode = new ErrorUcvm();
        public ErrorUcvm ErrorUCViewMode
        {
            get { return _errorUCViewMode; }
            set
            {
                SetProperty(ref _errorUCViewMode, value);
            }
        }
        private ICommand _valueChangeCommand;
        #endregion

        /// <summary>
        /// SetAudio uses this to hand values to SetAudioValue with a 400 ms window.
        /// </summary>
        private readonly ActionDebouncer<int> _setVolumnValueDebouncer =
            new(TimeSpan.FromMilliseconds(400));


        public AudioViewVM() : base(false)
        {
            // Wires the error panel's retry to a full reload through GetAudio.
            if (_errorUCViewMode != null)
            {
                _errorUCViewMode.RetryAction = RetryCommand;
            }
        }

        public ICommand ValueChangeCommand => _valueChangeCommand ?? (_valueChangeCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(BrightnessValueChanged, (arg) => true));

        /// <summary>
        /// Reads the already truncated AudioValue; the command parameter is ignored.
        /// </summary>
        private void BrightnessValueChanged(object obj)
        {
            SetAudio((int)AudioValue);
        }

        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
        }

        public void GetAudio()
        {
            // The control stays disabled until a successful read in UpdateAudioValue re-enables
            // it.
            ControlEnable = false;
            ErrorUCViewMode.SetWorking();
            GetAudioValue();
        }


        public void SetAudio(int audioValue)
        {
            _setVolumnValueDebouncer.Debounce(SetAudioValue, audioValue);
        }


        /// <summary>
        /// On failure the volume falls back to 50 and both values are reset to it, while
        /// ControlEnable stays false.
        /// </summary>
        private void UpdateAudioValue(bool isSuccess, int value = 50)
        {
            if (isSuccess)
            {
                ErrorUCViewMode.SetSuccess();
                AudioValue = value;
                RollBACKValue = value;
                ControlEnable = true;
            }
            else
            {
                ErrorUCViewMode.SetFail();
                AudioValue = value;
                ControlEnable = false;
                RollBACKValue = value;
            }
        }

        /// <summary>
        /// 获取音量
        /// </summary>
        private void GetAudioValue()
        {
            PlayControlService.Instance.GetVolume((result) =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    // Ratio is truncated to an int, so 63.9 shows as 63.
                    UpdateAudioValue(true, (int)(result.Data.Ratio));
                }
                else
                {
                    UpdateAudioValue(false);
                }
            });
        }

        /// <summary>
        /// 设置音量
        /// </summary>
        private void SetAudioValue(int audioValue, Action action)
        {
            // Shows the requested value before the device answers; on failure it is restored
            // below.
            AudioValue = audioValue;
            PlayControlService.Instance.SetVolume(audioValue, (result) =>
            {
                // Invokes the callback handed over by the debouncer before the result is examined,
                // whatever the outcome.
                action?.Invoke();
                string message = ResourceDictionaryManager.GetResource("Volume_SetFail");
                DeviceModel deviceModel = PlayControlService.Instance.DeviceModel;
                if (result is { IsSuccess: true })
                {
                    // Writes the backing field directly, so no change notification is raised for
                    // RollBACKValue.
                    _rollBACKValue = _audioValue;
                    MonitorControlTrackingUtil.TrackVolume(ControlPageName.DeviceControl, deviceModel, audioValue, true);
                }
                else
                {
                    // Result code 37 replaces the generic fail message with the Lora_SyncTip
                    // resource; other failures, including a null result, keep Volume_SetFail.
                    if (result?.Code == 37)
                        message = ResourceDictionaryManager.GetResource("Lora_SyncTip");
                    AudioValue = _rollBACKValue;
                    ResultBox.Instance.ShowResult(message, ResultType.Error);
                    MonitorControlTrackingUtil.TrackVolume(ControlPageName.DeviceControl, deviceModel, audioValue, false, result?.OriginalMessage ?? string.Empty);
                }
            });
        }


        /// <summary>
        /// 页面重试
        /// </summary>
        private void RetryCommand()
        {
            GetAudio();
        }

        
        
    }
}
