using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Toolsmenu.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.Toolsmenu.View.Tabs
{
    /// <summary>
    /// 调试工具用户软件列表页
    /// </summary>
    public partial class DebugToolsUserSoftwarePage : LifecyclePage
    {
        /// <summary>
        /// Binds the software list page to the shared view model passed in by the caller.
        /// </summary>
        public DebugToolsUserSoftwarePage(DebugToolsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
