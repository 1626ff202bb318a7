/*
 * Shows a static-IP notice page whose manual-modify action moves to the IP address confirmation
 * page. The click both navigates the hosting NavigationService and publishes a URL_SYNC message
 * with the same path on MainRouterMessage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Base.MessageCenter;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Device.ViewModel;
using Brireria.Base.Log;

namespace Brireria.UI.Device.View;

/// <summary>
/// StaticIPNoticeView.xaml 静态IP提示界面
/// </summary>
public partial class StaticIPNoticeView : LifecyclePage
{
    private const string PagePathIPAddressConfirm = "/UI.Device;component/View/IPAddressConfirmView.xaml";

    public StaticIPNoticeView()
    {
        InitializeComponent();
        DataContext = new StaticIPNoticeViewModel();
    }

    /// <summary>
    /// 手动修改按钮点击处理
    /// </summary>
    private void ManualModify_Click(object sender, MouseButtonEventArgs e)
    {
        // When the page has no hosting navigator, NavigationService is null and only the router
        // message is sent.
        NLogHelper.LogInfo(LogModuleType.Device, "用户点击手动修改，导航到IP地址确认页面");
        
        // 导航到IP地址确认页面
        NavigationService?.Navigate(new Uri(PagePathIPAddressConfirm, UriKind.Relative));
        
        // 发布路由消息，让主路由处理后续的页面导航和顶部描述信息显示
        MessageCenter.Instance.Publish("MainRouterMessage",
            new MessageEventArgs("MainRouterMessage", $"URL_SYNC:{PagePathIPAddressConfirm}"), DispatcherPriority.DataBind);
    }
}
