/*
 * Runs the application's borderless main window. It has its own maximize that fills the monitor's
 * working area instead of using WindowState.Maximized, and a title-bar drag that restores a
 * maximized window under the cursor. Edge borders start native resizing through SC_SIZE, and the
 * minimum and maximum size are clamped to the current screen. A Win32 message hook restores the
 * window on taskbar clicks and reacts to font, theme and display changes. Results go out through
 * MessageCenter: window state changes, closing the canvas context menu, a debounced
 * activated-stable message, and immediate plus debounced display topology messages tagged with a
 * rising epoch. Handlers share state through fields: btnmax being hidden acts as the
 * custom-maximized flag, and the _lastMinimum* fields hold the bounds to restore to.
 */
using Base.MessageCenter;
using Microsoft.Web.WebView2.Wpf;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.Utils.Helper.Window;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Uitls.Models;
using Brireria.Bll.Device.Maintenance;
using Brireria.Core.Program.Helper;
using Brireria.UI.Cloud.AIAgent;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Component.Windows;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.Helper;
using Brireria.UI.Common.View;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.Program.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using Screen = System.Windows.Forms.Screen;

namespace Main
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : FocusWindow
    {
        /// <summary>
        /// Created in the constructor and also set as DataContext; later handlers reach the view
        /// model again through a pattern match on DataContext.
        /// </summary>
        private readonly MainWindowViewModel _viewModel;
        /// <summary>
        /// Minimum size as loaded from XAML, captured before any clamping, so
        /// UpdateMinSizeByCurrentScreen can always return to these values on a larger screen.
        /// </summary>
        private readonly double _defaultMinWidth;
        private readonly double _defaultMinHeight;

        /// <summary>
        /// Virtual-key code of the left mouse button, passed to GetAsyncKeyState to read the
        /// physical button state.
        /// </summary>
        private const int VkLButton = 0x01;
        /// <summary>
        /// Set when a press on the title area lands while the window is custom-maximized.
        /// Window_MouseMove turns it into a restore-and-drag once the drag threshold is passed; it
        /// is cleared on button release or on a double click.
        /// </summary>
        private bool _pendingMaximizedDragRestore;
        /// <summary>
        /// Press position relative to the window. X gives the horizontal ratio for re-placing the
        /// restored window, and Y gives the vertical offset kept under the cursor.
        /// </summary>
        private System.Windows.Point _maximizedDragStartPoint;
        /// <summary>
        /// True from the moment RestoreForDragAndContinue changes size until its queued
        /// repositioning finishes; Grid_MouseDown ignores presses during that gap.
        /// </summary>
        private bool _isRestoringForDrag;
        /// <summary>
        /// False until a full visual-tree walk starting at the window itself has recorded the
        /// original resize cursors; MainWindow_OnLoaded resets it so the walk records again.
        /// </summary>
        private bool _borderCursorsInitialized;

        // Windows消息常量
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_ACTIVATE = 0x0006;
        private const int WM_NCACTIVATE = 0x0086;
        /// <summary>
        /// SC_RESTORE and SC_MINIMIZE are compared with the WM_SYSCOMMAND wParam only after its low
        /// four bits are masked off.
        /// </summary>
        private const int SC_RESTORE = 0xF120;
        private const int SC_MINIMIZE = 0xF020;
        private const int WM_FONTCHANGE = 0x001D;
        private const int WM_SETTINGCHANGE = 0x001A;
        /// <summary>
        /// Per Win32, WM_DISPLAYCHANGE carries the new bits per pixel in wParam and the new
        /// resolution in lParam.
        /// </summary>
        private const int WM_DISPLAYCHANGE = 0x007E;
        /// <summary>
        /// Guard against re-entering HandleTaskbarClick. WndProc checks it before calling, and a
        /// WM_ACTIVATE with the inactive state clears it.
        /// </summary>
        private bool _isHandlingActivation = false; // 防止重复处理
        /// <summary>
        /// Built with a 500 ms window. HandleTaskbarClick asks it through TryAccept with the
        /// current UTC time whether a restore request may proceed, and WndProc resets it when the
        /// window is deactivated.
        /// </summary>
        private readonly Brireria.Base.Utils.Helper.ActivationRestoreGate _activationRestoreGate =
            new Brireria.Base.Utils.Helper.ActivationRestoreGate(TimeSpan.FromMilliseconds(500));
        /// <summary>
        /// Every display change restarts this 2000 ms wait, so a burst of changes yields one
        /// DisplayTopologyStable message, sent after the last one.
        /// </summary>
        private const int DisplayTopologyStableDelayMs = 2000;
        private DispatcherTimer _displayStableTimer;
        /// <summary>
        /// Source and epoch of the most recent transition, written by ScheduleDisplayTopologyStable
        /// and read when the stable timer fires.
        /// </summary>
        private string _pendingDisplayStableSource;
        private int _pendingDisplayStableEpoch;

        /// <summary>
        /// Incremented once per NotifyDisplayTopologyTransition, so a subscriber can match a
        /// DisplayTopologyChanged message with the DisplayTopologyStable message that carries the
        /// same epoch.
        /// </summary>
        private int _displayTopologyEpoch;
        /// <summary>
        /// Last resolution and color depth parsed from WM_DISPLAYCHANGE. They persist across
        /// transitions and are only logged, both at the transition and at the stable tick.
        /// </summary>
        private int _pendingDisplayChangeWidth;
        private int _pendingDisplayChangeHeight;
        private int _pendingDisplayChangeBpp;
        /// <summary>
        /// Debounce delay between activation and the MainWindowActivatedStable message.
        /// </summary>
        private const int MainWindowActivatedStableDelayMs = 250;
        /// <summary>
        /// Created lazily on the first schedule and reused afterwards; its Tick handler is attached
        /// only once.
        /// </summary>
        private DispatcherTimer _mainWindowActivatedStableTimer;

        public MainWindow()
        {
            InitializeComponent();
            // Captured right after InitializeComponent, before anything in this class changes
            // MinWidth or MinHeight.
            this._defaultMinWidth = this.MinWidth;
            this._defaultMinHeight = this.MinHeight;
            _viewModel = new MainWindowViewModel();
            DataContext = _viewModel;
            Activated += MainWindow_OnActivated;
            Deactivated += MainWindow_OnDeactivated;
        }

        /// <summary>
        /// 最小化
        /// </summary>
        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            // Setting Minimized raises Window_StateChanged, which also minimizes the other visible
            // windows.
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The window closes only when CheckCanClose agrees. ProcessHelper.KillAllProcess is
            // then called with the current process name before Close.
            if (CheckCanClose())
            {
                ProcessHelper.KillAllProcess(Process.GetCurrentProcess().ProcessName, true);
                Close();
            }
        }

        /// <summary>
        /// Asks for confirmation only while UpgradeService reports devices being upgraded;
        /// otherwise it allows closing at once.
        /// </summary>
        private bool CheckCanClose()
        {
            if (UpgradeService.Instance.HasUpgradingDevices)
            {
                DialogWindow dlg = new DialogWindow(true);
                // Stays false when the dialog is dismissed without either callback. It also stays
                // false, and no dialog appears, if the dialog's DataContext is not a
                // DialogBoxViewModel.
                bool canClose = false;
                if (dlg.DataContext is DialogBoxViewModel dataContext)
                {
                    dataContext.SetDialogType(DialogType.ConfirmOperation);
                    dataContext.TipsVisibility = Visibility.Visible;
                    dataContext.ContentTip = ResourceDictionaryManager.GetResource("MainWindow_CloseConfirmTip");
                    dataContext.Content = ResourceDictionaryManager.GetResource("MainWindow_CloseConfirmTitle");
                    dataContext.ConfirmCallback = () =>
                    {
                        canClose = true;
                    };
                    dataContext.CancelCallback = () =>
                    {
                        canClose = false;
                    };
                    // ShowDialog blocks until the dialog closes, so the callbacks have already set
                    // canClose when it is returned below.
                    dlg.ShowDialog();
                }
                return canClose;
            }
            return true;
        }

        /// <summary>
        /// 重置
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // A hidden btnmax means the window is custom-maximized, so this click restores it;
            // otherwise the click maximizes it.
            var btnMax = this.btnmax;
            if (btnMax.Visibility != Visibility.Visible)
            {
                // 还原窗口
                btnMax.Visibility = Visibility.Visible;
                btnReset.Visibility = Visibility.Collapsed;

                // State is set to Normal before the bounds are assigned, so the saved position and
                // size apply to the normal window.
                WindowState = WindowState.Normal;
                // These are the bounds saved by the last maximize, or the defaults of 1366x768 at
                // (100,100) if the window has never been maximized here.
                Left = _lastMinimumLeft;
                Top = _lastMinimumTop;
                Width = _lastMinimumWidth;
                Height = _lastMinimumHeight;

                UpdateResizeBordersCursor();
            }
            else
            {
                // 重置窗口大小
                _lastMinimumWidth = Width;
                _lastMinimumHeight = Height;
                _lastMinimumLeft = Left;
                _lastMinimumTop = Top;

                // Resizes the normal window over the working area instead of changing WindowState,
                // so the taskbar stays uncovered.
                MaximizeToWorkingArea();

                btnMax.Visibility = Visibility.Collapsed;
                btnReset.Visibility = Visibility.Visible;

                UpdateResizeBordersCursor();
            }
        }

        /// <summary>
        /// 拖动顶层窗口
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // 标题栏处于激活状态（最大化/重置）时禁止直接拖动，
            // 若用户按住拖动则先恢复小窗口并继续移动
            if (_isRestoringForDrag)
            {
                // A restore-for-drag is already in progress; a new press must not start a second
                // DragMove.
                return;
            }
            // Double clicks are left to UIElement_OnMouseLeftButtonDown, which toggles maximize
            // without starting a drag.
            if (e.LeftButton != MouseButtonState.Pressed || e.ClickCount > 1)
            {
                return;
            }

            // A custom-maximized window is not dragged at once. The press point is stored and
            // Window_MouseMove decides whether real movement follows.
            if (IsCustomMaximized())
            {
                _pendingMaximizedDragRestore = true;
                _maximizedDragStartPoint = e.GetPosition(this);
                return;
            }

            _pendingMaximizedDragRestore = false;
            // Only reached for a normal window; TryDragMove checks again that the physical button
            // is still down.
            TryDragMove();
        }

        /// <summary>
        /// Enables or disables the toolbar and the close button together.
        /// </summary>
        public void UpdateEnabledByUpgradeState(bool isEnabled)
        {
            this.toolBar.IsEnabled = isEnabled;
            this.closebtn.IsEnabled = isEnabled;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            NLogHelper.LogDebug(LogModuleType.AppFramework, $"窗口状态改变:{this.GetHashCode()}=>{WindowState}");
            // Subscribers receive the new WindowState as the message payload.
            MessageCenter.Instance.Publish(this, new MessageEventArgs("MainWindowStateChanged", WindowState));
            if (WindowState == WindowState.Minimized)
            {
                // Minimizing the main window takes every other visible application window down
                // with it.
                MinimizeAllWindows();
            }
            UpdateResizeBordersCursor();
        }

        /// <summary>
        /// 根据窗口最大化状态更新边框光标
        /// </summary>
        private void UpdateResizeBordersCursor()
        {
            // Treats both the custom maximize (btnmax hidden) and a real WPF maximize as
            // maximized.
            bool isMaximized = btnmax.Visibility != Visibility.Visible || WindowState == WindowState.Maximized;
            UpdateBorderCursorRecursive(this, isMaximized);
        }

        /// <summary>
        /// 递归更新边框光标
        /// </summary>
        private void UpdateBorderCursorRecursive(DependencyObject element, bool isMaximized)
        {
            // Walks the visual tree depth first from the given element, on every call, swapping
            // resize cursors for Arrow when maximized and back when not.
            if (element == null) return;

            if (element is Border border)
            {
                // 初始化时保存原始光标
                if (!_borderCursorsInitialized)
                {
                    // 只有边缘检测用的边框才保存原始光标
                    // 顶级边框 (SizeNS, SizeWE, SizeNWSE, SizeNESW)
                    if (border.Cursor == Cursors.SizeNS ||
                        border.Cursor == Cursors.SizeWE ||
                        border.Cursor == Cursors.SizeNWSE ||
                        border.Cursor == Cursors.SizeNESW)
                    {
                        // Only borders whose cursor is one of the four resize cursors are
                        // recorded; every other border is never added and so is never changed.
                        _originalBorderCursors[border] = border.Cursor;
                    }
                }

                // 只处理边缘检测用的边框
                if (_originalBorderCursors.ContainsKey(border))
                {
                    // Maximized windows show Arrow on the edges, so the borders do not suggest
                    // resizing.
                    if (isMaximized)
                    {
                        // 最大化时设为Arrow
                        border.Cursor = Cursors.Arrow;
                    }
                    else
                    {
                        // 非最大化时恢复原始光标
                        if (_originalBorderCursors.TryGetValue(border, out var originalCursor))
                        {
                            border.Cursor = originalCursor;
                        }
                    }
                }
            }

            // 递归处理子元素
            int childCount = VisualTreeHelper.GetChildrenCount(element);
            // Recurses into every visual child; the whole tree is visited on each call.
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                UpdateBorderCursorRecursive(child, isMaximized);
            }

            // 标记初始化完成（只在第一次调用时）
            if (!_borderCursorsInitialized && element == this)
            {
                // Only the top-level call, where element is the window itself, ends
                // initialization, and it does so after the full walk has recorded every border.
                _borderCursorsInitialized = true;
            }
        }


        /// <summary>
        /// 最小化其他窗口
        /// </summary>
        private void MinimizeAllWindows()
        {
            // Skips this window, hidden windows and windows that are already minimized.
            foreach (Window window in Application.Current.Windows)
            {
                if (window != this && window.WindowState != WindowState.Minimized && window.IsVisible)
                {
                    NLogHelper.LogDebug(LogModuleType.AppFramework, $"窗口状态改变 MinimizeAllWindows:{window.GetHashCode()}=>{window.WindowState}=>Minimized");
                    window.WindowState = WindowState.Minimized;
                }
            }
        }

        /// <summary>
        /// 鼠标移动：最大化时拖动超过阈值则还原窗口并继续拖动，否则根据边缘位置更新光标
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Handles a pending restore-for-drag first. Releasing the button cancels it; moving
            // past the system drag distance on either axis restores and continues the drag.
            if (_pendingMaximizedDragRestore)
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    _pendingMaximizedDragRestore = false;
                }
                else
                {
                    var currentPoint = e.GetPosition(this);
                    // Movement smaller than the system drag distances counts as a click and leaves
                    // the window maximized.
                    if (Math.Abs(currentPoint.X - _maximizedDragStartPoint.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(currentPoint.Y - _maximizedDragStartPoint.Y) >= SystemParameters.MinimumVerticalDragDistance)
                    {
                        _pendingMaximizedDragRestore = false;
                        // The original press X is passed so the restored window keeps the cursor
                        // at the same proportional spot.
                        RestoreForDragAndContinue(_maximizedDragStartPoint.X);
                        return;
                    }
                }
            }

            // No resize cursors while maximized, either custom or WPF.
            if (btnmax.Visibility != Visibility.Visible || WindowState == WindowState.Maximized)
            {
                Cursor = Cursors.Arrow;
                return;
            }

            var position = e.GetPosition(this);
            // Edge band of 5 DIPs. Corners are tested before sides, so a point at (3,3) gets
            // SizeNWSE rather than SizeWE or SizeNS.
            const double edge = 5;
            if (position.X <= edge && position.Y <= edge)
            {
                Cursor = Cursors.SizeNWSE;
            }
            else if (position.X >= ActualWidth - edge && position.Y <= edge)
            {
                // The top-right and bottom-left corners share the diagonal SizeNESW cursor; the
                // other two corners use SizeNWSE.
                Cursor = Cursors.SizeNESW;
            }
            else if (position.X <= edge && position.Y >= ActualHeight - edge)
            {
                Cursor = Cursors.SizeNESW;
            }
            else if (position.X >= ActualWidth - edge && position.Y >= ActualHeight - edge)
            {
                Cursor = Cursors.SizeNWSE;
            }
            else if (position.X <= edge || position.X >= ActualWidth - edge)
            {
                Cursor = Cursors.SizeWE;
            }
            else if (position.Y <= edge || position.Y >= ActualHeight - edge)
            {
                Cursor = Cursors.SizeNS;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
        }

        #region 鼠标当前位置
        /// <summary>
        /// Sequential layout that matches the Win32 POINT filled by GetCursorPos.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Sequential layout mirroring the Win32 WINDOWINFO struct; MaximizeToWorkingArea reads the
        /// border widths from it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWINFO
        {
            public uint cbSize;
            public RECT rcWindow;
            public RECT rcClient;
            public uint dwStyle;
            public uint dwExStyle;
            public uint dwWindowStatus;
            public uint cxWindowBorders;
            public uint cyWindowBorders;
            public short atomWindowType;
            public short wCreatorVersion;
        }

        /// <summary>
        /// Win32 RECT. Width and Height are computed properties with no storage, so they do not
        /// change the marshalled layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
            public int Width => Right - Left;
            public int Height => Bottom - Top;
        }

        /// <summary>
        /// Used before SC_SIZE is sent, so the system's resize loop can take the mouse from WPF.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The high bit of the result is set when the key is physically down at the time of the
        /// call.
        /// </summary>
        [DllImport("user32.dll")]
        static extern short GetAsyncKeyState(int vKey);

        [DllImport("user32.dll")]
        static extern bool GetWindowInfo(IntPtr hwnd, ref WINDOWINFO pwi);

        /// <summary>
        /// GetClientRect and GetWindowRect together give the title-bar height in GetTitleBarHeight.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        static extern bool GetCursorPos(out Point lpPoint);
        #endregion MyRegion

        #region LoadWindowState
        /// <summary>
        /// Restore bounds used by BtnReset_Click and RestoreForDragAndContinue; BtnReset_Click
        /// overwrites them each time it maximizes.
        /// </summary>
        private double _lastMinimumWidth = 1366d;
        private double _lastMinimumHeight = 768d;
        private double _lastMinimumLeft = 100d;
        private double _lastMinimumTop = 100d;
        /// <summary>
        /// Keys are the edge borders found by the first recorded walk; values are their original
        /// resize cursors.
        /// </summary>
        readonly Dictionary<Border, Cursor> _originalBorderCursors = new Dictionary<Border, Cursor>(); // 保存边缘检测边框的原始光标
        /// <summary>
        /// Source name carried in the MainWindowActivatedStable message; each schedule overwrites
        /// it, so the last caller before the tick wins.
        /// </summary>
        private string _pendingActivatedStableSource = "Activated";

        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// 通过系统菜单命令按方向调整窗口大小
        /// </summary>
        private void DragResize(WindowResizeDirection direction)
        {
            // Resizing is refused while custom-maximized, and also while WPF-maximized.
            if (btnmax.Visibility != Visibility.Visible)
            {
                return;
            }

            if (WindowState != WindowState.Maximized)
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                // Mouse capture is released first, then WM_SYSCOMMAND is sent with SC_SIZE
                // (0xF000) plus the direction's numeric value. Windows reads the added low bits as
                // the edge to resize, so the enum values must line up with those codes.
                ReleaseCapture();
                // 0xF000 = SC_SIZE
                SendMessage(hwnd, WM_SYSCOMMAND, (IntPtr)(0xF000 + (int)direction), IntPtr.Zero);
            }
        }

        /// <summary>
        /// Each of the eight edge handlers passes its own direction to DragResize, and only for the
        /// left button.
        /// </summary>
        private void Border_MouseTopButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragResize(WindowResizeDirection.Top);
            }
        }
        private void Border_MouseBottomButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragResize(WindowResizeDirection.Bottom);
            }
        }
        private void Border_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragResize(WindowResizeDirection.Right);
            }
        }
        private void Border_MouseLeftTopButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragResize(WindowResizeDirection.TopLeft);
            }
        }
        private void Border_MouseRightTopButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragResize(WindowResizeDirection.TopRight);
            }
        }
        private void Border_MouseLeftBottomButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragResize(WindowResizeDirection.BottomLeft);
            }
        }
        private void Border_MouseRightBottomButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragResize(WindowResizeDirection.BottomRight);
            }
        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragResize(WindowResizeDirection.Left);
            }
        }

        /// <summary>
        /// 窗口最大化，工作区 = 不遮挡任务栏
        /// </summary>
        public void MaximizeToWorkingArea()
        {

            // Converts the monitor working area from device pixels to WPF units and places the
            // window over it, less the frame sizes reported by Win32.
            var window = Window.GetWindow(this);
            var wih = new WindowInteropHelper(window);
            IntPtr hwnd = wih.Handle;

            // The working area comes from the screen under the cursor or the screen holding the
            // window, as chosen by WindowWorkingAreaResolver.
            System.Drawing.Rectangle rect = ResolveCurrentWorkingArea(hwnd);

            var source = PresentationSource.FromVisual(window);
            double scaleX = 96;
            double scaleY = 96;

            if (source?.CompositionTarget != null)
            {
                // M11 and M22 are the device scale factors. At 150% scaling M11 is 1.5, so scaleX
                // is 144 and dividing device pixels by scaleX/96 = 1.5 gives DIPs.
                scaleX = 96 * source.CompositionTarget.TransformToDevice.M11;
                scaleY = 96 * source.CompositionTarget.TransformToDevice.M22;
            }

            WINDOWINFO pwi = new WINDOWINFO();
            pwi.cbSize = (uint)Marshal.SizeOf(typeof(WINDOWINFO));
            // cbSize must hold the struct size before GetWindowInfo fills the struct.
            GetWindowInfo(hwnd, ref pwi);

            // Twice the vertical border width is subtracted from the width.
            int deltaWidth = (int)(pwi.cxWindowBorders) * 2;//需要向右侧移动
            // One horizontal border plus the outer-minus-client height difference is subtracted
            // from the height.
            int deltaHeight = (int)(pwi.cyWindowBorders) + GetTitleBarHeight(hwnd);//需要向上侧移动


            // 使用工作区域而不是整个屏幕区域，避免被任务栏遮挡
            window.Left = rect.Left / (scaleX / 96);
            // Example at 150% with a 1920x1040 working area at (0,0), a border of 1 and a height
            // difference of 8: Left 0, Top 0, Width (1920-2)/1.5 ≈ 1278.7 and Height (1040-9)/1.5
            // = 687.3.
            window.Top = rect.Top / (scaleY / 96);

            // Both sizes have a floor of 100 DIPs.
            window.Width = Math.Max(100, (rect.Width - deltaWidth) / (scaleX / 96));
            window.Height = Math.Max(100, (rect.Height - deltaHeight) / (scaleY / 96));


        }
        /// <summary>
        /// Passes WindowWorkingAreaResolver two sources: the working area of the screen under the
        /// cursor and that of the screen holding this window's handle.
        /// </summary>
        private static System.Drawing.Rectangle ResolveCurrentWorkingArea(IntPtr hwnd)
        {
            return WindowWorkingAreaResolver.ResolveWorkingArea(
                () => System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position).WorkingArea,
                () => System.Windows.Forms.Screen.FromHandle(hwnd).WorkingArea);
        }
        #endregion

        /// <summary>
        /// The same maximized test as UpdateResizeBordersCursor and Window_MouseMove.
        /// </summary>
        private bool IsCustomMaximized()
        {
            return btnmax.Visibility != Visibility.Visible || WindowState == WindowState.Maximized;
        }

        private void TryDragMove()
        {
            // DragMove needs the left button to be down. The physical state is checked because the
            // button may have been released since the WPF event was raised.
            if (!IsPhysicalLeftButtonPressed())
            {
                return;
            }

            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                // A DragMove failure is only logged, so a bad drag never escapes the mouse
                // handler.
                NLogHelper.LogError(LogModuleType.AppFramework, "TryDragMove 异常", ex);
            }
        }

        /// <summary>
        /// 0x8000 masks the high bit, which is the key-down flag of GetAsyncKeyState.
        /// </summary>
        private static bool IsPhysicalLeftButtonPressed()
        {
            return (GetAsyncKeyState(VkLButton) & 0x8000) != 0;
        }

        /// <summary>
        /// Switches a custom-maximized window back to normal size, then on a later dispatcher pass
        /// moves it under the cursor and continues the drag.
        /// </summary>
        private void RestoreForDragAndContinue(double dragStartX)
        {
            // Without a usable width or saved size the ratio cannot be computed, so a plain drag
            // is attempted instead.
            if (ActualWidth <= 0 || _lastMinimumWidth <= 0 || _lastMinimumHeight <= 0)
            {
                TryDragMove();
                return;
            }

            // Example: a press at X=960 in a 1920-wide window gives a ratio of 0.5. The restored
            // 1366-wide window is then placed with its left edge 683 DIPs left of the cursor.
            // Values are clamped to 0..1.
            double ratioX = dragStartX / ActualWidth;
            ratioX = Math.Max(0, Math.Min(1, ratioX));

            // UI切换
            btnmax.Visibility = Visibility.Visible;
            btnReset.Visibility = Visibility.Collapsed;

            // State and size change now; the position is set in the queued callback after the new
            // size is in effect.
            WindowState = WindowState.Normal;
            Width = _lastMinimumWidth;
            Height = _lastMinimumHeight;

            _isRestoringForDrag = true;

            // Queued at Input priority so the state and size changes are processed before the
            // position is computed from the live cursor.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // WPF 设备无关单位坐标
                    var pDevice = System.Windows.Forms.Cursor.Position;
                    var source = PresentationSource.FromVisual(this);
                    // Without a composition target there is no device transform, so the saved
                    // position is used instead.
                    if (source?.CompositionTarget == null)
                    {
                        Left = _lastMinimumLeft;
                        Top = _lastMinimumTop;
                        TryDragMove();
                        return;
                    }

                    var fromDevice = source.CompositionTarget.TransformFromDevice;
                    // The cursor in DIPs; x below puts the cursor at ratioX of the window's width.
                    var pWpf = fromDevice.Transform(new System.Windows.Point(pDevice.X, pDevice.Y));

                    // 让窗口刚好在鼠标下方
                    double x = pWpf.X - (Width * ratioX);

                    // 工作区（转换为 WPF 单位）
                    var workingAreaDevice = ResolveCurrentWorkingArea(new WindowInteropHelper(this).Handle);
                    // Both corners of the working area are converted to DIPs with the same
                    // transform as the cursor.
                    var wa = fromDevice.Transform(new System.Windows.Point(workingAreaDevice.Left, workingAreaDevice.Top));
                    var wa_rt = fromDevice.Transform(new System.Windows.Point(workingAreaDevice.Right, workingAreaDevice.Bottom));

                    double minX = wa.X;
                    // Keeps the right edge inside the working area. Math.Max keeps maxX no smaller
                    // than minX when the window is wider than the area.
                    double maxX = Math.Max(minX, wa_rt.X - Width);

                    double minY = wa.Y;
                    // Keeps the top at least 60 DIPs above the bottom of the working area, so part
                    // of the title area stays reachable.
                    double maxY = Math.Max(minY, wa_rt.Y - 60);

                    // Keeps the grabbed point at the same height below the window top as it was at
                    // the press.
                    double dragOffsetY = Math.Max(0, _maximizedDragStartPoint.Y);
                    double y = pWpf.Y - dragOffsetY;
                    Left = Math.Max(minX, Math.Min(maxX, x));
                    Top = Math.Max(minY, Math.Min(maxY, y));

                    UpdateResizeBordersCursor();
                    // The button is still held, so DragMove carries the drag on from the new
                    // position.
                    TryDragMove();       
                }
                finally
                {
                    // Cleared in finally, so Grid_MouseDown stops ignoring presses even if the
                    // repositioning throws.
                    _isRestoringForDrag = false;
                }

            }), System.Windows.Threading.DispatcherPriority.Input);
        }
        /// <summary>
        /// Outer height minus client height, which covers the caption and the top and bottom frame.
        /// </summary>
        private int GetTitleBarHeight(IntPtr hwnd)
        {
            GetClientRect(hwnd, out var clientRect);
            GetWindowRect(hwnd, out var windowRect);
            return windowRect.Height - clientRect.Height; // 标题栏高度
        }

        /// <summary>
        /// Sizes the window to about 98% of the working area, centers it, and raises MinWidth and
        /// MinHeight to that same size.
        /// </summary>
        private void MaximizeToWorkingAreaSafe()
        {
            try
            {
                var wih = new WindowInteropHelper(this);
                var screen = Screen.FromHandle(wih.Handle);
                var workingArea = screen.WorkingArea;

                var source = PresentationSource.FromVisual(this);
                double scaleX = 96;
                double scaleY = 96;

                if (source?.CompositionTarget != null)
                {
                    scaleX = 96 * source.CompositionTarget.TransformToDevice.M11;
                    scaleY = 96 * source.CompositionTarget.TransformToDevice.M22;
                }

                // 计算工作区大小（WPF单位）
                double workingWidth = workingArea.Width / (scaleX / 96.0);
                double workingHeight = workingArea.Height / (scaleY / 96.0);
                double workingLeft = workingArea.Left / (scaleX / 96.0);
                double workingTop = workingArea.Top / (scaleY / 96.0);

                // 计算最大尺寸（留出安全边距）
                double maxWidth = Math.Min(workingWidth * 0.98, workingWidth - 30);
                // The smaller of 98% and full-minus-30 is used. For a 1280-DIP width that is
                // min(1254.4, 1250) = 1250.
                double maxHeight = Math.Min(workingHeight * 0.98, workingHeight - 30);

                // 确保最小尺寸
                double minWindowWidth = Math.Max(800, maxWidth);
                // Floors of 800x600. On a 700-DIP-wide area maxWidth is 670, so the width becomes
                // 800 and centerLeft is -50.
                double minWindowHeight = Math.Max(600, maxHeight);

                // 计算居中位置
                double centerLeft = (workingWidth - minWindowWidth) / 2;
                double centerTop = (workingHeight - minWindowHeight) / 2;

                // 设置窗口位置和大小（居中）
                Left = workingLeft + centerLeft;
                Top = workingTop + centerTop;
                // Minimums equal the new size until the next UpdateMinSizeByCurrentScreen call
                // replaces them with the clamped defaults.
                MinWidth = minWindowWidth;
                MinHeight = minWindowHeight;
                Width = minWindowWidth;
                Height = minWindowHeight;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.AppFramework, "MaximizeToWorkingAreaSafe 异常", ex);
            }

        }
        /// <summary>
        /// Forces a layout pass on the clicked element and its menu ancestors, then lets the view
        /// model run its help action.
        /// </summary>
        private void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                ForceRefreshMenuLayout(element);
            }

            if (DataContext is MainWindowViewModel vm)
            {
                vm.OnHelpAction();
            }
        }

        /// <summary>
        /// 帮助菜单项展开时动态调整子项菜单宽度为帮助菜单项的宽度
        /// </summary>
        private void HelpMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem helpMenuItem)) return;
            // Deferred to Loaded priority so the submenu items exist and are laid out before they
            // are measured.
            Dispatcher.BeginInvoke(new Action(() => RefreshHelpMenuItemsWidth(helpMenuItem)),
                System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Works in three passes: reset every item width to auto, measure each one to find the
        /// widest (with MinWidth as a floor), then give all items that rounded width.
        /// </summary>
        private static void RefreshHelpMenuItemsWidth(MenuItem helpMenuItem)
        {
            // 先重置子项宽度为自动，避免上次设置的 Width 影响本次测量
            foreach (var child in helpMenuItem.Items)
            {
                if (child is MenuItem childMenuItem)
                {
                    // NaN means automatic width, so a width left over from the last opening does
                    // not limit this measurement.
                    childMenuItem.Width = double.NaN;
                    childMenuItem.InvalidateMeasure();
                    childMenuItem.InvalidateArrange();
                }
            }
            helpMenuItem.UpdateLayout();

            // 外部获取帮助菜单项宽度，如果其单个项过窄，则使用菜单项MinWidth
            double helpMenuWidth = 0;
            foreach (var child in helpMenuItem.Items)
            {
                if (child is MenuItem childMenuItem)
                {
                    // Measuring with unbounded space gives each item's natural width.
                    childMenuItem.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    double itemWidth = childMenuItem.DesiredSize.Width;
                    if (itemWidth < childMenuItem.MinWidth)
                    {
                        itemWidth = childMenuItem.MinWidth;
                    }
                    if (itemWidth > helpMenuWidth)
                    {
                        helpMenuWidth = itemWidth;
                    }
                }
            }

            // No MenuItem children, or all of zero width: nothing to align.
            if (helpMenuWidth <= 0) return;
            // Example: natural widths of 92.3 and 118.6 with MinWidth 100 give 100 and 118.6,
            // rounded up to 119 for every item.
            helpMenuWidth = Math.Ceiling(helpMenuWidth);

            // 将子菜单项宽度设置为帮助菜单项宽度
            foreach (var child in helpMenuItem.Items)
            {
                if (child is MenuItem childMenuItem)
                {
                    childMenuItem.Width = helpMenuWidth;
                }
            }
        }
        /// <summary>
        /// Invalidates and updates layout on the element, then on the nearest MenuItem ancestor and
        /// the nearest Menu ancestor, each only if the lookup finds one.
        /// </summary>
        private static void ForceRefreshMenuLayout(FrameworkElement element)
        {
            // 刷新当前元素布局
            element.InvalidateMeasure();
            element.InvalidateArrange();
            element.InvalidateVisual();
            element.UpdateLayout();

            // 向上查找父级 MenuItem / Menu 并刷新布局
            var parentMenuItem = FindVisualAncestor<MenuItem>(element);
            if (parentMenuItem != null)
            {
                parentMenuItem.InvalidateMeasure();
                parentMenuItem.InvalidateArrange();
                parentMenuItem.InvalidateVisual();
                parentMenuItem.UpdateLayout();
            }

            var parentMenu = FindVisualAncestor<Menu>(element);
            if (parentMenu != null)
            {
                parentMenu.InvalidateMeasure();
                parentMenu.InvalidateArrange();
                parentMenu.InvalidateVisual();
                parentMenu.UpdateLayout();
            }
        }

        #region 关闭画布右键菜单

        /// <summary>
        /// 主窗口预览鼠标左键按下时，关闭画布右键菜单
        /// </summary>
        private void MainWindow_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only left presses close the canvas context menu, and only when the press lands
            // outside every RenderControlBase.
            if (e.ChangedButton != MouseButton.Left) return;

            // 点击在渲染控件（画布/行控件）内，不触发关闭
            if (DependencyObjectHelper.HasAncestorOrSelf<RenderControlBase>(e.OriginalSource as DependencyObject))
            {
                return;
            }

            // 非渲染控件区域，关闭画布右键菜单
            PublishCloseCanvasRightMenu();
        }

        /// <summary>
        /// 主窗口激活时，延迟发布窗口激活稳定消息
        /// </summary>
        private void MainWindow_OnActivated(object sender, EventArgs e)
        {
            // Every activation restarts the 250 ms debounce.
            ScheduleMainWindowActivatedStable("Activated");
        }

        private void MainWindow_OnDeactivated(object sender, EventArgs e)
        {
            // Stopping the timer keeps a pending activated-stable message from firing after focus
            // is lost.
            _mainWindowActivatedStableTimer?.Stop();
            PublishCloseCanvasRightMenu();
        }

        /// <summary>
        /// 发布关闭画布右键菜单消息
        /// </summary>
        private void PublishCloseCanvasRightMenu()
        {
            // Subscribers match on the message name string.
            MessageCenter.Instance.Publish(this, new MessageEventArgs("CloseCanvasRightMenu"));
        }

        /// <summary>
        /// 双击最大化，并且拖动时变成最小窗口
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click toggles maximize through BtnReset_Click and drops any pending drag
            // restore from the first press.
            if (e.ClickCount == 2)
            {
                _pendingMaximizedDragRestore = false;
                BtnReset_Click(sender, e);
            }
        }
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Order matters: the size is clamped, the AI web-view host registered, the router
            // bound to frameMainPage, the view model event subscribed and OnLoaded called, and
            // then the border cursors re-recorded.
            NLogHelper.LogDebug("[StartupTiming] MainWindow.Loaded.Begin");
            AdjustWindowSizeToScreen();
            AiAgentWebViewWarmupService.RegisterHost(AiWarmupWebViewHost);
            RouterManager.Instance.InitMainRouter(frameMainPage);
            if (DataContext is MainWindowViewModel vm)
            {
                vm.OnActivateWindow += HandleShortUrl;
                NLogHelper.LogDebug("[StartupTiming] MainWindow.Loaded.ViewModelOnLoaded.Begin");
                vm.OnLoaded();
                NLogHelper.LogDebug("[StartupTiming] MainWindow.Loaded.ViewModelOnLoaded.End");
            }
            // Forces the next walk to record the edge borders again now that the visual tree is
            // fully built.
            _borderCursorsInitialized = false; // 重置初始化标志
            UpdateResizeBordersCursor();
            NLogHelper.LogDebug("[StartupTiming] MainWindow.Loaded.End");
        }

        /// <summary>
        /// 处理短链 URL 事件，激活主窗口
        /// </summary>
        private void HandleShortUrl()
        {
            // Raised through the view model's OnActivateWindow event. It restores a minimized
            // window and brings it forward; failures are only logged.
            try
            {
                // 激活窗口
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Show();
                Activate();
                // Setting Topmost true then false raises the window above others without leaving
                // it always-on-top.
                this.Topmost = true;
                this.Topmost = false;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.ShortUrl, "处理短链 URL 异常", ex);
            }
        }

        /// <summary>
        /// Wraps the size clamp so a failure during Loaded is only logged.
        /// </summary>
        private void AdjustWindowSizeToScreen()
        {
            try
            {
                UpdateMinSizeByCurrentScreen();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.AppFramework, "AdjustWindowSizeToScreen 异常", ex);
            }
        }

        /// <summary>
        /// Sets MinWidth and MinHeight to the XAML defaults, but never larger than the current
        /// screen's working area in DIPs, and caps MaxWidth and MaxHeight to that area when it is
        /// smaller.
        /// </summary>
        private void UpdateMinSizeByCurrentScreen()
        {
            var windowInteropHelper = new WindowInteropHelper(this);
            IntPtr hwnd = windowInteropHelper.Handle;
            if (hwnd == IntPtr.Zero)
            {
                // No window handle yet, so the call is queued again at Loaded priority.
                Dispatcher.BeginInvoke(new Action(UpdateMinSizeByCurrentScreen), System.Windows.Threading.DispatcherPriority.Loaded);
                return;
            }

            try
            {
                // 使用工作区域（排除任务栏）
                var screen = Screen.FromHandle(hwnd);
                var workingArea = screen.WorkingArea;

                // 转换为 WPF 单位，按工作区可用尺寸限制默认最小值
                var source = PresentationSource.FromVisual(this);
                double scaleX = 96;
                double scaleY = 96;

                if (source?.CompositionTarget != null)
                {
                    scaleX = 96 * source.CompositionTarget.TransformToDevice.M11;
                    scaleY = 96 * source.CompositionTarget.TransformToDevice.M22;
                }

                double availableWidth = workingArea.Width / (scaleX / 96.0);
                double availableHeight = workingArea.Height / (scaleY / 96.0);

                // 实际最小值按工作区可用尺寸夹紧，避免 MinWidth 大于 MaxWidth 导致窗口消失
                double effectiveMinWidth = _defaultMinWidth;
                double effectiveMinHeight = _defaultMinHeight;

                // 恢复为默认上限（Double.PositiveInfinity）
                this.MaxWidth = double.PositiveInfinity;
                this.MaxHeight = double.PositiveInfinity;

                // Example at 100% scaling: with a working area 1024 wide and a larger default
                // minimum, MinWidth and MaxWidth both become 1024, which pins the width.
                if (availableWidth < _defaultMinWidth)
                {
                    effectiveMinWidth = availableWidth;
                    this.MaxWidth = availableWidth;
                }
                if (availableHeight < _defaultMinHeight)
                {
                    effectiveMinHeight = availableHeight;
                    this.MaxHeight = availableHeight;
                }

                // 设置窗口限制
                this.MinWidth = effectiveMinWidth;
                this.MinHeight = effectiveMinHeight;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.AppFramework, "UpdateMinSizeByCurrentScreen 异常", ex);
            }
        }
        private void MainWindow_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Undoes what MainWindow_OnLoaded set up: the host registration, the router and the
            // view model subscription.
            AiAgentWebViewWarmupService.UnregisterHost(AiWarmupWebViewHost);
            RouterManager.Instance.ResetMainRouter();
            if (DataContext is MainWindowViewModel vm)
            {
                vm.OnActivateWindow -= HandleShortUrl;
                vm.OnUnLoad();
            }
        }

        // 挂接WndProc处理任务栏图标点击
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The hook can only be added once the HWND exists, which is the case in
            // OnSourceInitialized.
            base.OnSourceInitialized(e);
            var source = PresentationSource.FromVisual(this) as HwndSource;
            source?.AddHook(WndProc);
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            // Runs on every move, so dragging onto a monitor of a different size re-clamps the
            // limits.
            UpdateMinSizeByCurrentScreen();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Also re-clamps after every size change.
            UpdateMinSizeByCurrentScreen();
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_SYSCOMMAND:
                    // The low four bits of a WM_SYSCOMMAND wParam are masked off before SC_*
                    // values are compared.
                    int cmd = wParam.ToInt32() & 0xfff0;
                    if (cmd == SC_RESTORE)
                    {
                        HandleTaskbarClick("WM_SYSCOMMAND_RESTORE");
                        // handled stays false, so the default restore still runs after the
                        // window's own handling.
                        handled = false;
                    }
                    else if (cmd == SC_MINIMIZE)
                    {
                        handled = false;
                    }
                    break;

                case WM_ACTIVATE:
                    // The low word is the activation state: 0 inactive, 1 active, 2 activated by a
                    // click.
                    int activateState = wParam.ToInt32() & 0xffff;
                    // Deactivation clears the re-entry flag and the gate, so the next activation
                    // can restore again.
                    if (activateState == 0)
                    {
                        _isHandlingActivation = false;
                        _activationRestoreGate.Reset();
                    }
                    else if (activateState == 1 || activateState == 2)
                    {
                        // Activating a minimized window counts as a taskbar restore.
                        if (WindowState == WindowState.Minimized && !_isHandlingActivation)
                        {
                            HandleTaskbarClick("WM_ACTIVATE");
                        }
                    }
                    break;

                case WM_NCACTIVATE:
                    // A nonzero wParam means the non-client area is drawn as active.
                    if (wParam != IntPtr.Zero && WindowState == WindowState.Minimized && !_isHandlingActivation)
                    {
                        HandleTaskbarClick("WM_NCACTIVATE");
                    }
                    break;

                // The font list refresh runs on the thread pool and is not awaited by the message
                // loop.
                case WM_FONTCHANGE:
                    // 系统字体发生变化
                    Task.Run(async () => await CustomFontManager.Instance.RefreshInstalledFonts());
                    break;
                case WM_SETTINGCHANGE:
                    // lParam is passed on to SystemThemeHelper for theme detection.
                    SystemThemeHelper.NotifyThemeChangeMessageReceived(lParam); // 实现主题切换
                    break;
                case WM_DISPLAYCHANGE:
                    // wParam and lParam are passed on so the new resolution and color depth can be
                    // parsed.
                    NotifyDisplayTopologyTransition(nameof(WM_DISPLAYCHANGE), wParam, lParam);
                    break;
            }
            // handled is never set true, so every message also reaches default processing.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 处理任务栏图标点击恢复窗口
        /// </summary>
        private void HandleTaskbarClick(string messageSource)
        {
            // WndProc can route several messages here for one click; the flag and the gate drop
            // the extras.
            if (_isHandlingActivation)
            {
                return;
            }

            // The gate may refuse a request that follows another too closely; the refused request
            // is only logged.
            if (!_activationRestoreGate.TryAccept(DateTime.UtcNow))
            {
                NLogHelper.LogDebug(LogModuleType.AppFramework, $"忽略重复任务栏恢复消息({messageSource}),窗口状态:{WindowState}");
                return;
            }

            _isHandlingActivation = true;

            try
            {
                // Logs the current bounds, then HandleApplicationActivation queues the actual
                // restore on the dispatcher.
                NLogHelper.LogDebug(LogModuleType.AppFramework, $"检测到任务栏图标点击({messageSource}),恢复窗口,窗口状态:{WindowState}=>Normal\n" +
                    $"Visibility:{Visibility} Top:{Top} Left:{Left} Width:{ActualWidth} Height:{ActualHeight}");

                // 在UI线程中处理窗口恢复
                HandleApplicationActivation();
            }
            finally
            {
                // Cleared as soon as queuing returns; the queued restore runs afterwards.
                _isHandlingActivation = false;
            }
        }

        /// <summary>
        /// Hidden or minimized windows are not scheduled. Each call stores the source and restarts
        /// the timer.
        /// </summary>
        private void ScheduleMainWindowActivatedStable(string source)
        {
            if (!IsVisible || WindowState == WindowState.Minimized)
            {
                return;
            }

            _pendingActivatedStableSource = source;
            if (_mainWindowActivatedStableTimer == null)
            {
                _mainWindowActivatedStableTimer = new DispatcherTimer(DispatcherPriority.Background)
                {
                    Interval = TimeSpan.FromMilliseconds(MainWindowActivatedStableDelayMs)
                };
                _mainWindowActivatedStableTimer.Tick += OnMainWindowActivatedStableTimerTick;
            }

            // Stop then Start restarts the interval. Example: activations at 0, 100 and 200 ms
            // produce a single tick near 450 ms carrying the last source.
            _mainWindowActivatedStableTimer.Stop();
            _mainWindowActivatedStableTimer.Start();
            NLogHelper.LogDebug(LogModuleType.AppFramework, $"[MainWindowActivation] stable schedule source={source} delayMs={MainWindowActivatedStableDelayMs} state={WindowState} active={IsActive}");
        }

        private void OnMainWindowActivatedStableTimerTick(object sender, EventArgs e)
        {
            _mainWindowActivatedStableTimer?.Stop();
            // The state is checked again at tick time, since the window may have been hidden,
            // minimized or deactivated during the wait.
            if (!IsVisible || WindowState == WindowState.Minimized || !IsActive)
            {
                NLogHelper.LogDebug(LogModuleType.AppFramework, $"[MainWindowActivation] stable skip source={_pendingActivatedStableSource} reason=windowNotInteractive state={WindowState} active={IsActive} visible={IsVisible}");
                return;
            }

            NLogHelper.LogInfo(LogModuleType.AppFramework, $"[MainWindowActivation] stable source={_pendingActivatedStableSource} state={WindowState} active={IsActive}");
            // The payload is the source string of the most recent schedule.
            MessageCenter.Instance.Publish(
                this,
                new MessageEventArgs("MainWindowActivatedStable", _pendingActivatedStableSource));
        }

        /// <summary>
        /// Publishes DisplayTopologyChanged at once, then schedules the debounced
        /// DisplayTopologyStable message with the same epoch.
        /// </summary>
        private void NotifyDisplayTopologyTransition(string source, IntPtr wParam = default, IntPtr lParam = default)
        {
            // Only WM_DISPLAYCHANGE updates the stored resolution; other sources log the previous
            // values.
            if (source == nameof(WM_DISPLAYCHANGE))
            {
                var metrics = Brireria.Base.Utils.Models.DisplayTopologyMetrics.FromWin32Params(wParam, lParam);
                _pendingDisplayChangeWidth = metrics.Width;
                _pendingDisplayChangeHeight = metrics.Height;
                _pendingDisplayChangeBpp = metrics.BitsPerPixel;
            }

            _displayTopologyEpoch++;
            int epoch = _displayTopologyEpoch;
            NLogHelper.LogInfo(LogModuleType.AppFramework,
                $"[DisplayTopology] transition source={source} epoch={epoch} res={_pendingDisplayChangeWidth}x{_pendingDisplayChangeHeight}@{_pendingDisplayChangeBpp}bpp " +
                $"monitorCount={System.Windows.Forms.SystemInformation.MonitorCount} windowState={WindowState}");

            // Published at DataBind priority, with the source and epoch as payload.
            MessageCenter.Instance.Publish(this,
                new MessageEventArgs("DisplayTopologyChanged",
                    new Brireria.Base.Utils.Models.DisplayTopologyPayload(source, epoch)),
                System.Windows.Threading.DispatcherPriority.DataBind);
            ScheduleDisplayTopologyStable(source, epoch);
        }

        private void ScheduleDisplayTopologyStable(string source, int epoch)
        {
            _pendingDisplayStableSource = source;
            _pendingDisplayStableEpoch = epoch;

            if (_displayStableTimer == null)
            {
                _displayStableTimer = new DispatcherTimer(DispatcherPriority.Background)
                {
                    Interval = TimeSpan.FromMilliseconds(DisplayTopologyStableDelayMs)
                };
                _displayStableTimer.Tick += OnDisplayTopologyStableTimerTick;
            }

            // Restarts the 2000 ms wait, so only the last of a burst of changes reaches the tick.
            _displayStableTimer.Stop();
            _displayStableTimer.Start();
            NLogHelper.LogDebug(LogModuleType.AppFramework,
                $"[DisplayTopology] stable schedule source={source} epoch={epoch} delayMs={DisplayTopologyStableDelayMs}");
        }

        private void OnDisplayTopologyStableTimerTick(object sender, EventArgs e)
        {
            _displayStableTimer?.Stop();
            // Uses "unknown" if no source is pending, then clears it after reading.
            string source = _pendingDisplayStableSource ?? "unknown";
            int epoch = _pendingDisplayStableEpoch;
            _pendingDisplayStableSource = null;
            NLogHelper.LogInfo(LogModuleType.AppFramework,
                $"[DisplayTopology] stable source={source} epoch={epoch} res={_pendingDisplayChangeWidth}x{_pendingDisplayChangeHeight}@{_pendingDisplayChangeBpp}bpp " +
                $"primaryScreen={System.Windows.SystemParameters.PrimaryScreenWidth:0}x{System.Windows.SystemParameters.PrimaryScreenHeight:0} " +
                $"monitorCount={System.Windows.Forms.SystemInformation.MonitorCount} workArea={System.Windows.SystemParameters.WorkArea}");

            // Published at Normal priority, with the epoch of the last transition before the wait
            // ran out.
            MessageCenter.Instance.Publish(this,
                new MessageEventArgs("DisplayTopologyStable",
                    new Brireria.Base.Utils.Models.DisplayTopologyPayload(source, epoch)),
                System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Queues the restore at Normal priority: make visible, un-minimize, show, activate and
        /// bring to front, then schedule the activated-stable message.
        /// </summary>
        private void HandleApplicationActivation()
        {
            // 确保在UI线程执行
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // 恢复窗口可见性
                    if (Visibility != Visibility.Visible)
                    {
                        // Visibility is restored before the state change, so the window is shown
                        // when it leaves the minimized state.
                        Visibility = Visibility.Visible;
                    }

                    // 恢复窗口状态
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }

                    // 确保窗口显示并激活
                    Show();
                    // The Topmost toggle pushes the window above others without keeping it
                    // topmost.
                    Activate();
                    this.Topmost = true;
                    this.Topmost = false;

                    // 确保窗口在前台
                    BringIntoView();
                    // Marks this restore as the activation source, so subscribers can tell it
                    // apart from a plain Activated event.
                    ScheduleMainWindowActivatedStable("HandleApplicationActivation");
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.AppFramework, "HandleApplicationActivation 异常", ex);
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        #endregion
    }
}
