/*
 * Shows a modal dialog backed by DialogSelectTypeViewModel that takes its owner's size and falls
 * back to 1920 by 1080 when there is no main window. It is topmost only while active. A
 * window-procedure hook reports every pointer position as client area, so the frame cannot be used
 * to resize it. Closing and then Closed both check the view model and a shared flag, so the cancel
 * callback runs at most once, and only when the view model reports no close action.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Device.ViewModel;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// DialogSelectTypeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DialogSelectTypeWindow : LifecycleWindow
    {
        public DialogSelectTypeWindow()
        {
            
            this.InitializeComponent();
            
            this.DataContext = new DialogSelectTypeViewModel();
            //DialogOwner关联了主窗口
            Owner = Application.Current.MainWindow!;
            //窗口大小set
            Width = Application.Current.MainWindow == null ? 1920 : Application.Current.MainWindow.ActualWidth;
            // Width and height are taken from the main window's rendered size, not its requested
            // size, so the dialog covers exactly what is on screen.
            Height = Application.Current.MainWindow == null ? 1080 : Application.Current.MainWindow.ActualHeight;
            //解决打开的Dialog子窗体显示并不在父窗体中心，仍然处于默认的定位位置
             this.Activated += Dialog_Activated;
             this.Deactivated += Dialog_Deactivated;
        }
                               
        /// <summary>
        /// 设置窗体Owner
        /// </summary>
        /// <param name="ownerWindow"></param>
        public void SetOwner(Window ownerWindow)
        {
            // A null owner is ignored, so the owner and size set by the constructor remain.
            if (ownerWindow != null)
            {
                this.Owner = ownerWindow;
                // ActualWidth and ActualHeight are zero until the owner has been laid out, so
                // calling this before the owner is shown gives a zero-sized dialog.
                this.Width = ownerWindow.ActualWidth;
                this.Height = ownerWindow.ActualHeight;
            }
        }

        /// <summary>
        /// 解决打开的Dialog子窗体显示并不在父窗体中心，仍然处于默认的定位位置
        /// </summary>
        private void Dialog_Activated(object sender, EventArgs e)
        {
            // Topmost is switched on and off with activation, so the dialog stays above its owner
            // while focused without covering other applications after it loses focus.
            Topmost = true;
        }

        private void Dialog_Deactivated(object sender, EventArgs e)
        {
            Topmost = false;
        }


        #region 限定窗体大小变化禁止进入sinze消息，作用是禁止拉伸

        /// <summary>
        /// These are the Win32 hit-test message and the result that means client area.
        /// </summary>
        const int WM_NCHITTEST = 0x0084;
        const int HTCLIENT = 0x0001;
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The native handle exists only from this point, so the hook cannot be added earlier.
            // If the source is not an HwndSource, no hook is added and resizing is not blocked.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source?.AddHook(WndProc);
        }

        /// <summary>
        /// Answering HTCLIENT for every hit-test means edges and caption never act as resize or
        /// drag zones. All other messages are left unhandled.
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
        /// This flag is shared by Closing and Closed so that one close cannot invoke the cancel
        /// callback twice.
        /// </summary>
        private bool _cancelInvoked;

        /// <summary>
        /// 窗口是否关闭
        /// </summary>
        private void GroupWindow_Closing(object sender, CancelEventArgs e)
        {
            var vm = (DialogSelectTypeViewModel?)DataContext;
            // Closing never sets e.Cancel, so the window always closes. This only reports the
            // cancel when the view model has no close action.
            if (vm != null && !vm.HasCloseAction && !_cancelInvoked)
            {
                _cancelInvoked = true;
                vm.CancelCallback?.Invoke();
            }
        }

        /// <summary>
        /// Closing may have already invoked CancelCallback under the same condition, so the callback
        /// runs here only if it has not run yet.
        /// </summary>
        private void GroupWindow_Closed(object sender, EventArgs eventArgs)
        {
            // This is a second chance for the cancel callback if the close skipped the Closing
            // branch. The flag prevents a repeat.
            var vm = (DialogSelectTypeViewModel?)DataContext;
            if (vm != null && !vm.HasCloseAction && !_cancelInvoked)
            {
                _cancelInvoked = true;
                vm.CancelCallback?.Invoke();
            }
        }

       
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button on the grid closes the dialog, and the close goes through the
            // Closing and Closed cancel checks.
            this.Close();
        }
    }
}
