/*
 * Code-behind that only loads the restart settings item's XAML layout.
 */
namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// RestartSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class RestartSettingItemView
    {
        public RestartSettingItemView()
        {
            InitializeComponent();
        }
    }
}
