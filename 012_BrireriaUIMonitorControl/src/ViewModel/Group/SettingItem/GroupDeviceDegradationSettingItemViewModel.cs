/*
 * Defines the group firmware-downgrade card. It keeps a localized title and, on a More click,
 * opens the firmware upgrade page in local-downgrade mode.
 */
using System.Collections.Generic;
using Brireria.Base.FrameRouter.Service;
using Brireria.UI.Common.Component;
using Brireria.UI.Device.Models.Upgrade;

namespace Brireria.UI.MonitorControl.ViewModel.Group.SettingItem
{
    /// <summary>
    /// 群控-设备降级设置项
    /// </summary>
    public class GroupDeviceDegradationSettingItemViewModel : AbsGroupSettingItemViewModel
    {
        /// <summary>
        /// The constructor and the language-change handler use the same resource key, so both
        /// produce the same title.
        /// </summary>
        private const string TitleResourceName = "Text_FirmwareUpdate";

        public GroupDeviceDegradationSettingItemViewModel()
        {
            IsSingleZoneButton = true;
            CurrentStatusDesc = "";
            Title = Base.Utils.Helper.ResourceDictionaryManager.GetResource(TitleResourceName);
            RegisterLanguageChangedHandler(RefreshText);
        }

        /// <summary>
        /// Both lifecycle overrides only call the base implementation.
        /// </summary>
        public override void OnLoaded()
        {
            base.OnLoaded();

        }

        public override void OnUnLoad()
        {
            base.OnUnLoad();
        }


        private void RefreshText(object? sender, Config.LanguageType e)
        {
            Title = Base.Utils.Helper.ResourceDictionaryManager.GetResource(TitleResourceName);

        }

        protected override GroupMonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return GroupMonitorHomeSettingDetailsViewType.GroupDeviceDegradation;
        }

        /// <summary>
        /// The upgrade page receives its mode through a dictionary keyed by "UpgradeMethodType". If
        /// MainWindowRouter is null, the navigation is skipped without notice.
        /// </summary>
        protected override void OnMoreClickAction(object obj)
        {
            var dic = new Dictionary<string, object>()
                {
                    {"UpgradeMethodType",UpgradeMethodType.LocalDegrade }
                };

            //跳转到升级页面
            RouterManager.Instance.MainWindowRouter?.NavigateTo(MainRouterName.FirmwareUpgrade, dic);
        }
    }
}
