/*
 * Code-behind that only loads the screen state settings item's XAML layout.
 */
namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// ScreenStateSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenStateSettingItemView
    {
        public ScreenStateSettingItemView()
        {
            InitializeComponent();
        }
    }
}
