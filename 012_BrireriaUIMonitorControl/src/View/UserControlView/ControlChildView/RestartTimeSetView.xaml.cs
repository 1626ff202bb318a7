using Brireria.UI.Common.Component.Buttons;
using Brireria.UI.Common.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// 自动设置重启主页-“点击定时设置”弹出的窗口
    /// </summary>
    public partial class RestartTimeSetView : MaskWindow
    {
        public RestartTimeSetView()
        {
            InitializeComponent();
            // Owned by and sized to the main window so the mask covers it fully; this assumes the
            // main window already exists.
            Owner = Application.Current.MainWindow;
            Width = Application.Current.MainWindow.ActualWidth;
            Height = Application.Current.MainWindow.ActualHeight;
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Checked because DragMove throws unless the left button is pressed.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                //调用内置方法程序 
                DragMove();
            }
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A click on the transparent backdrop closes the window without saving.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
