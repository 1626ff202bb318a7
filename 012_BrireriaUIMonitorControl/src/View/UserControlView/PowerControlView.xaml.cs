/*
 * Code-behind of the power management page that only loads its XAML; the attribute above names
 * PowerControlViewModel as the page's view model type.
 */
using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 电源管理详情页
    /// </summary>
    [InjectViewModel(typeof(PowerControlViewModel))]
    public partial class PowerControlView : LifecycleUserControl
    {
        public PowerControlView()
        {
            InitializeComponent();
        }
    }
}
