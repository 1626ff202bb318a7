/*
 * View model for a device's color temperature panel, with two slider modes picked through
 * SimpleVisibility: a simple mode whose positions 0, 1 and 2 map to 4700, 6500 and 9300, and a
 * normal mode that uses raw values inside the range the device reports. GetColorTemp reads the
 * current value and converts it to the active mode's scale; ErrorUCViewMode shows the progress and
 * retries that read. SetColorTemp passes changes through a 400 ms debouncer to SetColorTempImpl,
 * which converts the slider value to a device value, sends it and restores the last accepted
 * slider value if the set fails.
 */
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Control.ColorTemperature.Model;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.Helper;
using System;
using System.Windows;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class ColorTemperatureVM : UiDeviceSelectedViewModel
    {
        private double _minColorTemperature;
        private double _colorTemperature;
        private ErrorUcvm _errorUCViewMode = new();
        /// <summary>
        /// Normal-mode upper bound until SimpleVisibility or a device range reply changes it.
        /// </summary>
        private double _maxColorTemperature = 10000;
        private bool _controlEnable = true;
        /// <summary>
        /// Besides driving the view, this field selects the mode: Visible means simple mode in
        /// GetColorTempData and UpdateColorTemperature.
        /// </summary>
        private Visibility _simpControlVisible;
        private Visibility _nomalControlVisible = Visibility.Collapsed;
        /// <summary>
        /// Holds the slider-scale value (the 0 to 2 position in simple mode), so a revert puts the
        /// slider back where it was.
        /// </summary>
        private double _rollBACKValue;

        public new ErrorUcvm ErrorUCViewMode
        {
            get { return _errorUCViewMode; }
            set { SetProperty(ref _errorUCViewMode, value); }
        }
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
        public double ColorTemperature
        {
            get { return (int)_colorTemperature; }
            set
            {
                if (_colorTemperature != value)
                {
                    // Unlike the other numeric properties this setter rounds, e.g. 6499.6 becomes
                    // 6500, while the getter truncates.
                    SetProperty(ref _colorTemperature, (int)Math.Round(value));
                }
            }
        }

        public bool ControlEnable
        {
            get { return _controlEnable; }
            set { SetProperty(ref _controlEnable, value); }
        }

        public Visibility SimpControlVisible
        {
            get { return _simpControlVisible; }
            set
            {
                SetProperty(ref _simpControlVisible, value);
            }
        }

        public Visibility NomalControlVisible
        {
            get { return _nomalControlVisible; }
            set
            {
                SetProperty(ref _nomalControlVisible, value);
            }
        }

        public double RollBACKValue
        {
            get { return (int)_rollBACKValue; }
            set
            {
                if (_rollBACKValue != value)
                {
                    SetProperty(ref _rollBACKValue, (int)value);
                }
            }
        }

        public void GetColorTemp()
        {
            // The control stays disabled until a successful reply; a failed read leaves it
            // disabled and the value unchanged.
            ControlEnable = false;
            ErrorUCViewMode.SetWorking();
            ColorTemperatureService.Instance.GetColorTemperature((result) =>
            {
                if (result is { IsSuccess: true, Data: not null })
                {
                    UpdateColorTemperature(true, result.Data.Value);
                }
                else
                {
                    UpdateColorTemperature(false);
                }
            });
        }

        public void GetColorTempRange()
        {
            // Only a successful reply changes the bounds; a failure keeps whatever range is
            // already set.
            ColorTemperatureService.Instance.GetColorTemperatureRange((result) =>
            {
                if (result is { IsSuccess: true, Data: not null })
                {
                    var data = result.Data;
                    if (data != null)
                    {
                        MinColorTemperature = data.MinValue;
                        MaxColorTemperature = data.MaxValue;
                    }
                }
            });
        }

        // 防抖实例 - 将色温值作为参数传入
        private ActionDebouncer<int> _actionDebouncer = new(TimeSpan.FromMilliseconds(400), 0);

        public void SetColorTemp(int colorTemp)
        {
            // The value passed is on the slider's scale; SetColorTempImpl converts it to a device
            // value.
            _actionDebouncer.Debounce(
                SetColorTempImpl, colorTemp, true);
        }

        private void SetColorTempImpl(int colorTemp, Action resultAction = null)
        {
            NLogHelper.LogInfo($"开始处理色温值: {colorTemp}");
            ColorTemperature = colorTemp;
            ColorTemperatureData colorTemperatureData = new();
            // In simple mode a position becomes a device value, e.g. 2 is sent as 9300; in normal
            // mode the value is sent unchanged.
            colorTemperatureData.Value = GetColorTempData((int)colorTemp);
            ColorTemperatureService.Instance.SetColorTemperature(colorTemperatureData, (result) =>
            {
                var deviceModel = PlayControlService.Instance.DeviceModel;
                var actTemp = colorTemperatureData.Value;
                if (result is { IsSuccess: true })
                {
                    // Success stores the slider-scale value, not the converted device value.
                    _rollBACKValue = colorTemp;
                    MonitorControlTrackingUtil.TrackColorTemperature(ControlPageName.DeviceControl, deviceModel, actTemp, true);
                }
                else
                {
                    // Any failure, including a null result, restores the slider and shows the
                    // set-failure warning.
                    ColorTemperature = _rollBACKValue;
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("ColorTemperature_SetFail"), ResultType.Warning);
                    MonitorControlTrackingUtil.TrackColorTemperature(ControlPageName.DeviceControl, deviceModel, actTemp, false, result?.OriginalMessage ?? string.Empty);
                }
                // Runs after success and failure alike, so the debouncer learns the request has
                // finished.
                resultAction?.Invoke();
            });
        }

        public void SimpleVisibility(bool isShow)
        {
            if (isShow)
            {
                SimpControlVisible = Visibility.Visible;
                // Simple mode limits the slider to the three positions 0, 1 and 2.
                MinColorTemperature = 0;
                MaxColorTemperature = 2;
                NomalControlVisible = Visibility.Collapsed;
            }
            else
            {
                // The range request starts before the fixed 2000 to 10000 defaults are assigned,
                // so a successful reply that arrives afterwards replaces those defaults.
                GetColorTempRange();
                SimpControlVisible = Visibility.Collapsed;
                MinColorTemperature = 2000;
                MaxColorTemperature = 10000;
                NomalControlVisible = Visibility.Visible;
            }
        }

        public ColorTemperatureVM() : base(false)
        {
            // Retry reruns the full read of the current value.
            _errorUCViewMode.RetryAction = RetryCommand;
        }

        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
        }

        private void RetryCommand()
        {
            GetColorTemp();
        }

        /// <summary>
        /// The default of 6500 is used only by callers that omit the value; the failure branch
        /// ignores it.
        /// </summary>
        private void UpdateColorTemperature(bool isSuccess, int data = 6500)
        {
            if (isSuccess)
            {
                ErrorUCViewMode.SetSuccess();
                if (_simpControlVisible == Visibility.Visible)
                {
                    // Device values are mapped to positions, e.g. 9300 gives 2; a value off the
                    // preset list, such as 5000, shows position 1.
                    ColorTemperature = ConvertSimpleTempUI(data);
                    RollBACKValue = ColorTemperature;
                }
                else
                {
                    ColorTemperature = data;
                    RollBACKValue = data;
                }
                ControlEnable = true;
            }
            else
            {
                ErrorUCViewMode.SetFail();
                ControlEnable = false;
            }
        }

        /// <summary>
        /// Device value to simple-mode position; anything other than 4700, 6500 or 9300 maps to the
        /// middle position 1.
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
        /// Inverse of ConvertSimpleTempUI; any position other than 0, 1 or 2 is sent as 6500.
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
        /// The mode is read from the simple-control visibility at call time, so switching modes
        /// changes how the next value is converted.
        /// </summary>
        private int GetColorTempData(int colorTemp)
        {
            if (_simpControlVisible == Visibility.Visible)
            {
                return ConvertUISimpleTemp(colorTemp);
            }
            else
            {
                return colorTemp;
            }
        }
    }
}
