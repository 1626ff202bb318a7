/*
 * A play log export dialog that sizes itself to the main window. It closes when its view model
 * asks, or when the user closes it while no export is running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Brireria.UI.Toolsmenu.ViewModel;

namespace Brireria.UI.Toolsmenu.View
{
    /// <summary>
    /// PlayLogExportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PlayLogExportWindow
    {
        public PlayLogExportWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // With no main window the size falls back to 1280 by 720.
            Width = Application.Current.MainWindow?.ActualWidth ?? 1280;
            Height = Application.Current.MainWindow?.ActualHeight ?? 720;
        }

        protected override void OnContentRendered(System.EventArgs e)
        {
            base.OnContentRendered(e);
            if (DataContext is PlayLogExportViewModel viewModel)
            {
                // Removing the handler before adding it keeps a single subscription if this runs
                // more than once.
                viewModel.RequestClose -= OnRequestClose;
                viewModel.RequestClose += OnRequestClose;
            }
        }

        private void OnRequestClose(bool success)
        {
            // The view model's success flag becomes the DialogResult seen by the ShowDialog
            // caller.
            DialogResult = success;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is PlayLogExportViewModel viewModel && viewModel.IsBusy)
            {
                return;
            }
            DialogResult = false;
            Close();
        }
    }
}
