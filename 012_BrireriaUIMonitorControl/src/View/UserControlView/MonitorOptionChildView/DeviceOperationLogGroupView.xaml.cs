/*
 * A lifecycle page tagged with InjectViewModel, which names DeviceOperationLogGroupViewModel as
 * its view model. Its constructor only loads the XAML layout.
 */
using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;

namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    [InjectViewModel(typeof(DeviceOperationLogGroupViewModel))]
    public partial class DeviceOperationLogGroupView : LifecyclePage
    {
        public DeviceOperationLogGroupView()
        {
            InitializeComponent();
        }
    }
}
