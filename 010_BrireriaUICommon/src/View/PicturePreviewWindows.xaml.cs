  /*
   * Shows an image in a MaskWindow laid over the main window, with its own view model as
   * DataContext. UpdateImagePath swaps the shown image, the close button closes the window, and
   * pressing the left button on the grid drags it.
   */
  using Brireria.UI.Common.ViewModel;
  using System.Windows;
  using System.Windows.Input;

  namespace Brireria.UI.Common.View
  {
      /// <summary>
      /// PicturePreviewWindows.xaml 的交互逻辑
      /// </summary>
      public partial class PicturePreviewWindows : MaskWindow
      {
          private readonly PicturePreviewWindowViewModel _viewModel;
          public PicturePreviewWindows(string imagePath)
          {
              InitializeComponent();
              _viewModel = new PicturePreviewWindowViewModel(imagePath);
              DataContext = _viewModel;
              // Copies the main window's current size and position once, so
              // Application.Current.MainWindow must be set before construction.
              Width = Application.Current.MainWindow.ActualWidth;
              Height = Application.Current.MainWindow.ActualHeight;
              Left = Application.Current.MainWindow.Left;
              Top = Application.Current.MainWindow.Top;
          }

          public void UpdateImagePath(string imagePath)
          {
              // Blank or whitespace paths are ignored, and the current image stays.
              if (string.IsNullOrWhiteSpace(imagePath))
              {
                  return;
              }

              _viewModel.ImagePath = imagePath;
          }

          private void CloseButton_Click(object sender , RoutedEventArgs e)
          {
              Close();
          }

          private void Grid_MouseLeftButtonDown(object sender , MouseButtonEventArgs e)
          {
              if (e.LeftButton == MouseButtonState.Pressed)
              {
                  DragMove();
              }
          }
      }
  }
