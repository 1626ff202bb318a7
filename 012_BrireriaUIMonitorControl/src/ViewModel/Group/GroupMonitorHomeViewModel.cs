/*
 * View model of the group control home page. Tree selections are forwarded to the program area's
 * view model, and on load the setting area's router gets its two pages, with the setting list as
 * its home route.
 */
using Brireria.Base.FrameRouter.Navigation;
using Brireria.Base.FrameRouter.Service;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.View.Group;
using Brireria.UI.MonitorControl.ViewModel.Home;

namespace Brireria.UI.MonitorControl.ViewModel.Group
{
    /// <summary>
    /// 群控首页：上方节目区，下方设置区（群控设置列表与详情，由 GroupMonitorHomeSettingRouter 切换）。
    /// </summary>
    public class GroupMonitorHomeViewModel : UiDeviceSelectedViewModel
    {
        public GroupMonitorHomeViewModel()
            : base(false)
        {
        }

        /// <summary>
        /// Set from outside; while it is null or does not implement IDeviceChangedViewModel,
        /// selections are dropped.
        /// </summary>
        public MonitorHomeProgramViewModel HomeProgramViewModel { get; set; }

        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            (HomeProgramViewModel as IDeviceChangedViewModel)?.OnTreeItemModelChanged(model);
        }

        public override void OnLoaded()
        {
            base.OnLoaded();
            // The setting list is registered with Single start type and the details page with
            // Multiple; when the router does not exist, all three calls are skipped.
            RouterManager.Instance.GroupMonitorHomeSettingRouter?.RegisterRoute(MonitorHomeSettingNavigationRouterName.Setting, typeof(GroupMonitorHomeSettingView), RouterPageStartType.Single);
            RouterManager.Instance.GroupMonitorHomeSettingRouter?.RegisterRoute(MonitorHomeSettingNavigationRouterName.SettingDetails, typeof(GroupMonitorHomeSettingDetailsView), RouterPageStartType.Multiple);
            // Called only after both routes are registered, so the home route names a page the
            // router knows.
            RouterManager.Instance.GroupMonitorHomeSettingRouter?.SetHomeRoute(MonitorHomeSettingNavigationRouterName.Setting, false);
        }
    }
}
