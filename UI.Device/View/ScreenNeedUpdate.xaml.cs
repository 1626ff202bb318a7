/*
 * Only loads its XAML; everything else comes from the LifecyclePage base class.
 */
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// ScreenNeedUpdate.xaml 终端版本过低、需要升级后才能使用该功能时显示
    /// </summary>
    public partial class ScreenNeedUpdate : LifecyclePage
    {
        public ScreenNeedUpdate()
        {
            InitializeComponent();
        }
    }
}
