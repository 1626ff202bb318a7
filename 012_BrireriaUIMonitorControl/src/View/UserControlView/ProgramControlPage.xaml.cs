using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 播放管理详情页
    /// </summary>
    [InjectViewModel(typeof(PlayControlViewModel))]
    public partial class ProgramControlPage : LifecycleUserControl
    {
        public ProgramControlPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// PlayControlViewModel is not a settings-page view model, so the host's read-back does not
        /// reach it: the page reads the selected terminal when it is shown.
        /// </summary>
        private void ProgramControlPage_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as PlayControlViewModel)?.LoadDataCommand?.Execute(null);
        }

        /// <summary>
        /// The volume is sent when the slider is released, through the command in its Tag.
        /// </summary>
        private void CommandSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement { Tag: ICommand command })
            {
                command.Execute(null);
            }
        }

        /// <summary>
        /// The rotation picked is handed to the command in the box's Tag; picking the terminal's own
        /// rotation (also what a read-back sets) sends nothing.
        /// </summary>
        private void CommandSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is FrameworkElement { Tag: ICommand command, IsLoaded: true })
            {
                command.Execute(null);
            }
        }
    }
}
