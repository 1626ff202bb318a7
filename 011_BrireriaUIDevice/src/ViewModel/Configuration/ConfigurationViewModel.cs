/*
 * Runs the terminal upgrade page. On load it switches the shared UpgradeViewModel to online
 * upgrade, a command lets the view switch to another upgrade method, and another sends the main
 * window router back.
 */
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.Uitls.Models;
using Brireria.UI.Device.Models.Upgrade;

namespace Brireria.UI.Device.ViewModel.Configuration
{
    /// <summary>
    /// 配置页（终端升级）：打开时按在线升级列出设备，可切换升级方式，返回上一页
    /// </summary>
    public class ConfigurationViewModel : LifecycleViewModelBase
    {
        /// <summary>
        /// 终端升级
        /// </summary>
        public UpgradeViewModel Upgrade { get; } = new UpgradeViewModel();

        /// <summary>
        /// 切换升级方式（参数为 UpgradeMethodType）
        /// </summary>
        public ICommand SwitchUpgradeMethodCommand => new DelegateCommand<object>(obj =>
        {
            // Parameters that are not an UpgradeMethodType, null included, are ignored and the
            // method stays unchanged.
            if (obj is UpgradeMethodType methodType)
            {
                Upgrade.SwitchUpgradeMethod(methodType);
            }
        });

        /// <summary>
        /// Does nothing when the router has no main window router.
        /// </summary>
        public ICommand BackCommand => new DelegateCommand<object>(_ => RouterManager.Instance.MainWindowRouter?.GoBack());

        public override void OnLoaded()
        {
            base.OnLoaded();
            // Runs after base.OnLoaded, so loading the page always resets the method to online.
            Upgrade.SwitchUpgradeMethod(UpgradeMethodType.OnLine);
        }
    }
}
