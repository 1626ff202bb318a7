/*
 * Page hosting the device operation log.
 */
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.DeviceOperationLog;

namespace Brireria.UI.MonitorControl.View.DeviceOperationLog
{
    /// <summary>
    /// DeviceOperationLogView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceOperationLogView : LifecyclePage
    {
        public DeviceOperationLogView()
        {
            InitializeComponent();

            // Each page instance builds its own view model, so bindings never share state between
            // pages.
            DataContext = new DeviceOperationLogViewModel();
        }
    }
}
