/*
 * Shows a captured frame in a window laid over the main window, where the user can drag it, zoom
 * it and save the frame to disk. The frame and the capture mode come from a ScreenShotViewModel in
 * DataContext. Zoom works only in frame-capture mode, and the mouse wheel and the zoom buttons all
 * go through TryApplyZoom. _currentZoom and zoomTransform change together there and in ResetZoom,
 * which also runs on load. Saving asks for a folder, builds the file name from the view model's
 * capture info, encodes the frozen frame and reports the outcome in a ResultBox.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.ViewModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Window = System.Windows.Window;

namespace Brireria.UI.Common.View;

public partial class ScreenShotWindows : MaskWindow
{
    /// <summary>
    /// The scale factor ranges from 1x to 5x in steps of 0.1, so ten steps up from 1.0 reach 2.0.
    /// </summary>
    private const double MinZoom = 1.0;
    private const double MaxZoom = 5.0;
    private const double ZoomStep = 0.1;

    /// <summary>
    /// The scale now applied to zoomSurface, kept equal to zoomTransform's ScaleX and ScaleY.
    /// </summary>
    private double _currentZoom = 1.0;

    public ScreenShotWindows()
    {
        InitializeComponent();

        // Copies the main window's rendered size and its position so this window covers it
        // exactly.
        Width = ((FrameworkElement)Application.Current.MainWindow).ActualWidth;
        Height = ((FrameworkElement)Application.Current.MainWindow).ActualHeight;
        Left = Application.Current.MainWindow.Left;
        Top = Application.Current.MainWindow.Top;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        ResetZoom();
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        SaveScreenShot();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove requires the left button to be down, so the check keeps other presses from
        // calling it.
        if (e.LeftButton == MouseButtonState.Pressed) DragMove();
    }

    private void Grid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Each wheel event moves one fixed step whatever the size of Delta, and a positive Delta
        // zooms in; the cursor position in zoomSurface coordinates becomes the anchor.
        var deltaZoom = e.Delta > 0 ? ZoomStep : -ZoomStep;
        var anchor = e.GetPosition(zoomSurface);
        // The event is marked handled only when zoom applies, so outside frame-capture mode the
        // wheel keeps routing to other handlers.
        if (TryApplyZoom(deltaZoom, anchor)) e.Handled = true;
    }

    private void ZoomInButton_Click(object sender, RoutedEventArgs e)
    {
        // The buttons zoom around the middle of the surface rather than around the cursor.
        TryApplyZoom(ZoomStep, GetZoomAnchorCenter());
    }

    private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
    {
        TryApplyZoom(-ZoomStep, GetZoomAnchorCenter());
    }

    private Point GetZoomAnchorCenter()
    {
        return new Point(zoomSurface.ActualWidth / 2, zoomSurface.ActualHeight / 2);
    }

    /// <summary>
    /// Returns false when zoom does not apply: the DataContext is not a ScreenShotViewModel in
    /// FrameCapture mode, or the surface has no size yet. Returns true once zoom applies, even when
    /// the step is clamped away.
    /// </summary>
    private bool TryApplyZoom(double delta, Point anchor)
    {
        if (DataContext is not ScreenShotViewModel
            {
                FullScreenMode: ScreenShotFullScreenMode.FrameCapture
            } vm)
            return false;

        // A zero size would divide by zero when the relative origin is computed below.
        if (zoomSurface.ActualWidth <= 0 || zoomSurface.ActualHeight <= 0) return false;

        // Clamping keeps the scale in range: 4.95 + 0.1 gives 5.0, and 1.0 - 0.1 gives 1.0.
        var targetZoom = Math.Clamp(_currentZoom + delta, MinZoom, MaxZoom);
        // A tolerance is used because repeated additions of 0.1 in double drift slightly. At a
        // limit nothing changes, but true is still returned so the wheel event counts as handled.
        if (Math.Abs(targetZoom - _currentZoom) < 0.0001) return true;

        // RenderTransformOrigin is relative (0 to 1), so the anchor is divided by the size: (200,
        // 150) on an 800×600 surface gives (0.25, 0.25).
        zoomSurface.RenderTransformOrigin = new Point(
            anchor.X / zoomSurface.ActualWidth,
            anchor.Y / zoomSurface.ActualHeight);

        _currentZoom = targetZoom;

        zoomTransform.ScaleX = _currentZoom;
        zoomTransform.ScaleY = _currentZoom;

        return true;
    }

    /// <summary>
    /// Restores 1x with a centred origin; this runs on Loaded and can be called from outside.
    /// </summary>
    public void ResetZoom()
    {
        _currentZoom = MinZoom;
        zoomTransform.ScaleX = MinZoom;
        zoomTransform.ScaleY = MinZoom;
        zoomSurface.RenderTransformOrigin = new Point(0.5, 0.5);
    }

    private void SaveScreenShot()
    {
        var vm = DataContext as ScreenShotViewModel;

        // Both a null view model and a view model without a frame end here with an error message.
        var bitmapImage = vm?.FrozenFrameImage;
        if (bitmapImage == null)
        {
            NLogHelper.LogWarn(LogModuleType.ScreenShot, "尝试保存截图但没有可用的冻结帧数据");
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_SaveFailed"),
                ResultType.Error);
            return;
        }

        // The using declaration disposes the dialog when the method returns, and a cancelled
        // dialog returns without any message.
        using var dialog = new FolderBrowserDialog();
        dialog.Description = ResourceDictionaryManager.GetResource("UDiskPlay_SelectSavePath");
        dialog.ShowNewFolderButton = true;
        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

        try
        {
            // vm is not null here because bitmapImage was read from it.
            var fileName = GenerateFileName(vm!.ScreenShot);
            var filePath = Path.Combine(dialog.SelectedPath, fileName);

            NLogHelper.LogInfo(LogModuleType.ScreenShot, $"开始保存截图到路径: {filePath}");
            SaveImageToFile(bitmapImage, filePath);
            NLogHelper.LogInfo(LogModuleType.ScreenShot, $"截图保存成功: {filePath}");

            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_SaveSuccess"),
                ResultType.Success);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.ScreenShot, $"截图保存失败: {ex.Message}", ex);
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_SaveFailed"),
                ResultType.Error);
        }
    }

    /// <summary>
    /// The name is the serial plus the capture time in yyyyMMdd_HHmmss form, falling back to
    /// "Unknown" and the current local time. Without capture info the name is fixed, so later saves
    /// into the same folder overwrite it.
    /// </summary>
    private static string GenerateFileName(DeviceModelScreenShotInfo? screenShot)
    {
        if (screenShot == null) return "ScreenShot.jpg";

        var deviceSn = screenShot.Sn ?? "Unknown";
        var timestamp = screenShot.ScreenShotTime?.ToString("yyyyMMdd_HHmmss") ??
                        DateTime.Now.ToString("yyyyMMdd_HHmmss");

        return $"{deviceSn}_{timestamp}.jpg";
    }

    /// <summary>
    /// The encoder follows the extension, compared case-insensitively; names from GenerateFileName
    /// always end in .jpg, so saves from this window are JPEG at quality 90.
    /// </summary>
    private static void SaveImageToFile(BitmapSource bitmapImage, string filePath)
    {
        BitmapEncoder encoder;

        if (Path.GetExtension(filePath).ToLower() == ".png")
            encoder = new PngBitmapEncoder();
        else
            encoder = new JpegBitmapEncoder { QualityLevel = 90 };

        encoder.Frames.Add(BitmapFrame.Create(bitmapImage));

        // FileMode.Create replaces an existing file with the same name.
        using var stream = new FileStream(filePath, FileMode.Create);
        encoder.Save(stream);
    }
}
