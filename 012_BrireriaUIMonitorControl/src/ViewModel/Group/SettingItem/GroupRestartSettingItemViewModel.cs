/*
 * Declares the group restart card. It sets a localized title, refreshes it on language changes,
 * and maps to the GroupPowerControl details page.
 */
using Brireria.Base.Utils.Helper;


namespace Brireria.UI.MonitorControl.ViewModel.Group.SettingItem
{
    /// <summary>
    /// 群控-重启设备设置项
    /// </summary>
    public class GroupRestartSettingItemViewModel : AbsGroupSettingItemViewModel
    {

        /// <summary>
        /// Sets the card to a single-zone button with an empty status line.
        /// </summary>
        public GroupRestartSettingItemViewModel()
        {
            IsSingleZoneButton = true;
            CurrentStatusDesc = "";
            Title = ResourceDictionaryManager.GetResource("Control_Restart");
            RegisterLanguageChangedHandler(RefreshText);
        }


        private void RefreshText(object? sender, Config.LanguageType e)
        {
            Title = ResourceDictionaryManager.GetResource("Control_Restart");
        }

        protected override GroupMonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return GroupMonitorHomeSettingDetailsViewType.GroupPowerControl;
        }
    }
}
