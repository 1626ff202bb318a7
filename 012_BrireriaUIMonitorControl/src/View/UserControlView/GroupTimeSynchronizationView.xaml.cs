/*
 * Code-behind of the group time synchronization page that only loads its XAML; the attribute above
 * names GroupTimeSynchronizationViewModel as its view model type.
 */
using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 群控时间同步详情页
    /// </summary>
    [InjectViewModel(typeof(GroupTimeSynchronizationViewModel))]
    public partial class GroupTimeSynchronizationView : LifecycleUserControl
    {
        public GroupTimeSynchronizationView()
        {
            InitializeComponent();
        }
    }
}
