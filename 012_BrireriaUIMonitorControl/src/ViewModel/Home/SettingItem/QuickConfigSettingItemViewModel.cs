/*
 * Quick-config card for the monitor home settings list. It shows a localized title with no status
 * text and hands the current device to a dialog callback that the owner injects through
 * SetShowQuickConfigDialogAction. A click on the card's more action reaches that callback only
 * when a device is present and its status is OnlineLogged. The details page type it reports is
 * QuickConfig.
 */
using Config;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.Helper;
using System;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem
{
    public class QuickConfigSettingItemViewModel : AbsSettingItemViewModel
    {
        /// <summary>
        /// Stays null until SetShowQuickConfigDialogAction is called; while it is null, a
        /// qualifying click is still tracked but opens nothing.
        /// </summary>
        private Action<DeviceModel> _showQuickConfigDialogAction = null;
        private const string TitleResourceName = "Control_QuickConfig";

        public QuickConfigSettingItemViewModel()
        {
            IsSingleZoneButton = true;
            IsLoading = false;
            Title = ResourceDictionaryManager.GetResource(TitleResourceName);
            CurrentStatusDesc = string.Empty;
            RegisterLanguageChangedHandler(LanguageChanged);
        }

        public void SetShowQuickConfigDialogAction(Action<DeviceModel> action)
        {
            _showQuickConfigDialogAction = action;
        }

        private void LanguageChanged(object? sender, LanguageType e)
        {
            Title = ResourceDictionaryManager.GetResource(TitleResourceName);
        }

        protected override void OnMoreClickAction(object obj)
        {
            if (amt != null && amt.Status == DeviceStatus.OnlineLogged)
            {
                MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.ClickQuickConfig, amt);
                _showQuickConfigDialogAction?.Invoke(amt);
            }
        }

        protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return MonitorHomeSettingDetailsViewType.QuickConfig;
        }

        protected override void OnUpdateDeviceModel(DeviceModel deviceModel)
        {
            // Each device update clears the status text and the loading flag, since this card
            // reads nothing from the device.
            CurrentStatusDesc = string.Empty;
            IsLoading = false;
        }
    }
}
