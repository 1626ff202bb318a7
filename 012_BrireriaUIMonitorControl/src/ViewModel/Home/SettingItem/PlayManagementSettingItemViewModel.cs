/*
 * Play management home card. Its title comes from the "Control_PlayManagement" resource and is
 * reloaded on every language change. It opens the FreezeFrame details view and sets
 * IsSingleZoneButton to true when it is built.
 */
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Component;
using Config;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem;

public class PlayManagementSettingItemViewModel : AbsSettingItemViewModel
    {
        private const string TitleResourceName = "Control_PlayManagement";

    public PlayManagementSettingItemViewModel()
    {
        IsSingleZoneButton = true;
        Title = ResourceDictionaryManager.GetResource(TitleResourceName, (string)null);
        RegisterLanguageChangedHandler(LanguageChanged);
    }
    private void LanguageChanged(object sender, Config.LanguageType e)
    {
        Title = ResourceDictionaryManager.GetResource(TitleResourceName, (string)null);
    }
    /// <summary>
    /// Empty: selecting a different device leaves this card's state unchanged.
    /// </summary>
    protected override void OnUpdateDeviceModel(DeviceModel deviceModel)
    {
    }
    protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
    {
        return MonitorHomeSettingDetailsViewType.FreezeFrame;
    }
}
