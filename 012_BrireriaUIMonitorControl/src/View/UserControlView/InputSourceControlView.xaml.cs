using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 输入源详情页
    /// </summary>
    [InjectViewModel(typeof(InputSourceControlVM))]
    public partial class InputSourceControlView : LifecycleUserControl
    {
        public InputSourceControlView()
        {
            InitializeComponent();
        }
    }
}
