/*
 * Shows frames rendered by the Qt side inside a WPF control. StartRendering hooks
 * CompositionTarget.Rendering so that every WPF frame calls updateQuickWindow on the native side.
 * Frames come back through UpdateFromMemoryBgra, which copies raw BGRA pixels into a reused
 * WriteableBitmap and invalidates the control. OnRender then stretches that bitmap over the
 * control, or paints a background until a frame arrives. The started flag and the bitmap are the
 * only state, and ReleaseResources clears both.
 */
using System.Buffers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brireria.Base.Log;
using Brireria.UI.Program.qt;
using PixelFormat = System.Windows.Media.PixelFormat;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.Program.Helper;

/// <summary>
/// CPU渲染控件 - 基于WPF原生图像显示
/// </summary>
public class CpuRenderControl : RenderControlBase
{
    /// <summary>
    /// 原图显示
    /// </summary>
    /// <returns></returns>
    public WriteableBitmap BitmapSource => _bitmap;

    /// <summary>
    /// WriteableBitmap 对象，用于显示 Qt 渲染输出的图像
    /// </summary>
    private WriteableBitmap _bitmap;

    /// <summary>
    /// 标记渲染是否已启动，避免重复订阅事件
    /// </summary>
    private bool _isRenderingStarted = false;

    public CpuRenderControl()
    {
    }

    /// <summary>
    /// 启动CPU渲染 - 订阅WPF渲染事件，驱动Qt侧渲染
    /// </summary>
    public void StartRendering()
    {
        // A second start is a no-op while the flag is set, and StopRendering resets it, so start
        // and stop can alternate any number of times.
        if (_isRenderingStarted) return;

        // 先取消事件订阅，防止未移除的 handler 导致重复绘制循环
        CompositionTarget.Rendering -= OnRendering;
        CompositionTarget.Rendering += OnRendering;
        _isRenderingStarted = true;
    }

    /// <summary>
    /// 停止CPU渲染 - 取消事件订阅
    /// </summary>
    public void StopRendering()
    {
        if (!_isRenderingStarted) return;

        CompositionTarget.Rendering -= OnRendering;
        _isRenderingStarted = false;
    }

    /// <summary>
    /// CompositionTarget.Rendering 事件处理
    /// 每帧执行一次，调用Qt更新渲染窗口内容
    /// </summary>
    private void OnRendering(object? sender, EventArgs e)
    {
        // Runs on the UI thread once per composed frame, so the cost of the native call is paid on
        // every WPF frame while rendering is started.
        RtPreviewDll.updateQuickWindow();
    }

    /// <summary>
    /// 直接从已有的 GPU pin 内存指针更新 WriteableBitmap
    /// 避免 ToArray() 产生 ~4MB GC 分配/帧，同时避免共享内存 Read 额外 4MB 拷贝
    /// </summary>
    /// <param name="dataPtr">共享内存 BGRA 数据指针</param>
    /// <param name="width">图像宽度</param>
    /// <param name="height">图像高度</param>
    public unsafe void UpdateFromMemoryBgra(IntPtr dataPtr, int width, int height)
    {
        // A null pointer skips this frame and leaves the previous bitmap on screen.
        if (dataPtr == IntPtr.Zero) return;

        try
        {
            // 尺寸变化或首次 → 重建 WriteableBitmap
            if (_bitmap == null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
            {
                // The bitmap is rebuilt only when the size changes, so frames of a steady size
                // reuse one back buffer; at 96 DPI one pixel equals one device-independent unit.
                _bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            }

            // A WriteableBitmap belongs to the thread that created it, so this method must run on
            // the UI thread; Lock also keeps WPF from reading the back buffer during the copy.
            _bitmap.Lock();
            try
            {
                // The source must hold tightly packed rows of width*4 bytes. For example,
                // 1920x1080 copies 8,294,400 bytes, and the whole frame is marked dirty.
                int bytes = width * 4 * height;
                var src = (byte*)dataPtr.ToPointer();
                var dst = (byte*)_bitmap.BackBuffer.ToPointer();
                Buffer.MemoryCopy(src, dst, bytes, bytes);
                _bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            }
            finally
            {
                _bitmap.Unlock();
            }

            // Requests a new OnRender pass so the updated bitmap is drawn.
            InvalidateVisual();
        }
        catch (Exception ex)
        {
            // Any exception is logged with the frame size and swallowed, so one bad frame does not
            // break the caller's loop.
            NLogHelper.LogError(LogModuleType.Main, $"[CpuRenderControl] UpdateFromMemoryBgra异常 (size={width}x{height})", ex);
        }
    }

    /// <summary>
    /// 自定义绘制 - 显示Qt渲染的图像
    /// </summary>
    /// <param name="drawingContext"></param>
    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        // 防止窗口最小化或拖动时控件尺寸为0导致渲染异常
        if (_bitmap != null && _bitmap.PixelWidth > 0 && _bitmap.PixelHeight > 0)
        {
            // The image is stretched to the control's size without keeping its aspect ratio; the
            // pixel size is used only when layout reports zero.
            double width = ActualWidth > 0 ? ActualWidth : _bitmap.PixelWidth;
            double height = ActualHeight > 0 ? ActualHeight : _bitmap.PixelHeight;

            drawingContext.DrawImage(_bitmap, new Rect(0, 0, width, height));
        }
        else
        {
            // 尺寸为0或位图为null：绘制背景色，避免黑屏 Flash
            double width = ActualWidth > 0 ? ActualWidth : 800;
            double height = ActualHeight > 0 ? ActualHeight : 600;
            // The brush is looked up under the resource key with Brushes.Gray passed as the
            // default, and 800x600 is used when layout has no size yet.
            drawingContext.DrawRectangle(ResourceDictionaryManager.GetResourceObj("CanvasBackColor", Brushes.Gray)
                , null, new Rect(0, 0, width, height));
        }
    }

    /// <summary>
    /// 释放渲染控件的相关资源
    /// </summary>
    protected override void ReleaseResources()
    {
        // Unsubscribes first so no further frame callback fires, then drops the bitmap; a later
        // update recreates it at the incoming size.
        StopRendering();
        _bitmap = null;
    }
}
