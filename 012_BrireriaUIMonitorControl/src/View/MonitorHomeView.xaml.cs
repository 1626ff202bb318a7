/*
 * Home page of single-terminal control. On load it creates the settings router over PageFrame and
 * passes the program area's view model to the page's view model. On unload it undoes both: it
 * clears the link, empties the frame and resets the router last.
 */
using System.Windows;
using Brireria.Base.FrameRouter.Service;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.Home;

namespace Brireria.UI.MonitorControl.View
{
    /// <summary>
    /// 单台终端控制首页：上方节目区，下方设置区（设置列表与设置详情由 MonitorHomeSettingRouter 在 PageFrame 中切换），
    /// 快速配置弹窗盖在其上。
    /// </summary>
    public partial class MonitorHomeView : LifecyclePage
    {
        public MonitorHomeView()
        {
            InitializeComponent();
            DataContext = new MonitorHomeViewModel();
        }

        protected override void OnPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The settings router must exist before the view model registers its routes in OnLoaded.
            RouterManager.Instance.InitMonitorHomeSettingRouter(PageFrame, null);
            base.OnPage_Loaded(sender, e);
            // The link is made only when both data contexts have the expected types; otherwise
            // HomeProgramViewModel keeps its earlier value.
            if (DataContext is MonitorHomeViewModel vm && HomeProgramView.DataContext is MonitorHomeProgramViewModel prg)
            {
                vm.HomeProgramViewModel = prg;
            }
        }

        protected override void OnPage_UnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MonitorHomeViewModel vm)
            {
                vm.HomeProgramViewModel = null;
            }
            // The frame is emptied before the base unload and the router reset, so it no longer
            // holds the last settings page.
            PageFrame.Content = null;
            base.OnPage_UnLoaded(sender, e);
            RouterManager.Instance.ResetMonitorHomeSettingRouter();
        }
    }
}
