/*
 * Hosts the terminal control page: the view model is made with the page, the monitor router is
 * bound to MonitorFrame on each load, and each unload empties the frame, runs the base handler and
 * then resets the router.
 */
using System.Windows;
using Brireria.Base.FrameRouter.Service;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel;

namespace Brireria.UI.MonitorControl.View
{
    /// <summary>
    /// 终端控制页：MonitorRouter 在 MonitorFrame 中切换首页、屏体配置和设备操作日志。
    /// </summary>
    public partial class MainControlPage : LifecyclePage
    {
        public MainControlPage()
        {
            InitializeComponent();
            DataContext = new MainControlPageViewModel();
        }

        protected override void OnPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The router must exist before the view model registers its routes in OnLoaded.
            RouterManager.Instance.InitMonitorRouter(MonitorFrame, null);
            base.OnPage_Loaded(sender, e);
        }

        protected override void OnPage_UnLoaded(object sender, RoutedEventArgs e)
        {
            MonitorFrame.Content = null;
            base.OnPage_UnLoaded(sender, e);
            // Reset only after the base unload handler, so that handler still runs while the
            // monitor router exists.
            RouterManager.Instance.ResetMonitorRouter();
        }
    }
}
