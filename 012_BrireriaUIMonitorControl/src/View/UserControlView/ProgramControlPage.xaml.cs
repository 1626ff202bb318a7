using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 播放管理详情页
    /// </summary>
    [InjectViewModel(typeof(PlayControlViewModel))]
    public partial class ProgramControlPage : LifecycleUserControl
    {
        public ProgramControlPage()
        {
            InitializeComponent();
        }
    }
}
