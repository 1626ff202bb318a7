/*
 * Code-behind that only loads the PutAwayMoreSettingItemView XAML layout.
 */
namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// PutAwayMoreSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class PutAwayMoreSettingItemView
    {
        public PutAwayMoreSettingItemView()
        {
            InitializeComponent();
        }
    }
}
