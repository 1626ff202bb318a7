/*
 * Code-behind of the group restart page that only loads its XAML; the attribute above names
 * GroupPowerControlViewModel as the page's view model type.
 */
using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 群控重启详情页
    /// </summary>
    [InjectViewModel(typeof(GroupPowerControlViewModel))]
    public partial class GroupPowerControlView : LifecycleUserControl
    {
        public GroupPowerControlView()
        {
            InitializeComponent();
        }
    }
}
