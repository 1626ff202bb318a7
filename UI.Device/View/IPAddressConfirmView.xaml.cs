/*
 * Code-behind for entering a static IP and password. Each text change is forwarded to a quick
 * empty check, and the full address check runs asynchronously when the box loses focus. The
 * password is copied into the view model on every change.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Device.ViewModel;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// IPAddressConfirmView.xaml 为未设置IP的设备填写静态IP与登录密码并提交
    /// </summary>
    public partial class IPAddressConfirmView : LifecyclePage
    {
        private readonly IPAddressConfirmViewModel _viewModel;

        public IPAddressConfirmView()
        {
            InitializeComponent();
            _viewModel = new IPAddressConfirmViewModel();
            DataContext = _viewModel;
        }

        private void IPAddressText_TextChanged(object sender, TextChangedEventArgs e)
        {
            _viewModel.ValidateIPAddressNull(IPAddressText.Text);
        }

        private async void IPAddressText_LostFocus(object sender, RoutedEventArgs e)
        {
            await _viewModel.ValidateIPAddressAsync(IPAddressText.Text);
        }

        private void PasswordInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be data-bound, so it is copied by hand here.
            _viewModel.Password = PasswordInput.Password;
        }

        /// <summary>
        /// 打开本机的网络连接设置
        /// </summary>
        private void ViewLocalConfig_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.OnViewLocalConfigOpened();
            // Shell execute is needed to open a .cpl file; the view model is told before the panel
            // opens.
            Process.Start(new ProcessStartInfo("ncpa.cpl") { UseShellExecute = true });
        }
    }
}
