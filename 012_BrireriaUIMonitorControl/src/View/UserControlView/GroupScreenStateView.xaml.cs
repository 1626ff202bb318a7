using System.Windows.Controls;
using System.Windows.Input;
using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 群控屏体状态、图像与声音详情页
    /// </summary>
    [InjectViewModel(typeof(GroupScreenStateViewModel))]
    public partial class GroupScreenStateView : LifecycleUserControl
    {
        public GroupScreenStateView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The colour temperature preset (0-2) is sent when the slider is released, not on every step.
        /// </summary>
        private void ColorTemperatureSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is GroupScreenStateViewModel viewModel && sender is Slider slider)
            {
                viewModel.SetColorTemperatureValue((int)slider.Value);
            }
        }
    }
}
