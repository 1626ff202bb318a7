using System.Windows;
using System.Windows.Input;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.ViewModel;

namespace Brireria.UI.MonitorControl.View.CloudServer
{
    /// <summary>
    /// 添加自定义服务器弹窗；确定后由 AddServerViewModel.ConfirmCallback 保存并关闭
    /// </summary>
    public partial class AddCustomServer : MaskWindow
    {
        public AddCustomServer()
        {
            InitializeComponent();
            DataContext = new AddServerViewModel();
            Owner = Application.Current.MainWindow;
            Width = Application.Current.MainWindow.ActualWidth;
            Height = Application.Current.MainWindow.ActualHeight;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
