/*
 * Code-behind for the log tab, which only builds its XAML content and binds it to the given debug
 * tools view model.
 */
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Toolsmenu.ViewModel;
using System.Windows;

namespace Brireria.UI.Toolsmenu.View.Tabs
{
    /// <summary>
    /// DebugToolsLogPage.xaml 的交互逻辑
    /// </summary>
    public partial class DebugToolsLogPage : LifecyclePage
    {
        public DebugToolsLogPage(DebugToolsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
