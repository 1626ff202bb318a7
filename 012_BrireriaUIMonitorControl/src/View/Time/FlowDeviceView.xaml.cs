/*
 * A user control bound to the time-setting view model passed to its constructor, which is set as
 * DataContext before InitializeComponent runs.
 */
using System.Windows;
using System.Windows.Controls;
using Brireria.UI.MonitorControl.ViewModel.Time;

namespace Brireria.UI.MonitorControl.View.Time
{
    /// <summary>
    /// FlowDeviceView.xaml 的交互逻辑
    /// </summary>
    public partial class FlowDeviceView : UserControl
    {
        public FlowDeviceView(ScreenCtrlTimeSettingViewMode viewMode)
        {
            this.DataContext = viewMode;
            InitializeComponent();
        }
    }
}
