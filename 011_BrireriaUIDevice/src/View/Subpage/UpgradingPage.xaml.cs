/*
 * Code-behind for the upgrade waiting page, which only loads its XAML.
 */
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Device.View.Subpage;

/// <summary>
/// UpgradingPage.xaml 设备升级等待页面
/// </summary>
public partial class UpgradingPage : LifecyclePage
{
    public UpgradingPage()
    {
        InitializeComponent();
    }
}
