/*
 * Code-behind for the LED screen configuration canvas, with rulers along its top and left edges.
 * On Loaded it hooks the window's message loop and takes the ScreenConfigMainViewMode from the
 * LEDScreenConfigViewMode in DataContext. It hands that view model the ruler panels, the canvas, a
 * position cache and the shared ScaleTransform. The zoom buttons and Extend set that transform,
 * clamp it to 25%–400%, refresh the percentage text and resize the ruler headers through SetScale.
 * Mouse-button state reaches the view model through the scroll area's events and a raw
 * left-button-up hook.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Brireria.UI.MonitorControl.ViewModel.LEDScreen;

namespace Brireria.UI.MonitorControl.View.LEDScreen
{
    /// <summary>
    ///     ScreenConfigMain.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenConfigMain
    {
        /// <summary>
        ///     缩放值-最小值(25%)
        /// </summary>
        private const double MinScale = 0.25;

        /// <summary>
        ///     缩放值-最大值(400%)
        /// </summary>
        private const double MaxScale = 4.00; //缩放值-最大值(400%)

        /// <summary>
        ///     缩放因子
        /// </summary>
        private const double ZoomFactor = 1.1;

        /// <summary>
        /// Margin in canvas units added to both canvas dimensions when Extend fits the canvas into
        /// the window.
        /// </summary>
        private const int defaultWidth = 26;
        /// <summary>
        /// Kept so that Unloaded removes the hook from the same source it was added to.
        /// </summary>
        private HwndSource hwndSource;
        /// <summary>
        /// Stays null until Loaded finds the expected DataContext, and the handlers that use VM!
        /// assume Loaded has already set it.
        /// </summary>
        public ScreenConfigMainViewMode? VM { get; set; }

        public ScreenConfigMain()
        {
            InitializeComponent();
        }

        #region 事件

        /// <summary>
        /// Each canvas event is removed before it is added, so firing Loaded more than once does
        /// not attach the same view-model handler twice.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            hwndSource?.AddHook(WndProc);
            if (DataContext is not LEDScreenConfigViewMode viewModel) return;
            VM = viewModel.MainViewMode;
            VM.StackLeft = leftStackPanel;
            VM.StackTop = topStackPanel;
            VM.CurCanvas = screenCanvas;
            VM.CurCanvas.MouseMove -= VM.Canvas_MouseMove;
            VM.CurCanvas.MouseMove += VM.Canvas_MouseMove;
            VM.CurCanvas.MouseLeave -= VM.Canvas_MouseLeave;
            VM.CurCanvas.MouseLeave += VM.Canvas_MouseLeave;
            // The cache tracks positions of elements on the canvas, and the SizeChanged handler
            // attached below refreshes every cached position whenever the canvas is resized.
            VM.PositionCache = new ControlPositionCache(screenCanvas);
            VM.CurCanvas.SizeChanged -= CurCanvas_SizeChanged;
            VM.CurCanvas.SizeChanged += CurCanvas_SizeChanged;
            VM.MainScaleTransform = scaleTransform;
            // Lets the view model refit the view when columns or rows change, passing val as an
            // upper bound on the scale and capping the result at 100%.
            VM.ColRowChangedAction = val =>
            {
                Extend(val, true);
                SetScale();
            };
        }

        private void CurCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            VM!.PositionCache.UpdateAllPositions();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (hwndSource != null) hwndSource.RemoveHook(WndProc);
        }

        /// <summary>
        /// Copies the main area's offsets to the rulers, so the top ruler follows horizontal
        /// scrolling and the left ruler follows vertical scrolling.
        /// </summary>
        private void mainScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            topScroll.ScrollToHorizontalOffset(e.HorizontalOffset);
            leftScroll.ScrollToVerticalOffset(e.VerticalOffset);
        }

        /// <summary>
        /// Marking the wheel event handled stops the left ruler from scrolling on its own and
        /// drifting out of line with the canvas.
        /// </summary>
        private void leftScroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void mainScroll_MouseDown(object sender, MouseButtonEventArgs e)
        {
            VM!.ResetPortLoadReleaseSchedule();
            VM.IsMouseDown = true;
        }

        private void mainScroll_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void mainScroll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            VM!.IsMouseDown = false;
        }

        /// <summary>
        /// Win32 message identifier for a left-button release.
        /// </summary>
        private const int WM_LBUTTONUP = 0x0202;

        /// <summary>
        /// Handles left-button releases at the window level, so releases outside mainScroll still
        /// end the mouse-down state. It returns zero and leaves handled unset, so normal message
        /// processing continues.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_LBUTTONUP)
            {
                // 检测鼠标左键抬起事件
                VM!.UndoMouseUp();
                VM.IsMouseDown = false;
                if (VM.IsSupportScreenConfig) VM.SetPortLoadPercentOnMouseRelease(); // 直接用方法
            }

            return IntPtr.Zero;
        }

        /// <summary>
        ///     放大按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            // Each step multiplies the scale by 1.1 and rounds it to two decimals. For example,
            // 1.00 becomes 1.10, then 1.21, then 1.33 from 1.331. Only ScaleX is compared against
            // the limits, which works because ScaleY is always set to the same value.
            scaleTransform.ScaleX *= ZoomFactor;
            scaleTransform.ScaleY *= ZoomFactor;
            scaleTransform.ScaleX = Math.Round(scaleTransform.ScaleX, 2);
            scaleTransform.ScaleY = Math.Round(scaleTransform.ScaleY, 2);
            if (scaleTransform.ScaleX < MinScale)
            {
                scaleTransform.ScaleX = MinScale;
                scaleTransform.ScaleY = MinScale;
            }

            if (scaleTransform.ScaleX > MaxScale)
            {
                scaleTransform.ScaleX = MaxScale;
                scaleTransform.ScaleY = MaxScale;
            }

            perTxt.Text = Math.Round(scaleTransform.ScaleX * 100, 2) + "%";
            SetScale();
        }

        /// <summary>
        ///     缩小按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            // Dividing by 1.1 and rounding mirrors zooming in, so 1.33 returns through 1.21 and
            // 1.10 to 1.00. At the lower limit, 0.25 becomes 0.23, which is clamped back to 0.25.
            scaleTransform.ScaleX /= ZoomFactor;
            scaleTransform.ScaleY /= ZoomFactor;
            scaleTransform.ScaleX = Math.Round(scaleTransform.ScaleX, 2);
            scaleTransform.ScaleY = Math.Round(scaleTransform.ScaleY, 2);
            if (scaleTransform.ScaleX < MinScale)
            {
                scaleTransform.ScaleX = MinScale;
                scaleTransform.ScaleY = MinScale;
            }

            if (scaleTransform.ScaleX > MaxScale)
            {
                scaleTransform.ScaleX = MaxScale;
                scaleTransform.ScaleY = MaxScale;
            }

            perTxt.Text = Math.Round(scaleTransform.ScaleX * 100, 2) + "%";
            SetScale();
        }

        /// <summary>
        ///     1:1大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void One2OneBtn_Click(object sender, RoutedEventArgs e)
        {
            // Resets both axes to exactly 1, so no clamping is needed.
            scaleTransform.ScaleX = 1;
            scaleTransform.ScaleY = 1;
            SetScale();
            perTxt.Text = "100%";
        }

        /// <summary>
        ///     设置标尺
        /// </summary>
        private void SetScale()
        {
            // Each header is sized as 80 units times the scale, so at 1.5 a left header is 120
            // high and a top header is 120 wide. Both loops read ScaleY, which equals ScaleX
            // everywhere in this class.
            foreach (var child in leftStackPanel.Children)
                if (child is LeftHeadControl control)
                {
                    control.Height = 80 * scaleTransform.ScaleY;
                }

            foreach (var child in topStackPanel.Children)
                if (child is TopHeadControl control)
                {
                    control.Width = 80 * scaleTransform.ScaleY;
                }
        }


        #endregion

        #region 方法

        /// <summary>
        ///     延长屏幕按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExtendButton_Click(object sender, RoutedEventArgs e)
        {
            Extend();
        }

        /// <summary>
        ///     延长屏幕
        /// </summary>
        private void Extend(double val = 0, bool isRowChanged = false)
        {
            // The grid is 8 units narrower and 48 units shorter than the space taken by the canvas
            // area.
            var maxWidth = (int)mainGrid.ActualWidth - 8; //主页面宽度
            var maxHeight = (int)mainGrid.ActualHeight - 40 - 8; //主页面高度

            // Fits the canvas plus margin into the area, taking the smaller of the two axis
            // ratios. For example, with a 1000×700 grid and a 1920×1080 canvas, the width ratio is
            // 992/1946 ≈ 0.510 and the height ratio is 652/1106 ≈ 0.590, so the scale is 0.510. If
            // the grid is not yet measured, the ratios are negative and the clamp raises the scale
            // to 0.25.
            var scaleLength = maxWidth / (double)(VM!.CanvasWidth + defaultWidth); //画布坐标到窗口缩放比例
            var scalewidth = maxHeight / (double)(VM.CanvasHeight + defaultWidth); //画布坐标到窗口缩放比例

            double scale = scaleLength > scalewidth ? scalewidth : scaleLength;
            scale = Math.Round(scale, 3);
            scaleTransform.ScaleX = scale; //设置大小
            scaleTransform.ScaleY = scale;

            if (scaleTransform.ScaleX < MinScale)
            {
                scaleTransform.ScaleX = MinScale;
                scaleTransform.ScaleY = MinScale;
            }

            if (scaleTransform.ScaleX > MaxScale)
            {
                scaleTransform.ScaleX = MaxScale;
                scaleTransform.ScaleY = MaxScale;
            }

            // A nonzero val replaces a larger fitted scale. For example, a fit of 0.51 with val
            // 0.4 gives 0.4, while val 0.6 leaves 0.51. This runs after the clamp, so val is not
            // itself limited to the clamp range.
            if (Math.Abs(val) > 0.000000001 && scaleTransform.ScaleX - val > 0.000000001)
            {
                scaleTransform.ScaleX = val;
                scaleTransform.ScaleY = val;
            }

            // When triggered by a row or column change, Extend never enlarges the view beyond
            // 100%, even if the canvas would fit larger.
            if (isRowChanged && scaleTransform.ScaleX > 1)
            {
                scaleTransform.ScaleX = 1;
                scaleTransform.ScaleY = 1;
            }

            perTxt.Text = Math.Round(scaleTransform.ScaleX * 100, 2) + "%";
            SetScale();
        }

        #endregion

        /// <summary>
        /// Undo and redo are delegated entirely to the view model.
        /// </summary>
        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            VM!.Undo();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            VM!.Redo();
        }

        /// <summary>
        /// Moves keyboard focus to the canvas before switching blank mode on, so later key input
        /// goes to the canvas rather than the checkbox.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            screenCanvas.Focus(); // 将键盘焦点设置到当前页面
            VM!.SetBlank(true);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            screenCanvas.Focus(); // 将键盘焦点设置到当前页面
            VM!.SetBlank(false);
        }

        /// <summary>
        /// Clicking the label text flips IsBlank directly instead of going through the checkbox
        /// handlers.
        /// </summary>
        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            VM!.IsBlank = !VM.IsBlank;
        }

        /// <summary>
        /// Toggles the popup named mediunpopup, and does nothing if no element with that name is
        /// found.
        /// </summary>
        private void resetBtn_Click(object sender, RoutedEventArgs e)
        {
            // 名字查找省略写法
            if (FindName("mediunpopup") is Popup popup)
            {
                popup.IsOpen = !popup.IsOpen;
            }
        }

        /// <summary>
        /// Always closes the same popup, whatever its current state.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (FindName("mediunpopup") is Popup popup)
            {
                popup.IsOpen = false;
            }
        }
    }
}
