using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 群控屏体状态、图像与声音详情页
    /// </summary>
    [InjectViewModel(typeof(GroupScreenStateViewModel))]
    public partial class GroupScreenStateView : LifecycleUserControl
    {
        public GroupScreenStateView()
        {
            InitializeComponent();
        }
    }
}
