/*
 * Screen topology card with no status text. Its title is re-resolved on language change, device
 * updates change nothing, and the more action tracks the click and navigates the monitor router to
 * the screen config page.
 */
using Config;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.Helper;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem
{
    public class ScreenConfigSettingItemViewModel : AbsSettingItemViewModel
    {
        private const string TitleResourceName = "Control_ScreenTopology";

        public ScreenConfigSettingItemViewModel()
        {
            IsSingleZoneButton =true;
            Title = ResourceDictionaryManager.GetResource(TitleResourceName);
            RegisterLanguageChangedHandler(LanguageChanged);
        }

        /// <summary>
        /// Left empty because the card shows nothing that depends on the device.
        /// </summary>
        protected override void OnUpdateDeviceModel(DeviceModel deviceModel)
        {
        }

        private void LanguageChanged(object? sender, LanguageType e)
        {
            Title = ResourceDictionaryManager.GetResource(TitleResourceName);
        }

        protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return MonitorHomeSettingDetailsViewType.ScreenTopology;
        }

        protected override void OnMoreClickAction(object obj)
        {
            MonitorControlTrackingUtil.TrackDeviceEntryClick(TerminalControlOperationType.ScreenTopology, amt);
            // When MonitorRouter is null no navigation happens, but the click has already been
            // tracked.
            RouterManager.Instance.MonitorRouter?.NavigateTo(MonitorRouterName.ScreenConfig);
        }
    }
}
