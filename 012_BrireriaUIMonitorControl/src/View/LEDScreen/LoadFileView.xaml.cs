/*
 * Window code-behind that closes when the close button is clicked and can be dragged by pressing
 * the left mouse button anywhere on it.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.LEDScreen
{
    /// <summary>
    ///     LoadFileView.xaml 的交互逻辑
    /// </summary>
    public partial class LoadFileView : Window
    {
        public LoadFileView()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 以鼠标左键拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so the ButtonState check keeps it from
            // being called in any other state.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }
    }
}
