/*
 * Dialog that changes a device's login password. It first checks that the old and new passwords
 * are filled in and that the new one matches its confirmation. It then sends the change to the
 * device for user admin. On success it stores the new password on the DeviceModel, passes the
 * model to DeviceManager and closes. Any failure shows a resource text in ErrorText and leaves the
 * window open.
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
    /// ChangePasswordView.xaml 修改终端登录密码：旧密码、新密码与确认一致后提交到终端
    /// </summary>
    public partial class ChangePasswordView : LifecycleWindow
    {
        private readonly DeviceModel _device;

        public ChangePasswordView(DeviceModel device)
        {
            InitializeComponent();
            _device = device;
        }

        private async void Confirm_Click(object sender, RoutedEventArgs e)
        {
            var newPassword = NewPasswordText.Password;
            if (string.IsNullOrEmpty(OldPasswordText.Password) || string.IsNullOrEmpty(newPassword))
            {
                ShowError(ResourceDictionaryManager.GetResource("Device_PasswordEmpty"));
                return;
            }
            if (newPassword != ConfirmPasswordText.Password)
            {
                ShowError(ResourceDictionaryManager.GetResource("Device_PasswordNotSame"));
                return;
            }
            // Disabled across the await so that a second click cannot send another request; it is
            // re-enabled before the result is checked, so it is usable again after a failure.
            ConfirmButton.IsEnabled = false;
            var result = await new GatewayAuthRespository(_device).ChangePwdAsync(new ChangePwdReqData("admin", OldPasswordText.Password, newPassword));
            ConfirmButton.IsEnabled = true;
            // The != true comparison treats a null result as a failure too.
            if (result?.IsSuccess != true)
            {
                NLogHelper.LogWarn($"修改密码失败 sn={_device.Sn} code={result?.Code}");
                ShowError(ResourceDictionaryManager.GetResource("Device_Operation_Failed"));
                return;
            }
            // The local model changes only after the device accepts the change.
            _device.Password = newPassword;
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
