using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Component;

namespace Brireria.UI.MonitorControl.ViewModel.Home.SettingItem;

/// <summary>
/// Home card for peripherals; it only keeps the device while the device is online and logged in.
/// </summary>
public class PeripheralSettingItemViewModel : AbsSettingItemViewModel
{
    private const string TitleResourceName = "Control_Peripherals";
        public DeviceModel Device { get; set; }


    public PeripheralSettingItemViewModel()
    {
        IsSingleZoneButton = true;
        Title = ResourceDictionaryManager.GetResource(TitleResourceName, (string)null);
        RegisterLanguageChangedHandler(LanguageChanged);
    }
    private void LanguageChanged(object sender, Config.LanguageType e)
    {
        Title = ResourceDictionaryManager.GetResource(TitleResourceName, (string)null);
    }
    protected override MonitorHomeSettingDetailsViewType GetDetailsPageViewType()
    {
        return MonitorHomeSettingDetailsViewType.ChildDevice;
    }

    protected override void OnUpdateDeviceModel(DeviceModel deviceModel)
    {
        // A null model, or one not online and logged in, leaves the previous Device in place.
        if (deviceModel is not null && deviceModel.Status == DeviceStatus.OnlineLogged)
        {
            Device = deviceModel;

        }
    }

}
