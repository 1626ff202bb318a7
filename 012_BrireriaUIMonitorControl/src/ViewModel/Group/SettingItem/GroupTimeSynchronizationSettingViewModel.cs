/*
 * Declares the group time-synchronization card. It shows a localized title that RefreshText
 * reloads after each language change, and it names GroupTimeSynchronization as its details page.
 */
using Brireria.Base.Utils.Helper;


namespace Brireria.UI.MonitorControl.ViewModel.Group.SettingItem
{
    /// <summary>
    /// 群控-时间同步设置项
    /// </summary>
    public class GroupTimeSynchronizationSettingViewModel : AbsGroupSettingItemViewModel
    {
        private const string TitleResourceName = "Control_TimeSynchronization";

        public GroupTimeSynchronizationSettingViewModel()
        {
            // Unlike the sibling cards, this one does not set CurrentStatusDesc, so the property
            // keeps the value the base class gives it.
            IsSingleZoneButton = true;
            Title = ResourceDictionaryManager.GetResource(TitleResourceName);
            RegisterLanguageChangedHandler(RefreshText);
        }


        private void RefreshText(object? sender, Config.LanguageType e)
        {
            Title = ResourceDictionaryManager.GetResource(TitleResourceName);
        }

        protected override GroupMonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return GroupMonitorHomeSettingDetailsViewType.GroupTimeSynchronization;
        }

    }
}
