/*
 * Backs the monitor's main control page: selecting a device in the tree hands it to each device
 * control service singleton, loading registers the monitor pages, and the back command navigates
 * the monitor router. All routing goes through RouterManager.Instance.MonitorRouter. When that
 * router is null, route registration and back navigation silently do nothing. The services keep
 * the last device node that was handed to them until another device node is selected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Component;
using Brireria.UI.MonitorControl.View;
using Brireria.UI.MonitorControl.View.DeviceOperationLog;
using Brireria.UI.MonitorControl.View.LEDScreen;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.FrameRouter.Navigation;
using Brireria.Base.FrameRouter.Service;

namespace Brireria.UI.MonitorControl.ViewModel
{
    /// <summary>
    /// 主控制页面视图模型
    /// 注意：这个路由管理，采用的RouterManager.Instance.MonitorRouter。  
    /// </summary>
    public class MainControlPageViewModel : Brireria.UI.Common.ViewModel.UiDeviceSelectedViewModel
    {
        private ICommand _backCommand = null;
        public ICommand BackCommand
        {
            get
            {
                // The command is created on first read and cached in the field. Its CanExecute
                // predicate always returns true, so the button is never disabled.
                return _backCommand = _backCommand ?? new DelegateCommand<object>(OnBackAction, s => true);
            }

        }
        public MainControlPageViewModel()
            : base(false)
        {
        }
        /// <summary>
        /// 返回按钮
        /// </summary>
        /// <param name="obj"></param>
        private void OnBackAction(object obj)
        {
            // With no monitor router available, pressing back has no effect.
            RouterManager.Instance.MonitorRouter?.GoBack();
        }
        /// <summary>
        /// 当树型菜单中的选项值发生变化时执行的方法
        /// </summary>
        /// <param name="treeItemModel">树型菜单子菜单对象</param>
        /// <remarks>继承这个方法来实现在树型菜单选择发生变化时的各种逻辑！！！</remarks>
        protected override void OnTreeItemSelectChanged(TreeItemModel treeItemModel)
        {
            // Any node that is not a TreeDeviceItemModel returns here. The services then keep
            // pointing at the previously selected device.
            if (treeItemModel is not TreeDeviceItemModel model)
            {
                return;
            }
            BrightnessService.Instance.SetDeviceModel(model);
            ColorTemperatureService.Instance.SetDeviceModel(model);
            // PlayControlService and ScreenControlService receive the inner DeviceModel. The other
            // services receive the tree node itself.
            PlayControlService.Instance.SetDeviceModel(model.DeviceModel);
            RebootService.Instance.SetDeviceModel(model);
            ScreenStatusService.Instance.SetDeviceModel(model);
            VideoSourceService.Instance.SetDeviceModel(model);
            PowerService.Instance.SetDeviceModel(model);
            ExternalDeviceService.Instance.SetDeviceModel(model);
            DisplayControlService.Instance.SetDeviceModel(model);
            ScreenControlService.Instance.SetDeviceModel(model.DeviceModel);
        }
        /// <summary>
        /// 把当前界面所需的路由配置到路由管理上
        /// </summary>
        public override void OnLoaded()
        {
            // The base implementation runs before the routes are registered.
            base.OnLoaded();
            RouterManager.Instance.MonitorRouter?.RegisterRoute(MonitorRouterName.Home, typeof(MonitorHomeView), RouterPageStartType.Single);
            RouterManager.Instance.MonitorRouter?.RegisterRoute(MonitorRouterName.LEDScreen, typeof(LEDScreenConfigView), RouterPageStartType.Single);
            RouterManager.Instance.MonitorRouter?.RegisterRoute(MonitorRouterName.DeviceOperationLog, typeof(DeviceOperationLogView), RouterPageStartType.Single);
            // The home route is set only after the Home route has been registered above, so the
            // name refers to a known page.
            RouterManager.Instance.MonitorRouter?.SetHomeRoute(MonitorRouterName.Home, false);
        }
        public void UpdateUI()
        {
        }
    }
}
