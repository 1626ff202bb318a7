/*
 * Code-behind whose constructor only loads this settings item's XAML layout; everything else is
 * defined in markup.
 */
namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// DeviceDegradationSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceDegradationSettingItemView
    {
        public DeviceDegradationSettingItemView()
        {
            InitializeComponent();
        }
    }
}
