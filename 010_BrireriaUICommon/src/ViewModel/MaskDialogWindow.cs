/*
 * Mask dialog that covers the main window. It takes the main window as its owner and copies its
 * size, moves with a left-button drag, and closes from a close button or from a mouse-down on the
 * mask grid. All three handlers are protected members that derived windows can attach.
 */
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.Common.ViewModel
{
    /// <summary>
    /// 盖住主窗口的遮罩弹窗（定时设置、添加服务器等）：拖动、关闭按钮与点击遮罩关闭的处理
    /// </summary>
    public class MaskDialogWindow : MaskWindow
    {
        /// <summary>
        /// Runs after the MaskWindow constructor and sets owner and size unconditionally, using the
        /// main window's current ActualWidth and ActualHeight.
        /// </summary>
        public MaskDialogWindow()
        {
            Owner = Application.Current.MainWindow;
            Width = Application.Current.MainWindow.ActualWidth;
            Height = Application.Current.MainWindow.ActualHeight;
        }
        protected void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                //调用内置方法程序 
                DragMove();
            }
        }
        protected void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
