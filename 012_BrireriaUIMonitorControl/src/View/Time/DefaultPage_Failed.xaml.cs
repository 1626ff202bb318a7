/*
 * A user control whose constructor takes the time-setting view model and makes it the DataContext
 * before the XAML content is built.
 */
using Brireria.UI.MonitorControl.ViewModel.Time;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.Time
{
    /// <summary>
    /// DefaultPageFailed.xaml 的交互逻辑
    /// </summary>
    public partial class DefaultPageFailed : UserControl
    {
        public DefaultPageFailed(ScreenCtrlTimeSettingViewMode viewMode)
        {
            this.DataContext = viewMode;
            InitializeComponent();
        }
    }
}
