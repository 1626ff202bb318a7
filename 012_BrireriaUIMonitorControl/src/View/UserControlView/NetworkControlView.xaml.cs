using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 网络详情页（有线、Wi-Fi、4G）
    /// </summary>
    [InjectViewModel(typeof(NetworkControlVM))]
    public partial class NetworkControlView : LifecycleUserControl
    {
        public NetworkControlView()
        {
            InitializeComponent();
        }
    }
}
