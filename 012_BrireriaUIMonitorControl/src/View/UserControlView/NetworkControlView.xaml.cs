using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 网络详情页（有线、Wi-Fi、4G）
    /// </summary>
    [InjectViewModel(typeof(NetworkControlVM))]
    public partial class NetworkControlView : LifecycleUserControl
    {
        public NetworkControlView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Typing in an address box tells the view model (IPChangedCommand, in the box's Tag) that
        /// the user edited the address.
        /// </summary>
        private void AddressBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (sender is TextBox { Tag: ICommand command } textBox)
            {
                command.Execute(textBox.Text);
            }
        }

        /// <summary>
        /// The 4G link check is a method of the 4G view model (it prompts first), not a command.
        /// </summary>
        private void FourGDetection_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement { DataContext: FourGViewModel fourG })
            {
                fourG.Detection();
            }
        }
    }
}
