/*
 * Code-behind for a lifecycle page shown when no screen is selected; it only loads its XAML
 * layout.
 */
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// ScreenSelectedEmptyPage.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenSelectedEmptyPage : LifecyclePage
    {
        public ScreenSelectedEmptyPage()
        {
            InitializeComponent();
        }
    }
}
