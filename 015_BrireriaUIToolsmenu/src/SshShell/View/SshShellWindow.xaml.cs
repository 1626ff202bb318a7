/*
 * Hosts the SSH shell view in a custom-chrome window. When its native handle is created, it asks
 * DWM to turn off rounded corners, swaps the maximize button's icon and tooltip when the window
 * state changes, and on each activation raises the view model's FocusInputRequested so the input
 * panel can take keyboard focus.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Toolsmenu.SshShell.ViewModel;

namespace Brireria.UI.Toolsmenu.SshShell.View
{
    public partial class SshShellWindow : MaskWindow
    {
        private enum DwmWindowAttribute
        {
            /// <summary>
            /// 33 is the DWM window-attribute id for corner preference.
            /// </summary>
            WindowCornerPreference = 33
        }

        private enum DwmWindowCornerPreference
        {
            Default = 0,
            DoNotRound = 1,
            Round = 2,
            RoundSmall = 3
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(
            IntPtr hwnd,
            DwmWindowAttribute attribute,
            ref DwmWindowCornerPreference pvAttribute,
            int cbAttribute);

        protected override bool EnableWorkingAreaMaximize => true;

        protected override bool EnableMaximizeButtonVisualSync => true;

        protected override double TitleBarCaptionHeight => 32;

        public SshShellWindow()
        {
            InitializeComponent();
            Activated += OnWindowActivated;
            StateChanged += OnWindowStateChanged;
            SourceInitialized += OnSourceInitialized;
        }

        public SshShellWindow(SshShellWindowViewModel viewModel) : this()
        {
            DataContext = viewModel;
        }

        /// <summary>
        /// Asks DWM not to round the corners. The result code is ignored and any exception is
        /// swallowed, so a failed call only leaves the default corners. A zero handle skips the
        /// call.
        /// </summary>
        private void OnSourceInitialized(object? sender, EventArgs e)
        {
            try
            {
                var hwnd = new WindowInteropHelper(this).Handle;
                if (hwnd != IntPtr.Zero)
                {
                    var preference = DwmWindowCornerPreference.DoNotRound;
                    // sizeof(int) matches the size of the enum passed by reference.
                    DwmSetWindowAttribute(hwnd, DwmWindowAttribute.WindowCornerPreference, ref preference,
                        sizeof(int));
                }
            }
            catch
            {
            }
        }

        private void OnWindowStateChanged(object? sender, EventArgs e)
        {
            // Uses the restore icon while maximized and the maximize icon otherwise.
            if (WindowState == WindowState.Maximized)
            {
                MaximizeButton.ToggleImagePath = FindResource("MainRestoreDrawingImage") as ImageSource;
                MaximizeButton.ToolTip = "Restore";
            }
            else
            {
                MaximizeButton.ToggleImagePath = FindResource("MainMaxDrawingImage") as ImageSource;
                MaximizeButton.ToolTip = "Maximize";
            }
        }

        /// <summary>
        /// The input panel holds this request until the window is active, so raising it on
        /// activation lets a request that was held earlier go through.
        /// </summary>
        private void OnWindowActivated(object? sender, EventArgs e)
        {
            if (DataContext is SshShellWindowViewModel viewModel)
            {
                viewModel.FocusInputRequested?.Invoke();
            }
        }

        private void ToggleMaximizeRestore()
        {
            WindowState = WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }

        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void OnMaximizeClick(object sender, RoutedEventArgs e)
        {
            ToggleMaximizeRestore();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
