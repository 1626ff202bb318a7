/*
 * Code-behind of the input source page that sends its three configuration button clicks (inner
 * source, EDID, play window) to the matching methods of the InputSourceControlVM in its
 * DataContext.
 */
using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System.Windows;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 输入源详情页
    /// </summary>
    [InjectViewModel(typeof(InputSourceControlVM))]
    public partial class InputSourceControlView : LifecycleUserControl
    {
        public InputSourceControlView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the DataContext is not an InputSourceControlVM, the null-conditional call makes the
        /// click do nothing.
        /// </summary>
        private void InnerSourceConfig_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as InputSourceControlVM)?.OnInnerSouceConfigButtonClick();
        }

        private void EdidConfig_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as InputSourceControlVM)?.OnEdidConfigButtonClick();
        }

        private void PlayWindowConfig_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as InputSourceControlVM)?.OnPlayWindowConfigButtonClick();
        }
    }
}
