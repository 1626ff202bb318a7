/*
 * Crops a widget's image in a mask window the size of the main window. ImageCropViewModel loads
 * the image once the window has loaded. The CropOverlay control gets the image's pixel size and a
 * reset crop rectangle after loading, whenever the view model reports a new working image, and
 * whenever the ratio changes. On confirm, the overlay's state is copied into the view model and
 * the crop is awaited. The window closes only if the crop succeeds. Closing unhooks the event,
 * clears the overlay preview and calls Cleanup.
 */
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.ViewModel;
using Brireria.Core.Program.Model.Data;
using System;
using System.Threading.Tasks;
using System.Windows;
using Brireria.Base.Log;

namespace Brireria.UI.Program.View
{
    /// <summary>
    /// 图片裁剪窗口
    /// </summary>
    public partial class ImageCropWindow : MaskWindow
    {
        private readonly ImageCropViewModel _viewModel;

        public ImageCropWindow(WidgetData widget, Action saveCallback)
        {
            InitializeComponent();

            _viewModel = new ImageCropViewModel(widget, saveCallback);
            _viewModel.RequestClose = OnRequestClose;
            _viewModel.WorkImageChanged += OnWorkImageChanged;
            DataContext = _viewModel;

            Owner = Application.Current.MainWindow;
            Width = Application.Current.MainWindow.ActualWidth;
            Height = Application.Current.MainWindow.ActualHeight;
            // Loading waits for the Loaded event rather than running in the constructor.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The task is discarded; InitializeCropWindowAsync catches and logs its own
            // exceptions.
            _ = InitializeCropWindowAsync();
        }

        private async Task InitializeCropWindowAsync()
        {
            try
            {
                await _viewModel.InitializeAsync();

                // Size first, then reset, the same order OnWorkImageChanged uses.
                CropOverlay.ImagePixelSize = _viewModel.ImagePixelSize;
                CropOverlay.ResetCropRect();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("ImageCropWindow initialize failed", ex);
            }
        }

        private void OnRequestClose(bool confirmed)
        {
            Close();
        }

        private void OnWorkImageChanged(object sender, EventArgs e)
        {
            CropOverlay.ImagePixelSize = _viewModel.ImagePixelSize;
            CropOverlay.ResetCropRect();
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Stops repeated clicks while a confirm is still running; a second click does not sync
            // the overlay again.
            if (_viewModel.IsConfirmBusy)
                return;

            _viewModel.SyncFromOverlay(CropOverlay);
            _ = ConfirmAndCloseAsync();
        }

        private async Task ConfirmAndCloseAsync()
        {
            try
            {
                // If ConfirmCropAsync returns false or throws, the window stays open and the crop
                // can be adjusted.
                if (await _viewModel.ConfirmCropAsync(CropOverlay.CropRect, CropOverlay.ImageDisplayRect))
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("ImageCropWindow confirm failed", ex);
            }
        }

        private void RatioCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selection changes raised before the window has loaded are ignored; initialization
            // resets the rectangle once loading finishes.
            if (_viewModel.SelectedRatioItem != null && IsLoaded)
            {
                CropOverlay.CropRatioMode = _viewModel.SelectedCropRatioMode;
                CropOverlay.ResetCropRect();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 不关闭窗口 - 点击其他区域不应关闭裁剪窗口
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unhooked before Cleanup so that no WorkImageChanged raised afterwards reaches the
            // overlay of a closed window.
            _viewModel.WorkImageChanged -= OnWorkImageChanged;
            CropOverlay.PreviewSource = null;
            _viewModel.Cleanup();
            base.OnClosed(e);
        }
    }
}
