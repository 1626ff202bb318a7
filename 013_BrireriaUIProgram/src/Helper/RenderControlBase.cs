/*
 * Bridges a WPF element to a native preview renderer: subclasses supply the rendering, and this
 * base turns WPF mouse, wheel, key, resize and drag-drop input into RtPreviewDll calls that carry
 * control-local coordinates. Input is forwarded only while WindowId is non-empty. Loaded hooks the
 * owning window's message loop for horizontal wheel input and registers a GongSolutions drop
 * handler, and Unloaded or Dispose calls the subclass's ReleaseResources. A single static callback
 * from the native side sets the cursor of the most recently constructed control, marshalled to
 * that control's dispatcher. Static helpers compute DPI-scaled pixel sizes, push them to the
 * native side, and flag GPUs that should fall back to CPU mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using GongSolutions.Wpf.DragDrop;
using System.Collections.Generic;
using System.Text.Json;
using Brireria.UI.Program.qt;

using Brireria.Base.Log;

namespace Brireria.UI.Program.Helper
{
    /// <summary>
    /// 预览控件基类
    /// 消除DirectRenderControl和GpuRenderControlV2的重复代码，统一事件处理逻辑
    /// 支持拖拽功能：所有继承DirectRenderControl/GpuRenderControlV2的子类自动获得拖拽接收能力
    /// </summary>
    public abstract class RenderControlBase : FrameworkElement, IDisposable
    {
        #region Win32 API

        /// <summary>
        /// Passed to GetSystemMetrics; a nonzero result is read as running in a remote desktop
        /// session.
        /// </summary>
        private const int SM_REMOTESESSION = 0x1000;

        /// <summary>
        /// This is the only message WndProc acts on; every other message passes through unhandled.
        /// </summary>
        private const int WM_MOUSEHWHEEL = 0x020E;

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// 检测当前是否通过远程桌面运行
        /// </summary>
        public static bool IsRemoteSession
        {
            // Queried on every read rather than cached, so it reflects the session state at the
            // moment of the call.
            get { return GetSystemMetrics(SM_REMOTESESSION) != 0; }
        }

        #endregion

        #region 字段

        /// <summary>
        /// Set only by Dispose, after ReleaseResources has run, so a second Dispose does nothing;
        /// Unloaded does not set it.
        /// </summary>
        protected bool _isDisposed;

        /// <summary>
        /// Source of the owning window, kept so Unloaded can remove the same hook that Loaded
        /// added; null while not loaded or when no window was found.
        /// </summary>
        private HwndSource _hwndSource;

        /// <summary>
        /// True between a routed DragEnter and the next DragLeave or drop; internal so
        /// RenderDropHandler can clear it when a drop ends.
        /// </summary>
        internal bool _isDragging;

        /// <summary>
        /// 释放子类持有的渲染资源
        /// </summary>
        protected abstract void ReleaseResources();

        #endregion

        #region 旧显卡检测

        /// <summary>
        /// Upper-cases each reported GPU name and tests it against the software renderer and a set
        /// of old Radeon name fragments; the first match is logged to both the UI and Pipeline logs
        /// and returns true. For example, "AMD Radeon HD 7700" contains "RADEON HD 7" and returns
        /// true. A null or empty list, no match, or any exception returns false, so the GPU is
        /// treated as usable.
        /// </summary>
        public static bool IsOldIncompatibleGpu()
        {
            try
            {
                var gpuNames = Brireria.Base.Utils.Helper.GpuInfoHelper.GetGpuNames();
                if (gpuNames == null || gpuNames.Count == 0)
                    return false;

                foreach (var name in gpuNames)
                {
                    var upper = name.ToUpperInvariant();
                    // Either the full driver name or any name containing both "MICROSOFT" and
                    // "BASIC" counts as software rendering.
                    if (upper.Contains("MICROSOFT BASIC RENDER DRIVER") ||
                        (upper.Contains("MICROSOFT") && upper.Contains("BASIC")))
                    {
                        NLogHelper.LogWarn(LogModuleType.UI, "[RenderControlBase] 检测到软件显卡(" + name + ")，强制使用CPU模式");
                        NLogHelper.LogWarn(LogModuleType.Pipeline, "[RenderControlBase] 检测到软件显卡(" + name + ")，强制使用CPU模式");
                        return true;
                    }

                    // The last test matches any Radeon name that contains "200" anywhere, not only
                    // the listed models.
                    if (upper.Contains("RADEON R5 230") || upper.Contains("RADEON R7 240") ||
                        upper.Contains("RADEON HD 7") || upper.Contains("RADEON HD 6") ||
                        (upper.Contains("RADEON") && upper.Contains("200")))
                    {
                        NLogHelper.LogWarn(LogModuleType.UI, "[RenderControlBase] 检测到老显卡(" + name + ")，强制使用CPU模式");
                        NLogHelper.LogWarn(LogModuleType.Pipeline, "[RenderControlBase] 检测到老显卡(" + name + ")，强制使用CPU模式");
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region 渲染模式

        /// <summary>
        /// Opaque mode value passed as renderMode to setWindowRenderSize on each size notification
        /// from OnSizeChanged; it stays zero until SetRenderMode is called.
        /// </summary>
        private int _useGpuMode;

        /// <summary>
        /// Only stores the value; it takes effect at the next size change, not immediately.
        /// </summary>
        public void SetRenderMode(int useGpu)
        {
            _useGpuMode = useGpu;
        }

        #endregion

        #region 删除操作（共享属性）

        /// <summary>
        /// 删除按钮动作（共享字段，GPU和CPU窗口都使用）
        /// </summary>
        public Action DeleteAction { get; set; }

        #endregion

        #region 光标形状（全局回调，共享）

        /// <summary>
        /// Shared by all instances: the constructor overwrites it, so native cursor changes always
        /// go to the most recently constructed control, whether or not that control is the one
        /// under the mouse.
        /// </summary>
        private static RenderControlBase _currentCursorTarget;

        /// <summary>
        /// Qt光标类型 → WPF光标 转换
        /// </summary>
        private static Cursor ConvertQtCursorToWpf(int qtCursor)
        {
            // The split cursors reuse the resize cursors of the same axis; WhatsThisCursor and any
            // unknown value fall through to the default Arrow.
            switch (qtCursor)
            {
                case QtCursorShape.ArrowCursor: return Cursors.Arrow;
                case QtCursorShape.UpArrowCursor: return Cursors.UpArrow;
                case QtCursorShape.CrossCursor: return Cursors.Cross;
                case QtCursorShape.WaitCursor: return Cursors.Wait;
                case QtCursorShape.IBeamCursor: return Cursors.IBeam;
                case QtCursorShape.SizeVerCursor: return Cursors.SizeNS;
                case QtCursorShape.SizeHorCursor: return Cursors.SizeWE;
                case QtCursorShape.SizeBDiagCursor: return Cursors.SizeNESW;
                case QtCursorShape.SizeFDiagCursor: return Cursors.SizeNWSE;
                case QtCursorShape.SizeAllCursor: return Cursors.SizeAll;
                case QtCursorShape.BlankCursor: return Cursors.None;
                case QtCursorShape.SplitVCursor: return Cursors.SizeNS;
                case QtCursorShape.SplitHCursor: return Cursors.SizeWE;
                case QtCursorShape.PointingHandCursor: return Cursors.Hand;
                case QtCursorShape.ForbiddenCursor: return Cursors.No;
                case QtCursorShape.BusyCursor: return Cursors.AppStarting;
                default: return Cursors.Arrow;
            }
        }

        /// <summary>
        /// 全局光标变化回调处理
        /// </summary>
        private static void OnQtCursorShapeChanged(int cursorType)
        {
            // The cursor is set through the control's Dispatcher, so the assignment runs on that
            // control's thread whichever thread invokes the callback. The lambda reads the static
            // field again when it runs, so a control constructed in between receives the cursor
            // instead.
            if (_currentCursorTarget != null)
            {
                _currentCursorTarget.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _currentCursorTarget.Cursor = ConvertQtCursorToWpf(cursorType);
                }));
            }
        }

        /// <summary>
        /// Registers the single static handler with the native library. Cursor changes that arrive
        /// before any control is constructed are dropped, because the target is still null.
        /// </summary>
        public static void InitializeCursorCallback()
        {
            RtPreviewDll.setCursorShapeCallback(OnQtCursorShapeChanged);
        }

        #endregion

        #region 窗口标识

        /// <summary>
        /// Qt窗口唯一标识符
        /// </summary>
        public string WindowId { get; set; }

        #endregion

        #region 构造与生命周期

        /// <summary>
        /// 拖拽目标处理器
        /// </summary>
        public RenderDropHandler DropHandler { get; private set; }

        /// <summary>
        /// Wires the lifecycle and routed drag events, claims the shared cursor target and creates
        /// the drop handler. Focusable lets the control take keyboard focus, so OnKeyDown can see
        /// the Delete key.
        /// </summary>
        protected RenderControlBase()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            SizeChanged += OnSizeChanged;
            IsHitTestVisible = true;
            Focusable = true;
            _currentCursorTarget = this;
            DropHandler = new RenderDropHandler(this);
            // These routed handlers run alongside the GongSolutions handler and only track
            // _isDragging for the leave notification below.
            DragEnter += OnDragEnterForLeave;
            DragLeave += OnDragLeaveForLeave;
        }

        private void OnDragEnterForLeave(object sender, DragEventArgs e)
        {
            _isDragging = true;
        }

        /// <summary>
        /// Sends a leave to the native side only if a drag entered and a WindowId is set. The flag
        /// is cleared in every case, so a repeated DragLeave sends nothing.
        /// </summary>
        private void OnDragLeaveForLeave(object sender, DragEventArgs e)
        {
            if (_isDragging && !string.IsNullOrEmpty(WindowId))
            {
                try
                {
                    RtPreviewDll.sendDragLeaveEvent();
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.UI, "[" + GetType().Name + "] OnDragLeave异常", ex);
                }
            }

            _isDragging = false;
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    // The hook is on the whole window, so WndProc sees wheel messages for every
                    // point of it and filters them by this control's bounds.
                    _hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
                    _hwndSource?.AddHook(WndProc);
                }

                // Registration is repeated on each Loaded; after it, DropHandler's DragOver, Drop
                // and DragLeave receive drags over this element.
                GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(this, DropHandler);
                GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(this, true);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "[" + GetType().Name + "] OnLoaded异常", ex);
            }
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removing the hook here stops an unloaded control from forwarding wheel input; a
                // later Loaded adds it again.
                if (_hwndSource != null)
                {
                    _hwndSource.RemoveHook(WndProc);
                    _hwndSource = null;
                }

                // ReleaseResources is called both here and in Dispose, and Unloaded does not mark
                // the control disposed, so an override must tolerate running more than once and
                // after its resources are already gone.
                ReleaseResources();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "[" + GetType().Name + "] OnUnloaded异常", ex);
            }
        }

        /// <summary>
        /// 处理水平滚轮消息（WPF未提供对应事件）
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_MOUSEHWHEEL && !string.IsNullOrEmpty(WindowId))
            {
                // The high word of wParam is the signed wheel distance: the short cast
                // sign-extends it and the result is negated before sending. For example, a high
                // word of 120 gives -120, and 0xFF88 (-120) gives 120.
                int horizontalDelta = -(short)((wParam.ToInt64() >> 16) & 0xFFFF);
                // lParam holds screen coordinates as signed words, so positions left of or above
                // the primary monitor come out negative rather than near 65535.
                int screenX = (short)(lParam.ToInt64() & 0xFFFF);
                int screenY = (short)((lParam.ToInt64() >> 16) & 0xFFFF);
                Point screenPoint = new Point(screenX, screenY);
                Point localPoint = PointFromScreen(screenPoint);
                // Only a wheel inside this control's rectangle is forwarded and marked handled;
                // anywhere else the message continues on to other hooks and the window.
                if (localPoint.X >= 0 && localPoint.X < ActualWidth && localPoint.Y >= 0 && localPoint.Y < ActualHeight)
                {
                    bool isCtrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                    // The horizontal delta goes in the third argument and the vertical one is
                    // zero, matching the Alt path of OnMouseWheel.
                    RtPreviewDll.sendMouseWheelEvent((int)localPoint.X, (int)localPoint.Y, horizontalDelta, 0, isCtrl);
                    handled = true;
                }
            }

            return IntPtr.Zero;
        }

        protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Instances of GpuRenderControlV2 do nothing here. For every other subclass, a
            // positive size repaints and, when a WindowId is set, pushes the new size to the
            // native side.
            if (this is GpuRenderControlV2)
                return;

            try
            {
                if (e.NewSize.Width > 0 && e.NewSize.Height > 0)
                {
                    InvalidateVisual();
                    if (!string.IsNullOrEmpty(WindowId))
                    {
                        // ActualWidth and ActualHeight are preferred; the event's new size is used
                        // while they are still zero.
                        TryNotifyQtRenderSize(WindowId, this,
                            ActualWidth > 0 ? ActualWidth : e.NewSize.Width,
                            ActualHeight > 0 ? ActualHeight : e.NewSize.Height,
                            _useGpuMode, GetType().Name + ".OnSizeChanged");
                    }
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "[" + GetType().Name + "] OnSizeChanged异常", ex);
            }
        }

        /// <summary>
        /// Returns at once on a second call. ReleaseResources runs before the flag is set, so an
        /// exception from it leaves the control undisposed and a later Dispose tries again.
        /// </summary>
        public virtual void Dispose()
        {
            if (_isDisposed)
                return;

            ReleaseResources();
            _isDisposed = true;
        }

        #endregion

        #region 鼠标与键盘事件

        /// <summary>
        /// Button 1 marks the left button in press and release calls. Capturing the mouse keeps
        /// move and release events coming to this control after the pointer leaves it, and Focus
        /// lets Delete reach OnKeyDown.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (string.IsNullOrEmpty(WindowId))
                return;

            try
            {
                Point pos = e.GetPosition(this);
                RtPreviewDll.sendMousePressEvent((int)pos.X, (int)pos.Y, 1);
                CaptureMouse();
                Focus();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "[" + GetType().Name + "] OnMouseLeftButtonDown异常", ex);
            }
        }

        /// <summary>
        /// Releases the capture taken on press. With no WindowId both press and release return
        /// early, so capture stays paired.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (string.IsNullOrEmpty(WindowId))
                return;

            try
            {
                Point pos = e.GetPosition(this);
                RtPreviewDll.sendMouseReleaseEvent((int)pos.X, (int)pos.Y, 1);
                ReleaseMouseCapture();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "[" + GetType().Name + "] OnMouseLeftButtonUp异常", ex);
            }
        }

        /// <summary>
        /// Same as the left button, with button code 2.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            if (string.IsNullOrEmpty(WindowId))
                return;

            try
            {
                Point pos = e.GetPosition(this);
                RtPreviewDll.sendMousePressEvent((int)pos.X, (int)pos.Y, 2);
                CaptureMouse();
                Focus();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "[" + GetType().Name + "] OnMouseRightButtonDown异常", ex);
            }
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            if (string.IsNullOrEmpty(WindowId))
                return;

            try
            {
                Point pos = e.GetPosition(this);
                RtPreviewDll.sendMouseReleaseEvent((int)pos.X, (int)pos.Y, 2);
                ReleaseMouseCapture();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "[" + GetType().Name + "] OnMouseRightButtonUp异常", ex);
            }
        }

        /// <summary>
        /// Held buttons are sent as a bitmask, left 1, right 2 and middle 4, so left and middle
        /// held together send 5.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (string.IsNullOrEmpty(WindowId))
                return;

            try
            {
                Point pos = e.GetPosition(this);
                int buttons = 0;
                if (e.LeftButton == MouseButtonState.Pressed) buttons |= 1;
                if (e.RightButton == MouseButtonState.Pressed) buttons |= 2;
                if (e.MiddleButton == MouseButtonState.Pressed) buttons |= 4;
                RtPreviewDll.sendMouseMoveEvent((int)pos.X, (int)pos.Y, buttons);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "[" + GetType().Name + "] OnMouseMove异常", ex);
            }
        }

        /// <summary>
        /// Holding Alt sends the wheel delta as horizontal with zero vertical; otherwise it is sent
        /// as vertical. Ctrl is passed as a separate flag. Marking the event handled keeps
        /// ancestors such as scroll viewers from scrolling too.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (string.IsNullOrEmpty(WindowId))
                return;

            try
            {
                Point pos = e.GetPosition(this);
                bool isCtrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                bool altPressed = (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
                int deltaX = altPressed ? e.Delta : 0;
                int deltaY = altPressed ? 0 : e.Delta;
                RtPreviewDll.sendMouseWheelEvent((int)pos.X, (int)pos.Y, deltaX, deltaY, isCtrl);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "[" + GetType().Name + "] OnMouseWheel异常", ex);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Delete triggers DeleteAction only while this element itself has focus, which the
            // mouse handlers give it; the key is marked handled even when DeleteAction is null.
            if (IsFocused && e.Key == Key.Delete)
            {
                DeleteAction?.Invoke();
                e.Handled = true;
            }
        }

        #endregion

        #region 渲染尺寸

        /// <summary>
        /// Non-positive or NaN sizes fall back to 800x600 logical units, since NaN &gt; 0 is false.
        /// Pixel size is the logical size times the DPI scale, rounded up and at least 1: for
        /// example, 1001.5 wide at scale 1.25 gives 1251.875, which is sent as 1252 pixels.
        /// </summary>
        public static PreviewRenderSize GetRenderSize(Visual visual, double width, double height)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(visual);
            double logicalWidth = width > 0 ? width : 800;
            double logicalHeight = height > 0 ? height : 600;
            return new PreviewRenderSize(
                (float)logicalWidth,
                (float)logicalHeight,
                Math.Max(1, (int)Math.Ceiling(logicalWidth * dpi.DpiScaleX)),
                Math.Max(1, (int)Math.Ceiling(logicalHeight * dpi.DpiScaleY)),
                dpi.DpiScaleX,
                dpi.DpiScaleY);
        }

        /// <summary>
        /// Returns false without calling native code for a blank windowId or for a size that is
        /// zero, negative, NaN or infinite, so the 800x600 fallback in GetRenderSize is never
        /// reached from here. A nonzero result from setWindowRenderSize counts as failure and is
        /// logged with context; success is logged to both the UI and Pipeline logs.
        /// </summary>
        public static bool TryNotifyQtRenderSize(string windowId, Visual visual, double layoutWidth, double layoutHeight, int renderMode, string context)
        {
            if (string.IsNullOrWhiteSpace(windowId))
                return false;

            if (layoutWidth <= 0 || layoutHeight <= 0 ||
                double.IsNaN(layoutWidth) || double.IsNaN(layoutHeight) ||
                double.IsInfinity(layoutWidth) || double.IsInfinity(layoutHeight))
                return false;

            PreviewRenderSize size = GetRenderSize(visual, layoutWidth, layoutHeight);
            int result = RtPreviewDll.setWindowRenderSize(windowId, size.LogicalWidth, size.LogicalHeight, size.PixelWidth, size.PixelHeight, renderMode);
            if (result != 0)
            {
                NLogHelper.LogError(LogModuleType.UI,
                    $"[RenderControlBase] setWindowRenderSize失败 context={context} WindowId={windowId} "
                    + $"logical={size.LogicalWidth:F0}x{size.LogicalHeight:F0} "
                    + $"pixel={size.PixelWidth}x{size.PixelHeight} mode={renderMode} result={result}", null);
                return false;
            }

            NLogHelper.LogInfo(LogModuleType.UI,
                $"[RenderControlBase] setWindowRenderSize ok context={context} WindowId={windowId} "
                + $"logical={size.LogicalWidth:F0}x{size.LogicalHeight:F0} "
                + $"pixel={size.PixelWidth}x{size.PixelHeight} mode={renderMode}");
            NLogHelper.LogInfo(LogModuleType.Pipeline,
                $"[RenderDiag] setWindowRenderSize context={context} pixel={size.PixelWidth}x{size.PixelHeight} mode={renderMode}");
            return true;
        }

        #endregion

        #region 拖拽处理器

        /// <summary>
        /// 基于 GongSolutions.WPF.DragDrop 的拖拽目标处理器
        /// 将拖拽事件转发到 Qt 渲染引擎
        /// </summary>
        public class RenderDropHandler : IDropTarget
        {
            private readonly RenderControlBase _control;
            /// <summary>
            /// False until the first DragOver of a drag sends an enter event; Drop and DragLeave
            /// reset it, so the next drag starts with an enter again.
            /// </summary>
            private bool _hasEntered;

            public RenderDropHandler(RenderControlBase control)
            {
                _control = control;
            }

            /// <summary>
            /// 将 DragDropEffects 转换为 Qt DropAction (int)
            /// Copy=1, Move=2, Link=4
            /// </summary>
            private static int ConvertToDropAction(DragDropEffects effects)
            {
                // Copy, Move and Link map to bits 1, 2 and 4, so all three give 7 and None gives
                // 0; other flags such as Scroll are dropped.
                int action = 0;
                if (effects.HasFlag(DragDropEffects.Copy)) action |= 1;
                if (effects.HasFlag(DragDropEffects.Move)) action |= 2;
                if (effects.HasFlag(DragDropEffects.Link)) action |= 4;
                return action;
            }

            /// <summary>
            /// 将 Qt DropAction (int) 转换为 DragDropEffects
            /// </summary>
            private static DragDropEffects ConvertFromDropAction(int action)
            {
                // The inverse mapping: 3 becomes Copy|Move, 0 yields None, and bits above 4 are
                // ignored.
                DragDropEffects effects = DragDropEffects.None;
                if ((action & 1) != 0) effects |= DragDropEffects.Copy;
                if ((action & 2) != 0) effects |= DragDropEffects.Move;
                if ((action & 4) != 0) effects |= DragDropEffects.Link;
                return effects;
            }

            /// <summary>
            /// 从 IDropInfo 提取 MIME 数据并转换为 JSON
            /// Qt侧期望的JSON格式:
            /// {"urls": ["path1", "path2"], "html": "<html...>", "text": "..."}
            /// </summary>
            private static string ConvertDropInfoDataToMimeJson(IDropInfo dropInfo)
            {
                // Keys are added only for non-empty values, so an empty dictionary serializes to
                // {}, which is also what is returned when Data is not a WPF IDataObject.
                var mimeData = new Dictionary<string, object>();

                // GongSolutions 的 dropInfo.Data 是原始 IDataObject
                System.Windows.IDataObject dataObject = null;

                if (dropInfo.Data is System.Windows.IDataObject wpfDataObj)
                {
                    dataObject = wpfDataObj;
                }

                if (dataObject == null)
                    return JsonSerializer.Serialize(mimeData);

                // 处理文件拖拽（FileDrop格式）
                if (dataObject.GetDataPresent(DataFormats.FileDrop))
                {
                    // File paths are serialized as a JSON array under urls.
                    var files = dataObject.GetData(DataFormats.FileDrop) as string[];
                    if (files != null && files.Length > 0)
                    {
                        mimeData["urls"] = files;
                    }
                }

                // 处理文本数据（Text格式）
                if (dataObject.GetDataPresent(DataFormats.Text))
                {
                    string text = dataObject.GetData(DataFormats.Text) as string;
                    if (!string.IsNullOrEmpty(text))
                    {
                        mimeData["text"] = text;
                    }
                }

                // 处理HTML数据（Html格式）
                if (dataObject.GetDataPresent(DataFormats.Html))
                {
                    string html = dataObject.GetData(DataFormats.Html) as string;
                    if (!string.IsNullOrEmpty(html))
                    {
                        mimeData["html"] = html;
                    }
                }

                // Unicode文本
                if (dataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    string unicodeText = dataObject.GetData(DataFormats.UnicodeText) as string;
                    // Checked after Text, so when both formats hold non-empty text the Text value
                    // wins and UnicodeText serves only as a fallback.
                    if (!string.IsNullOrEmpty(unicodeText) && !mimeData.ContainsKey("text"))
                    {
                        mimeData["text"] = unicodeText;
                    }
                }

                return JsonSerializer.Serialize(mimeData);
            }

            /// <summary>
            /// Rejects the drag when no WindowId is set. The MIME JSON is rebuilt on every call.
            /// The first call after a reset sends an enter event proposing Copy|Move|Link; later
            /// calls send move events. The native return value, read as a bitmask, becomes
            /// dropInfo.Effects, which Drop later reads.
            /// </summary>
            public void DragOver(IDropInfo dropInfo)
            {
                if (string.IsNullOrEmpty(_control.WindowId))
                {
                    dropInfo.Effects = DragDropEffects.None;
                    dropInfo.NotHandled = true;
                    return;
                }

                try
                {
                    // WPF鼠标坐标 = 逻辑像素
                    System.Windows.Point pos = dropInfo.DropPosition;

                    // 转换MIME数据为Qt侧解析格式
                    string mimeJson = ConvertDropInfoDataToMimeJson(dropInfo);

                    // 拖拽经过时的坐标处理
                    if (!_hasEntered)
                    {
                        // 第一次DragOver: 等同于DragEnter (允许所有操作: Copy|Move|Link)
                        int proposed = ConvertToDropAction(DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
                        int accepted = RtPreviewDll.sendDragEnterEvent((int)pos.X, (int)pos.Y, mimeJson, proposed);
                        dropInfo.Effects = ConvertFromDropAction(accepted);
                        _hasEntered = true;

                        NLogHelper.LogInfo("[DragTrace] Target DragEnter, windowId=" + _control.WindowId
                            + $", pos=({(int)pos.X},{(int)pos.Y}), proposed={proposed}, accepted={accepted}"
                            + $", mimeLength={mimeJson.Length}");
                    }
                    else
                    {
                        // 后续DragOver: DragMove (拖拽过程中持续调用)
                        DragDropEffects proposedEffects = dropInfo.Effects;
                        // Proposes the Effects found on entry to this call; when that is None, all
                        // three actions are proposed instead.
                        if (proposedEffects == DragDropEffects.None)
                            proposedEffects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;

                        int proposed = ConvertToDropAction(proposedEffects);
                        int accepted = RtPreviewDll.sendDragMoveEvent((int)pos.X, (int)pos.Y, mimeJson, proposed);
                        dropInfo.Effects = ConvertFromDropAction(accepted);

                        NLogHelper.LogDebug("[DragTrace] Target DragMove, windowId=" + _control.WindowId
                            + $", pos=({(int)pos.X},{(int)pos.Y}), proposed={proposed}, accepted={accepted}");
                    }

                    // NotHandled false tells GongSolutions that this handler took the drag.
                    dropInfo.NotHandled = false;
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.UI, "[RenderDropHandler] DragOver异常", ex);
                    dropInfo.Effects = DragDropEffects.None;
                    dropInfo.NotHandled = true;
                }
            }

            /// <summary>
            /// Sends the drop with the effects left by the last DragOver and reports the native
            /// boolean back as the inverse of NotHandled. Every path clears _hasEntered and the
            /// control's _isDragging, so a routed DragLeave after the drop sends no second leave.
            /// </summary>
            public void Drop(IDropInfo dropInfo)
            {
                if (string.IsNullOrEmpty(_control.WindowId))
                {
                    dropInfo.NotHandled = true;
                    _hasEntered = false;
                    _control._isDragging = false;
                    return;
                }

                try
                {
                    // WPF鼠标坐标 = 逻辑像素
                    System.Windows.Point pos = dropInfo.DropPosition;

                    // 转换MIME数据为JSON（含文件路径、HTML、纯文本）
                    string mimeJson = ConvertDropInfoDataToMimeJson(dropInfo);

                    // 转换DragDropEffects为Qt DropAction
                    int dropAction = ConvertToDropAction(dropInfo.Effects);

                    // Drop 坐标处理
                    bool handled = RtPreviewDll.sendDropEvent((int)pos.X, (int)pos.Y, mimeJson, dropAction);

                    dropInfo.NotHandled = !handled;

                    NLogHelper.LogInfo("[DragTrace] Target Drop, windowId=" + _control.WindowId
                        + $", pos=({(int)pos.X},{(int)pos.Y}), dropAction={dropAction}, handled={handled}"
                        + $", mimeLength={mimeJson.Length}");

                    _hasEntered = false;
                    _control._isDragging = false;
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.UI, "[RenderDropHandler] Drop异常", ex);
                    dropInfo.NotHandled = true;
                    _hasEntered = false;
                    _control._isDragging = false;
                }
            }

            /// <summary>
            /// Ends the drag on the native side and resets _hasEntered so the next DragOver sends
            /// an enter again; with no WindowId, only the reset happens. The control's routed
            /// DragLeave may also send a leave while _isDragging is set.
            /// </summary>
            public void DragLeave(IDropInfo dropInfo)
            {
                if (string.IsNullOrEmpty(_control.WindowId))
                {
                    dropInfo.NotHandled = true;
                    _hasEntered = false;
                    return;
                }

                try
                {
                    // DragLeave 无需坐标信息，直接通知 Qt 结束拖拽
                    RtPreviewDll.sendDragLeaveEvent();
                    NLogHelper.LogInfo("[DragTrace] Target DragLeave");
                    _hasEntered = false;
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.UI, "[RenderDropHandler] DragLeave 异常", ex);
                    dropInfo.NotHandled = true;
                    _hasEntered = false;
                }
            }

            /// <summary>
            /// 拖拽动作常量（与Qt DropAction对应）
            /// Copy=1, Move=2, Link=4
            /// </summary>
            private static class DropActions
            {
                public const int None = 0;
                public const int Copy = 1;
                public const int Move = 2;
                public const int Link = 4;
            }
        }

        #endregion

        #region 辅助类型

        /// <summary>
        /// 预览渲染尺寸（逻辑尺寸、像素尺寸与DPI缩放）
        /// </summary>
        public readonly struct PreviewRenderSize
        {
            /// <summary>
            /// Logical sizes are WPF device-independent units stored as float, pixel sizes are the
            /// rounded-up device sizes that GetRenderSize derives, and the scales are the factors
            /// between the two.
            /// </summary>
            public PreviewRenderSize(float logicalWidth, float logicalHeight, int pixelWidth, int pixelHeight, double dpiScaleX, double dpiScaleY)
            {
                LogicalWidth = logicalWidth;
                LogicalHeight = logicalHeight;
                PixelWidth = pixelWidth;
                PixelHeight = pixelHeight;
                DpiScaleX = dpiScaleX;
                DpiScaleY = dpiScaleY;
            }

            public float LogicalWidth { get; }

            public float LogicalHeight { get; }

            public int PixelWidth { get; }

            public int PixelHeight { get; }

            public double DpiScaleX { get; }

            public double DpiScaleY { get; }
        }

        /// <summary>
        /// Qt光标类型常量（与Qt::CursorShape对应）
        /// </summary>
        private static class QtCursorShape
        {
            public const int ArrowCursor = 0;
            public const int UpArrowCursor = 1;
            public const int CrossCursor = 2;
            public const int WaitCursor = 3;
            public const int IBeamCursor = 4;
            public const int SizeVerCursor = 5;
            public const int SizeHorCursor = 6;
            public const int SizeBDiagCursor = 7;
            public const int SizeFDiagCursor = 8;
            public const int SizeAllCursor = 9;
            public const int BlankCursor = 10;
            public const int SplitVCursor = 11;
            public const int SplitHCursor = 12;
            public const int PointingHandCursor = 13;
            public const int ForbiddenCursor = 14;
            /// <summary>
            /// WhatsThisCursor has no case in ConvertQtCursorToWpf, so it shows as Arrow.
            /// </summary>
            public const int WhatsThisCursor = 15;
            public const int BusyCursor = 16;
        }

        #endregion
    }
}
