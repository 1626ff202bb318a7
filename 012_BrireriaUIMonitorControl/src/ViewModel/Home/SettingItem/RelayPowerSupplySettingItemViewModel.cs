/*
 * Relay power supply card. On each device update it reads the power configuration and the relay
 * and function power states through a PowerCommonViewModel, shows whether power is on, and decides
 * whether the card uses a single-zone button. Clicking the card opens a confirmation dialog whose
 * wording follows _isStop. Confirming sends the opposite state to all powers and, on success,
 * flips _isStop and the status text. The status resource key is kept beside the text so a language
 * change can re-resolve it.
 */
using Config;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem
{
    internal class RelayPowerSupplySettingItemViewModel : AbsSettingItemViewModel
    {
        /// <summary>
        /// ReadBackAsync and the confirm callback share this one instance: ReadBackAsync fills its
        /// config and button models, and the confirm callback calls SetAllPowerStatus on it.
        /// </summary>
        private readonly PowerCommonViewModel _powerCommonViewModel = new PowerCommonViewModel();
        /// <summary>
        /// Resource key behind CurrentStatusDesc; it is null while the text is the "--"
        /// placeholder, so RefreshText leaves the placeholder alone.
        /// </summary>
        private string currentStatusDescResourceStr;
        /// <summary>
        /// Drives the warning text and the requested state: true (power on) asks to turn power off,
        /// false asks to turn it on.
        /// </summary>
        private bool _isStop;
        public RelayPowerSupplySettingItemViewModel()
        {
            CurrentStatusDesc = "--";
            currentStatusDescResourceStr = null;
            Title = ResourceDictionaryManager.GetResource("Control_RelayPowerSupply");
            RegisterLanguageChangedHandler(RefreshText);
        }
        protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType() => MonitorHomeSettingDetailsViewType.RelayPowerSupply;

        protected override void OnCardClickAction(object obj)
        {
            MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.ClickRestart, amt);
            var dialogWindow = new DialogWindow(true);
            if (dialogWindow.DataContext is DialogBoxViewModel dialog)
            {
                dialog.SetDialogType(DialogType.TipDialog);
                dialog.Content = ResourceDictionaryManager.GetResource(_isStop ? "Control_RelayPowerSupplyStopWarning" : "Control_RelayPowerSupplyStatrWarning");
                dialog.ContentTip = ResourceDictionaryManager.GetResource(_isStop ? "Control_RelayPowerSupplyStopWarningTip" : "Control_RelayPowerSupplyStatrWarningTip");
                dialog.TipsVisibility = Visibility.Visible;
                // Example: with _isStop true (power on), SetAllPowerStatus(false) is sent, and on
                // success _isStop becomes false and the text switches to Control_ClickStart. On
                // failure _isStop and the text stay unchanged and an error result is shown.
                dialog.ConfirmCallback = async () =>
                {
                    IsLoading = true;
                    if (await _powerCommonViewModel.SetAllPowerStatus(!_isStop))
                    {
                        _isStop = !_isStop;
                        CurrentStatusDesc = ResourceDictionaryManager.GetResource(_isStop ? "Control_ClickStop" : "Control_ClickStart");
                        currentStatusDescResourceStr = _isStop ? "Control_ClickStop" : "Control_ClickStart";
                    }
                    else
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_RelayPowerSupplySetFailed"), ResultType.Error);
                    }
                    IsLoading = false;
                };
                dialogWindow.ShowDialog();
            }
        }

        protected override async void OnUpdateDeviceModel(DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                Brireria.Base.Log.NLogHelper.LogInfo(LogModuleType.MonitorControlModule, "deviceModel is null");
                return;
            }
            IsLoading = true;
            try
            {
                // A false read-back and a thrown exception both mark the card as errored;
                // IsLoading is cleared in the finally block either way.
                var isReadBackSuccess = await ReadBackAsync(deviceModel);
                IsError = !isReadBackSuccess;
            }
            catch (Exception ex)
            {
                IsError = true;
                NLogHelper.LogError(LogModuleType.MonitorControlModule,
                    $"[{deviceModel.Sn}] RelayPowerSupplySettingItemViewModel OnUpdateDeviceModel failed",
                    ex);
            }
            finally
            {
                IsLoading = false;
            }

        }

        private async Task<bool> ReadBackAsync(DeviceModel deviceModel)
        {
            _powerCommonViewModel.PowerConfig = PowerService.Instance.GetPowerConfig();
            if (_powerCommonViewModel.PowerConfig == null)
            {
                Brireria.Base.Log.NLogHelper.LogInfo(LogModuleType.MonitorControlModule, "powerConfig is null");
                return false;
            }

            // Button models are cleared before refilling so that repeated device updates do not
            // pile up entries from earlier reads.
            _powerCommonViewModel.PowerButtonModels.Clear();
            // Each power kind is read only when the config enables it. The first failed read
            // returns false and leaves _isStop and the status text from the previous read.
            if (_powerCommonViewModel.PowerConfig.RelayPower)
            {
                if (!await _powerCommonViewModel.GetRelayPowerInfo())
                {
                    NLogHelper.LogError("LoadPowerData GetRelayPowerInfo Failed！");
                    return false;
                }
            }

            if (_powerCommonViewModel.PowerConfig.FunctionPower)
            {
                if (!await _powerCommonViewModel.GetFunPowerInfo())
                {
                    NLogHelper.LogError("LoadPowerData GetFunPowerInfo Failed！");
                    return false;
                }
            }

            // The combined status sets both the displayed text and _isStop, so the next
            // confirmation asks for the opposite state.
            var isStartUp = _powerCommonViewModel.GetPowersStatus();
            _isStop = isStartUp;
            currentStatusDescResourceStr = isStartUp ? "Control_MFN_Grid_Btn_Open" : "Control_MFN_Grid_Btn_Close";
            CurrentStatusDesc = ResourceDictionaryManager.GetResource(currentStatusDescResourceStr);


            // The single-zone button is used only when the device config enables custom video
            // source mode switching and the mode query succeeds with data 2. Success with data 1,
            // a failed query, or a missing config gives false.
            if (deviceModel.SFConfig?.ConfigInfo?.Resolution?.CustomVideoSourceModeSwitching == true)
            {
                var result = await VideoSourceService.Instance.GetVideoSouthModeAsync();
                IsSingleZoneButton = result is { IsSuccess: true, Data: 2 };
            }
            else
            {
                IsSingleZoneButton = false;
            }

            return true;
        }

        /// <summary>
        /// The title is always re-resolved; the status text is re-resolved only when a key is
        /// stored.
        /// </summary>
        private void RefreshText(object sender, LanguageType e)
        {
            if(currentStatusDescResourceStr!=null)
            {
                CurrentStatusDesc = ResourceDictionaryManager.GetResource(currentStatusDescResourceStr);
            }
            Title = ResourceDictionaryManager.GetResource("Control_RelayPowerSupply");
        }
    }
}
