/*
 * Code-behind that only loads the picture and sound settings item's XAML layout.
 */
namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// PictureAndSoundSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class PictureAndSoundSettingItemView
    {
        public PictureAndSoundSettingItemView()
        {
            InitializeComponent();
        }
    }
}
