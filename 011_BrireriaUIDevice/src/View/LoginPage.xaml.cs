/*
 * Device login window wrapped around LoginPageViewModel. The view model closes the window through
 * CloseAction, and the password box text is copied into the view model on every change.
 */
using System.Windows;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Device.ViewModel;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// LoginPage.xaml 设备登录窗口：输入密码登录选中的设备，成功后关闭
    /// </summary>
    public partial class LoginPage : LifecycleWindow
    {
        private readonly LoginPageViewModel _viewModel;

        public LoginPage()
        {
            InitializeComponent();
            _viewModel = new LoginPageViewModel();
            _viewModel.CloseAction = Close;
            DataContext = _viewModel;
        }

        /// <summary>
        /// 显示要登录的设备名称
        /// </summary>
        public void UpdateDeviceName(string deviceName)
        {
            _viewModel.DeviceName = deviceName;
            _viewModel.DeviceNameTips = string.Format(ResourceDictionaryManager.GetResource("Text_Device_PleaseInput2"), deviceName);
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so this handler
        /// copies it by hand.
        /// </summary>
        private void PasswordInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.Password = PasswordInput.Password;
        }
    }
}
