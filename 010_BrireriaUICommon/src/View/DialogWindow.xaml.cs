/*
 * Shows a modal dialog backed by DialogBoxViewModel that is sized to the main window or to a
 * chosen element. It is topmost only while focused and cannot be resized by its frame, because
 * every hit-test is reported as client area. A click on the grid closes it, except that a window
 * built with isFirstClose false ignores the first such click. Closing and then Closed share one
 * flag, so the cancel callback runs at most once and only when the view model reports no close
 * action.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Brireria.UI.Device.ViewModel;

namespace Brireria.UI.Common.View
{
    public partial class DialogWindow
    {
        //是否是第一次关闭
        private bool isFirstClose = true;
        /// <summary>
        /// This is set by whichever close handler runs the cancel callback first, so the other
        /// handler skips it.
        /// </summary>
        private bool cancelInvoked;
        /// <summary>
        /// Passing false makes the first grid click a no-op.
        /// </summary>
        public DialogWindow(bool isFirstClose=true)
        {
            this.InitializeComponent();
            this.isFirstClose = isFirstClose;
            this.DataContext = new DialogBoxViewModel();
            //DialogOwner关联了主窗口
            Owner = Application.Current.MainWindow!;
            //窗口大小set
            Width = Application.Current.MainWindow == null ? 1920 : Application.Current.MainWindow.ActualWidth;
            Height = Application.Current.MainWindow == null ? 1080 : Application.Current.MainWindow.ActualHeight;
            //解决打开的Dialog子窗体显示并不在父窗体中心，仍然处于默认的定位位置
            this.Activated += Dialog_Activated;
            this.Deactivated += Dialog_Deactivated;
        }

        /// <summary>
        /// 设置窗体Owner
        /// </summary>
        /// <param name="ownerWindow"></param>
        /// <param name="sizeOwner"> 获取 OwnerWindow 的宽度 在设置模式的时候，使用到设置模式专用窗体，所以单独设置尺寸</param>
        public void SetOwner(Window? ownerWindow, FrameworkElement? sizeOwner =null)
        {
            if (ownerWindow != null)
            {
                // Size may come from a different element than the owner. For example, with owner W
                // and a panel P, W owns the dialog but P's rendered width and height are used. A
                // null owner ignores sizeOwner too.
                var windownSize = sizeOwner ?? ownerWindow;
                this.Owner = ownerWindow;
                this.Width = windownSize.ActualWidth;
                this.Height = windownSize.ActualHeight;
            }
        }
       
        /// <summary>
        /// 解决打开的Dialog子窗体显示并不在父窗体中心，仍然处于默认的定位位置
        /// </summary>
        private void Dialog_Activated(object sender, EventArgs e)
        {
            // Topmost follows activation, so the dialog stays above its owner only while it has
            // focus.
            Topmost = true;
        }

        private void Dialog_Deactivated(object sender, EventArgs e)
        {
            Topmost = false;
        }

        #region 限定窗体大小变化禁止进入sinze消息，作用是禁止拉伸

        const int WM_NCHITTEST = 0x0084;
        const int HTCLIENT = 0x0001;
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The native window exists only after source initialization, which is why the hook is
            // attached here.
            HwndSource? source = PresentationSource.FromVisual(this) as HwndSource;
            source?.AddHook(WndProc);
        }

        /// <summary>
        /// Every hit-test returns HTCLIENT, so the borders never start a resize or a drag. Other
        /// messages pass through unhandled.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCHITTEST)
            {
                handled = true;
                return new IntPtr(HTCLIENT);
            }
            return IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// 窗口是否关闭
        /// </summary>
        private void GroupWindow_Closing(object sender, CancelEventArgs e)
        {
            var vm = (DialogBoxViewModel?)DataContext;
            // Closing is never cancelled here. This only reports a dismissal that the view model
            // did not record as a close action.
            if (vm != null && !vm.HasCloseAction && !cancelInvoked)
            {
                cancelInvoked = true;
                vm.CancelCallback?.Invoke();
            }
        }

        /// <summary>
        /// Closed repeats the Closing check only when Closing has not already invoked
        /// CancelCallback, so an unconfirmed close invokes it once.
        /// </summary>
        private void GroupWindow_Closed(object? sender, EventArgs? eventArgs)
        {
            var vm = (DialogBoxViewModel?)DataContext;
            // This repeats the Closing check, and the shared flag makes the second call a no-op
            // once the callback has run.
            if (vm != null && !vm.HasCloseAction && !cancelInvoked)
            {
                cancelInvoked = true;
                vm.CancelCallback?.Invoke();
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // With isFirstClose false, the first click skips Close and the reset below then lets
            // the second click close. Once the flag is true, every click closes.
            if (isFirstClose)
            {
                this.Close();
            }

            isFirstClose = true;
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) box stays null. Otherwise a
            // click anywhere on the panel flips the box.
            checkBox.IsChecked = !checkBox.IsChecked;
        }
    }
}
