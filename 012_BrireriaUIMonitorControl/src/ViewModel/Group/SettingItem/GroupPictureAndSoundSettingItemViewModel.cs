/*
 * Declares the group picture-and-sound card. It only sets a localized title, keeps that title in
 * step with the language, and names GroupPictureAndSound as its details page.
 */
using Brireria.Base.Utils.Helper;


namespace Brireria.UI.MonitorControl.ViewModel.Group.SettingItem
{
    /// <summary>
    /// 群控-画面与声音设置项
    /// </summary>
    internal class GroupPictureAndSoundSettingItemViewModel : AbsGroupSettingItemViewModel
    {

        /// <summary>
        /// Sets a single-zone button with an empty status text. RefreshText reloads the title after
        /// each language change.
        /// </summary>
        public GroupPictureAndSoundSettingItemViewModel()
        {
            IsSingleZoneButton = true;
            CurrentStatusDesc = "";
            Title = ResourceDictionaryManager.GetResource("Control_PictureAndSound");
            RegisterLanguageChangedHandler(RefreshText);
        }


        private void RefreshText(object? sender, Config.LanguageType e)
        {
            Title = ResourceDictionaryManager.GetResource("Control_PictureAndSound");

        }


        protected override GroupMonitorHomeSettingDetailsViewType GetDetailsPageViewType()
        {
            return GroupMonitorHomeSettingDetailsViewType.GroupPictureAndSound;
        }

    }
}
