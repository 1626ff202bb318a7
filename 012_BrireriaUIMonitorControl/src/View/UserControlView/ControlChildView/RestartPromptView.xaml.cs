/*
 * Code-behind for a small window that closes from its close button and can be dragged with the
 * left mouse button.
 */
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// 自动重启设置主页-"点击设置"弹出的窗口
    /// </summary>
    public partial class RestartPromptView : Window
    {
        public RestartPromptView()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 处理窗口的鼠标左键按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, so the
            // button state is checked first.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                //调用内置方法程序 
                DragMove();
            }
        }
    }
}
