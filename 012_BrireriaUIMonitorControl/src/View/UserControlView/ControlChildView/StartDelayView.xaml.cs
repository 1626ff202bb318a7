/*
 * A plain window with a close button and drag-to-move on a left mouse press. Its DataContext is
 * not set in this code, so its bindings depend on what the caller or the XAML supplies.
 */
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// StartDelayView.xaml 的交互逻辑
    /// </summary>
    public partial class StartDelayView : Window
    {
        public StartDelayView()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
