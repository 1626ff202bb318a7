/*
 * Dialog for a device's screen width and height. It shows the current values, or 0 when there is
 * no device. On confirm it passes whole numbers of zero or more to
 * DeviceListService.ResetScreenSize and then closes.
 */
using System.Windows;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// DeviceReSizeView.xaml 设置屏幕宽高（节目按此尺寸编辑）；0 表示使用显示分辨率
    /// </summary>
    public partial class DeviceReSizeView : LifecycleWindow
    {
        private readonly DeviceModel? _device;

        public DeviceReSizeView(DeviceModel? device)
        {
            InitializeComponent();
            _device = device;
            WidthText.Text = (device?.ScreenWidth ?? 0).ToString();
            HeightText.Text = (device?.ScreenHeight ?? 0).ToString();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Zero passes but negatives fail, so "-1" and "abc" are both rejected; with no device,
            // every confirm shows the error.
            if (_device == null
                || !int.TryParse(WidthText.Text, out var width) || width < 0
                || !int.TryParse(HeightText.Text, out var height) || height < 0)
            {
                ErrorText.Text = ResourceDictionaryManager.GetResource("Device_ScreenSizeError");
                ErrorText.Visibility = Visibility.Visible;
                return;
            }
            DeviceListService.Instance.ResetScreenSize(_device, width, height);
            Close();
        }
    }
}
