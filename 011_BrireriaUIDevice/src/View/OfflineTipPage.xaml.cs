/*
 * Notice window with no state; its confirm button only closes it.
 */
using System.Windows;
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// OfflineTipPage.xaml 离线提示窗口：点击离线设备时说明设备不在线，确认后关闭
    /// </summary>
    public partial class OfflineTipPage : LifecycleWindow
    {
        public OfflineTipPage()
        {
            InitializeComponent();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
