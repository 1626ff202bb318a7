/*
 * A draggable dialog window that has its view model load a file from the cloud and closes itself
 * when the view model asks it to. On load it hands the view model a close callback and then starts
 * the cloud load. The close button and that callback both dispose the view model before closing,
 * but only the callback sets a true dialog result. Clicks on grid rows are passed to the view
 * model's row command.
 */
using Brireria.UI.MonitorControl.ViewModel.LEDScreen;
using Brireria.UI.MonitorControl.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.LEDScreen
{
    public partial class CloudFlieView : Window
    {
        public CloudFlieView()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as CloudFlieViewMode).Dispose();
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 检查是否是鼠标左键按下
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CloudFlieViewMode viewModel = DataContext as CloudFlieViewMode;
            // Set before LoadFileByCloud so the view model already has the callback when the load
            // starts.
            viewModel.LoadCloseAction = LoadClose;
            viewModel.LoadFileByCloud();
        }

        private void LoadClose()
        {
            DialogResult = true;
            (DataContext as CloudFlieViewMode).Dispose();
            Close();
        }

        private void dataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement walks up from the clicked element to its row; clicks on headers
            // or empty grid space give null and are ignored.
            DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
            if (row != null)
            {
                ((CloudFlieViewMode)DataContext).RowCommand.Execute(row.DataContext);
            }
        }

        private void SearchText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marking Enter handled stops it from going on as a normal key press from the
                // search box.
                e.Handled = true;
            }
        }
    }
}
