/*
 * Hosts a group-screen page whose inner frame is driven by a shared router, and sends brightness
 * and volume edits to the view model once an edit ends. On load, the page binds the router to
 * PageFrame, registers the home and operation-log views, then names the home route. On unload, it
 * empties the frame and resets the router, so each load starts from a fresh router. The slider and
 * number-box handlers only call view-model commands, and they depend on DataContext staying a
 * SelectedGroupPageViewModel.
 */
using Brireria.Bll.Model.Device;
using Brireria.Base.FrameRouter.Service;
using Brireria.Core.TaskCenter;
using Brireria.UI.Common;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.MonitorControl.View.Group;
using Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Border = System.Windows.Controls.Border;
using Frame = System.Windows.Controls.Frame;
using Image = System.Windows.Controls.Image;
using UserControl = System.Windows.Controls.UserControl;
namespace Brireria.UI.Device.View
{
    /// <summary>
    /// ScreenSelectedGroupPage.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenSelectedGroupPage : LifecyclePage
    {
        public ScreenSelectedGroupPage()
        {
            InitializeComponent();
            DataContext = new SelectedGroupPageViewModel();
        }

        protected override void OnPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The router must be initialised with the frame before the registrations below,
            // because each later call uses ?. and is silently skipped while the router is null.
            RouterManager.Instance.InitScreenSelectedGroupRouter(PageFrame);
            base.OnPage_Loaded(sender, e);
            RouterManager.Instance.ScreenSelectedGroupRouter?.RegisterRoute(
             ScreenSelectedGroupRouterName.HomeView,
             typeof(GroupMonitorHomeView)
             );
            RouterManager.Instance.ScreenSelectedGroupRouter?.RegisterRoute(
            ScreenSelectedGroupRouterName.DeviceOperationLogGroupView,
            typeof(DeviceOperationLogGroupView)
            );
            // The home route is set only after both routes are registered, so it names a view the
            // router already knows.
            RouterManager.Instance.ScreenSelectedGroupRouter?.SetHomeRoute(
           ScreenSelectedGroupRouterName.HomeView
        );
        }

        protected override void OnPage_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Clearing the frame first releases the hosted view before the router bound to that
            // frame is reset.
            PageFrame.Content = null;
            RouterManager.Instance.ResetScreenSelectedGroupRouter();
            base.OnPage_UnLoaded(sender, e);
        }
        #region 拖拽设置亮度滑动条
        //回车
        private void Numer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the typed brightness the same way leaving the box does; passing null
            // event args works because the focus handler never reads them.
            if (e.Key == Key.Enter)
            {
                Numer_LostFocus(sender, null);
            }
        }
        //失去焦点
        private void Numer_LostFocus(object sender, RoutedEventArgs e)
        {
            (DataContext as SelectedGroupPageViewModel)!.BrightnessValueChangeCommand.Execute(null);
        }
        // 鼠标抬起
        private void Slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as SelectedGroupPageViewModel)!.BrightnessValueChangeCommand.Execute(null);
        }
        #endregion
        #region 拖拽设置音量滑动条
        //回车
        private void Numer_VolumePreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Volume uses the same commit path as brightness: Enter, losing focus or releasing the
            // slider each run VolumeValueChangeCommand once.
            if (e.Key == Key.Enter)
            {
                Numer_VolumeLostFocus(sender, null);
            }
        }
        //失去焦点
        private void Numer_VolumeLostFocus(object sender, RoutedEventArgs e)
        {
            (DataContext as SelectedGroupPageViewModel)!.VolumeValueChangeCommand.Execute(null);
        }
        // 鼠标抬起
        private void Slider_VolumePreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as SelectedGroupPageViewModel)!.VolumeValueChangeCommand.Execute(null);
        }
        #endregion
        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }
    }
}
