/*
 * Configuration window that can be dragged by its surface and closed by its own close button. No
 * data context is set here.
 */
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// 播放窗口配置弹窗；DataContext 为输入源详情页的 InputSourceControlVM
    /// </summary>
    public partial class PlayWindowConfigSettingWindow : Window
    {
        public PlayWindowConfigSettingWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held down, so it is called only in that
            // state.
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
