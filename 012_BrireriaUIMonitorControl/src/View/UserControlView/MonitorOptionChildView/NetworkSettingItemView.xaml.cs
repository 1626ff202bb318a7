/*
 * Code-behind that only loads the network settings item's XAML layout.
 */
namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// NetworkSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class NetworkSettingItemView
    {
        public NetworkSettingItemView()
        {
            InitializeComponent();
        }
    }
}
