/*
 * Has a single button that sends the main window's router to the upgrade configuration page,
 * running the navigation on the application dispatcher and skipping it when there is no router.
 */
using Brireria.Base.FrameRouter.Service;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Component.Lifecycle;
using System.Windows;

namespace Brireria.UI.Common.View;

public partial class ScreenUpdate : LifecycleUserControl
{
    public ScreenUpdate()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            RouterManager.Instance.MainWindowRouter?.NavigateTo(MainRouterName.UpgradeConfigPage, null);
        });
    }
}
