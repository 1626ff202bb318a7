/*
 * A notice window that is owned by the main window, sized to match it, and closed by its button.
 */
using Brireria.UI.Common.Component.Lifecycle;
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.CloudServer
{
    /// <summary>
    /// NoticeNotMineAccountWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoticeNotMineAccountWindow : LifecycleWindow
    {
        public NoticeNotMineAccountWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;

            // Copies the main window's current rendered size; the fixed values apply only when
            // there is no main window.
            Width = Application.Current.MainWindow?.ActualWidth??1080;
            Height = Application.Current.MainWindow?.ActualHeight ?? 1920;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
