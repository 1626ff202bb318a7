using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Component.Controls;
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

        public PublicSDK()
        {
            InitializeComponent();
            currentViewModel = DataContext as SysLogSettingViewModel;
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
        /// <summary>
        /// IPAddress.TryParse also accepts IPv6 and short forms such as "1", so the button follows
        /// whatever this parser accepts.
        /// </summary>
        private void IpAddressControl_IPValidated(object sender, string e)
        {
            string ipStr = e;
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
