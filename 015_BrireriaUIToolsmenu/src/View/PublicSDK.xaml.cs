/*
 * Lets the user pick a role and an IP address and writes them to the terminal's public SDK setting
 * through the JT repository. The constructor fetches the current setting into current so that its
 * port can be sent back with the new values. Confirm stays disabled until the IP control reports a
 * string that parses as an address.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Component.Controls;
using Brireria.Core.Device.Control.JTTraffic;
using Brireria.Core.Device.Model.JTTraffic;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Toolsmenu.ViewModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Toolsmenu.View
{
    /// <summary>
    /// PublicSDK.xaml 的交互逻辑
    /// </summary>
    public partial class PublicSDK
    {
        private SysLogSettingViewModel currentViewModel;
        private readonly IJTRepository jtRepository;
        /// <summary>
        /// Filled by the GetPublicSDK callback. It stays null until that callback answers, and is
        /// set to null if the answer carries no data.
        /// </summary>
        private PublicSdk current;

        public PublicSDK(DeviceModel deviceModel = null)
        {
            InitializeComponent();
            currentViewModel = DataContext as SysLogSettingViewModel;
            jtRepository = new DeviceControlRepositories(deviceModel).JTRepository;
            // IsClient as PublicSdk names it: 1 server, 2 client (3 and 4 are reserved).
            Level.ItemsSource = new[] { 1, 2 };
            Level.SelectedIndex = 0;
            // Enabled once IpAddressControl reports a valid address.
            ConfirmButton.IsEnabled = false;
            // The window shows no port, so the terminal's own port is sent back unchanged.
            jtRepository?.GetPublicSDK(result => current = result.Data);
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Level holds boxed ints, so the cast yields 1 or 2. While current is still null the
            // port goes out as 0.
            var publicSdk = new PublicSdk { IsClient = (int)Level.SelectedValue, IP = IpAddress.IP, Port = current?.Port ?? 0 };
            jtRepository?.SetPublicSDK(publicSdk, result =>
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(result.IsSuccess ? "Debug_SetSuccessTip" : "Debug_SetFailedTip"), result.IsSuccess ? ResultType.Success : ResultType.Error);
            });
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        private void IpAddressControl_IPValidated(object sender, string e)
        {
            string ipStr = e;
            // Any form IPAddress.TryParse accepts enables Confirm, IPv6 included; text such as
            // "abc" disables it.
            if (IPAddress.TryParse(ipStr, out IPAddress _))
            {
                ConfirmButton.IsEnabled = true;
            }
            else
            {
                ConfirmButton.IsEnabled = false;
            }
        }
    }
}
