/*
 * A group monitoring home page that creates its own GroupMonitorHomeViewModel, sets up the
 * settings router on PageFrame when loaded, and links the embedded program view's view model into
 * the home view model. Unload undoes these steps: the link is cleared, the frame is emptied, and
 * the router is reset after the base handler.
 */
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.Uitls.Models;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.Group;
using Brireria.UI.MonitorControl.ViewModel.Home;
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.Group
{
    public partial class GroupMonitorHomeView : LifecyclePage
    {
        public GroupMonitorHomeView()
        {
            this.InitializeComponent();
            DataContext = new GroupMonitorHomeViewModel();
        }

        protected override void OnPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The router is set up before base.OnPage_Loaded runs.
            RouterManager.Instance.InitGroupMonitorHomeSettingRouter(PageFrame, null);

            base.OnPage_Loaded(sender, e);

            if (DataContext is GroupMonitorHomeViewModel vm)
            {
                // The link is skipped when HomeProgramView's DataContext is not a
                // MonitorHomeProgramViewModel.
                if (HomeProgramView.DataContext is MonitorHomeProgramViewModel prg)
                {
                    vm.HomeProgramViewModel = prg;
                }
            }
        }

        protected override void OnPage_UnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is GroupMonitorHomeViewModel vm)
            {
                vm.HomeProgramViewModel = null;
            }

            PageFrame.Content = null;
            base.OnPage_UnLoaded(sender, e);
            RouterManager.Instance.ResetGroupMonitorHomeSettingRouter();
        }
    }
}
