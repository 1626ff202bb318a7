/*
 * Only loads its XAML; everything else comes from the LifecyclePage base class.
 */
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// ScreenOfflinePage.xaml 设备离线时代替功能页显示
    /// </summary>
    public partial class ScreenOfflinePage : LifecyclePage
    {
        public ScreenOfflinePage()
        {
            InitializeComponent();
        }
    }
}
