/*
 * Code-behind for the file manager tab, which only builds its XAML content and binds it to the
 * debug tools view model passed in.
 */
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Toolsmenu.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.Toolsmenu.View.Tabs
{
    /// <summary>
    /// DebugToolsFileManagerPage.xaml 的交互逻辑
    /// </summary>
    public partial class DebugToolsFileManagerPage : LifecyclePage
    {
        public DebugToolsFileManagerPage(DebugToolsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

    }
}
