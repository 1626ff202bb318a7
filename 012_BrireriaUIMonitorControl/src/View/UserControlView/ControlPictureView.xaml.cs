using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 图像与声音详情页（亮度、色温、屏幕状态、音量）
    /// </summary>
    [InjectViewModel(typeof(ControlPictureViewModel))]
    public partial class ControlPictureView : LifecycleUserControl
    {
        public ControlPictureView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A slider sends its value when the mouse is released, through the command in its Tag
        /// (brightness, volume), not on every drag step.
        /// </summary>
        private void CommandSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement { Tag: ICommand command })
            {
                command.Execute(null);
            }
        }

        private void ColorSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is ControlPictureViewModel viewModel && sender is Slider slider)
            {
                viewModel.SetColorTemperatureValue((int)slider.Value);
            }
        }
    }
}
