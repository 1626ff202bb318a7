/*
 * Declares the group screen-state card. It sets a localized title from the "Control_ScreenState"
 * resource, reloads it on each language change, and maps to the GroupScreenState details page.
 */
using Brireria.Base.Utils.Helper;


namespace Brireria.UI.MonitorControl.ViewModel.Group.SettingItem
{
    /// <summary>
    /// 群控-屏状态设置项
    /// </summary>
    public class GroupScreenStateGroupSettingItemViewModel : AbsGroupSettingItemViewModel
    {

        public GroupScreenStateGroupSettingItemViewModel()
        {
            IsSingleZoneButton = true;
            CurrentStatusDesc = "";
            Title = ResourceDictionaryManager.GetResource("Control_ScreenState");
            RegisterLanguageChangedHandler(RefreshText);
        }


        private void RefreshText(object? sender, Config.LanguageType e)
        {
            Title = ResourceDictionaryManager.GetResource("Control_ScreenState");

        }

        /// <summary>
        /// The quick-configuration card returns this same details page type.
        /// </summary>
        protected override GroupMonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return GroupMonitorHomeSettingDetailsViewType.GroupScreenState;
        }
    }
}
