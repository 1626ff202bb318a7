using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Toolsmenu.SshShell.Services;
using Brireria.UI.Toolsmenu.View.SSHResource.Data;
using Brireria.UI.Toolsmenu.ViewModel;
using System;

namespace Brireria.UI.Toolsmenu.View.Tabs
{
    /// <summary>
    /// Interaction logic for DebugToolsSshPage.xaml
    /// </summary>
    /// <summary>
    /// 旧版嵌入式 SSH 页签已被独立窗口 <see cref="Brireria.UI.Toolsmenu.SshShell.Window.SshShellWindow"/> 取代，
    /// 历史界面和测试场景仍可能实例化，因此保留兼容壳。
    /// </summary>
    [Obsolete("旧版嵌入式 SSH 页签，已由独立窗口 SshShell 替代；仅为兼容历史链路暂时保留，请勿新增调用。")]
    public partial class DebugToolsSshPage : LifecyclePage
    {
        /// <summary>
        /// Compatibility page that only sets the data context. It holds no SSH connection logic;
        /// the standalone window does that.
        /// </summary>
        public DebugToolsSshPage(DebugToolsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
