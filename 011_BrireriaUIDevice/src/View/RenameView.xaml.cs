/*
 * Dialog that renames a device, first on the device and then locally. Confirm reads the device's
 * current user info, copies its registered address into the request so the address is sent back
 * unchanged, and sends the new name with it. The result is posted to OnModified, which either
 * shows an error or updates the DeviceModel through DeviceManager and closes.
 */
using System.Windows;
using brireria.Core.Device;
using brireria.Core.Device.Control.Auth;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// RenameView.xaml 修改设备名称：写到终端（保留其登记地址），成功后更新本地设备
    /// </summary>
    public partial class RenameView : LifecycleWindow
    {
        private readonly DeviceModel? _device;

        public RenameView(DeviceModel? device)
        {
            InitializeComponent();
            _device = device;
            NameText.Text = device?.AliasName ?? string.Empty;
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            var name = NameText.Text?.Trim();
            if (_device == null || string.IsNullOrEmpty(name))
            {
                ShowError(ResourceDictionaryManager.GetResource("Device_NameEmpty"));
                return;
            }
            ConfirmButton.IsEnabled = false;
            var repository = new GatewayAuthRespository(_device);
            // The two requests are chained through callbacks: the modify request is sent only from
            // inside the user-info callback, and the button stays disabled until OnModified runs.
            repository.GetScreenUserInfo(info =>
            {
                // If the info, its data or its address is missing, registerAddress stays null and
                // is sent as null rather than as an empty address.
                var address = info?.Data?.UserRegisterAddress;
                var registerAddress = address == null ? null : new RegisterAddress
                {
                    country = address.Country,
                    province = address.Province,
                    city = address.City,
                    county = address.County,
                    address = address.Address
                };
                // The result is posted through UiDispatcherHelper instead of calling OnModified
                // straight from the callback, so that the controls are updated on the UI
                // dispatcher.
                repository.ModifyScreenUserInfo(result => UiDispatcherHelper.Post(() => OnModified(result?.IsSuccess == true, name)),
                    new ScreenInfo(name, registerAddress));
            });
        }

        private void OnModified(bool success, string name)
        {
            ConfirmButton.IsEnabled = true;
            if (!success)
            {
                NLogHelper.LogWarn($"修改设备名称失败 sn={_device?.Sn}");
                ShowError(ResourceDictionaryManager.GetResource("Device_Operation_Failed"));
                return;
            }
            // _device cannot be null here, because Confirm_Click returns before any request when
            // it is null.
            _device!.AliasName = name;
            DeviceManager.Instance.UpdateDeviceModel(_device);
            Close();
        }

        private void ShowError(string text)
        {
            ErrorText.Text = text;
            ErrorText.Visibility = Visibility.Visible;
        }
    }
}
