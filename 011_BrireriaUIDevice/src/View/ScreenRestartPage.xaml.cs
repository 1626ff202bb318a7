/*
 * Code-behind for a lifecycle page that only loads its XAML layout; it holds no logic of its own.
 */
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// ScreenRestartPage.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenRestartPage : LifecyclePage
    {
        public ScreenRestartPage()
        {
            InitializeComponent();
        }
    }
}
