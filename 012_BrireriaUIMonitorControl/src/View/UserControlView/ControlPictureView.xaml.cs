using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 图像与声音详情页（亮度、色温、屏幕状态、音量）
    /// </summary>
    [InjectViewModel(typeof(ControlPictureViewModel))]
    public partial class ControlPictureView : LifecycleUserControl
    {
        public ControlPictureView()
        {
            InitializeComponent();
        }
    }
}
