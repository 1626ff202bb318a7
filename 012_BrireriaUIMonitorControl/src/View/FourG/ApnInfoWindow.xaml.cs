/*
 * Window for entering APN details, sized to the main window. Its handlers set error flags on the
 * ApnInfoViewModel when a field loses focus, so the flags reflect only fields the user has left.
 */
using Brireria.UI.Common.Component.Textboxs;
using Brireria.UI.MonitorControl.ViewModel.FourG;
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.FourG
{
    /// <summary>
    /// ApnInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ApnInfoWindow : Window
    {
        public ApnInfoWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            ResizeMode = ResizeMode.CanResize;

            // Takes the main window's current rendered size, so the dialog covers it.
            Width = Application.Current.MainWindow.ActualWidth;
            Height = Application.Current.MainWindow.ActualHeight;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CarrierNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is WatermarkTextBox watermark)
            {
                if (DataContext is ApnInfoViewModel model)
                {
                    //显示或隐藏提示信息 当输入为空时，显示错误提示
                    model.IsShowCarrierNameError = watermark.Text.Length < 1;
                }
            }
        }
        private void WatermarkTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is WatermarkTextBox watermark)
            {
                if (DataContext is ApnInfoViewModel model)
                {
                    // Flags the APN as an error when it is empty or already present in the model's
                    // Apns, which rejects duplicates.
                    model.IsShowApnError = watermark.Text.Length < 1 || model.Apns.Contains(watermark.Text);
                }
            }
        }

        private void NumbiricTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is WatermarkTextBox watermark)
            {
                if (DataContext is ApnInfoViewModel model)
                {
                    // An MCC shorter than three characters is flagged.
                    model.IsShowMccError = watermark.Text.Length < 3;
                }
            }
        }

        private void NumbiricTextBox_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (sender is WatermarkTextBox watermark)
            {
                if (DataContext is ApnInfoViewModel model)
                {
                    // An MNC shorter than two characters is flagged.
                    model.IsShowMncError = watermark.Text.Length < 2;
                }
            }
        }
    }
}
