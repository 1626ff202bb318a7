/*
 * A plain window that closes through its close button and can be dragged by holding the left mouse
 * button on it.
 */
using Newtonsoft.Json.Linq;
using Brireria.Base.Utils.Helper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// ConfigPowerLabelView.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigPowerLabelView : Window
    {
        public ConfigPowerLabelView()
        {
            InitializeComponent();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it runs only while the button is
            // pressed.
            if (e.ButtonState == MouseButtonState.Pressed)
                this.DragMove();
        }
    }
}
