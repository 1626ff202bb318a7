/*
 * Loading page that receives the shared time-setting view model and assigns it as DataContext
 * ahead of InitializeComponent.
 */
using System.Windows.Controls;
using Brireria.UI.MonitorControl.ViewModel.Time;

namespace Brireria.UI.MonitorControl.View.Time
{
    /// <summary>
    /// LoadingUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingDefaultPage : UserControl
    {
        public LoadingDefaultPage(ScreenCtrlTimeSettingViewMode viewMode)
        {
            this.DataContext = viewMode;
            InitializeComponent();
        }
    }
}
