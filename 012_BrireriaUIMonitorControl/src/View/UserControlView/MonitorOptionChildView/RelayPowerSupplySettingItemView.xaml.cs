/*
 * Code-behind that only loads the relay power supply settings item's XAML layout.
 */
namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// RelayPowerSupplySettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class RelayPowerSupplySettingItemView
    {
        public RelayPowerSupplySettingItemView()
        {
            InitializeComponent();
        }
    }
}
