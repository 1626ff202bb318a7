using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Brireria.Base.Utils.Helper.Window;

namespace Brireria.UI.Common.ViewModel
{
    /// <summary>
    /// 遮罩窗口：无边框、半透明背景、不在任务栏显示；未指定所有者时盖住主窗口。
    /// 子类可打开"最大化到工作区"、最大化按钮图标同步与标题栏拖动。
    /// </summary>
    public class MaskWindow : Window
    {
        /// <summary>
        /// 最大化时限制在工作区内（不盖住任务栏），用于可最大化的工具窗口。
        /// </summary>
        protected virtual bool EnableWorkingAreaMaximize => false;

        /// <summary>
        /// 窗口状态变化时同步名为 MaximizeButton 的按钮的图标与提示。
        /// </summary>
        protected virtual bool EnableMaximizeButtonVisualSync => false;

        /// <summary>
        /// 窗口顶部可拖动（双击切换最大化）的标题栏高度，0 表示没有标题栏。
        /// </summary>
        protected virtual double TitleBarCaptionHeight => 0d;

        public MaskWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            Background = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0));
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StateChanged += MaskWindow_StateChanged;
            MouseLeftButtonDown += MaskWindow_MouseLeftButtonDown;

            if (TitleBarCaptionHeight > 0)
            {
                // A window with a title bar is a tool window of its own, not a mask over the main
                // window.
                ShowInTaskbar = true;
                return;
            }

            // A mask covers the main window; callers that set their own owner or size afterwards
            // override this.
            var mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null && mainWindow.IsLoaded)
            {
                Owner = mainWindow;
                Width = mainWindow.ActualWidth;
                Height = mainWindow.ActualHeight;
            }
        }

        private void MaskWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Buttons in the title bar handle their own mouse-down, so only the bare bar drags.
            if (TitleBarCaptionHeight <= 0 || e.GetPosition(this).Y > TitleBarCaptionHeight)
            {
                return;
            }

            if (e.ClickCount == 2)
            {
                HandleMaximizeClick();
            }
            else if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void MaskWindow_StateChanged(object? sender, EventArgs e)
        {
            if (EnableWorkingAreaMaximize)
            {
                // Without a border a maximized window would cover the taskbar; capping its size
                // to the work area keeps the taskbar visible.
                var workArea = SystemParameters.WorkArea;
                MaxWidth = WindowState == WindowState.Maximized ? workArea.Width : double.PositiveInfinity;
                MaxHeight = WindowState == WindowState.Maximized ? workArea.Height : double.PositiveInfinity;
            }

            if (EnableMaximizeButtonVisualSync)
            {
                var state = MaskWindowMaximizeVisualStateResolver.Resolve(WindowState == WindowState.Maximized);
                if (FindName(state.ButtonName) is FrameworkElement button)
                {
                    if (TryFindResource(state.ResourceKey) is ImageSource image && button is Component.Buttons.ImageToggleButton toggle)
                    {
                        toggle.ToggleImagePath = image;
                    }

                    button.ToolTip = state.ToolTip;
                }
            }
        }

        /// <summary>
        /// 作为独立工具窗口显示：不挂所有者（可被主窗口盖住、单独最小化），在任务栏显示，可调整大小，
        /// 不透明背景；首次显示时以 owner（无则主窗口）为参照居中，未设尺寸时取其三分之二。
        /// </summary>
        public void ApplyIndependentWindowSettings(Window? owner)
        {
            Owner = null;
            ShowInTaskbar = true;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            Background = SystemColors.WindowBrush;

            var anchor = owner ?? Application.Current?.MainWindow;
            if (anchor == null || anchor == this || !anchor.IsLoaded || anchor.WindowState == WindowState.Minimized)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }

            if (double.IsNaN(Width)) Width = Math.Max(MinWidth, anchor.ActualWidth * 2 / 3);
            if (double.IsNaN(Height)) Height = Math.Max(MinHeight, anchor.ActualHeight * 2 / 3);

            // A maximized anchor reports Left/Top of its restored bounds, so the work area is the reference then.
            var bounds = anchor.WindowState == WindowState.Maximized
                ? SystemParameters.WorkArea
                : new Rect(anchor.Left, anchor.Top, anchor.ActualWidth, anchor.ActualHeight);
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = bounds.Left + (bounds.Width - Width) / 2;
            Top = bounds.Top + (bounds.Height - Height) / 2;
        }

        protected void HandleMinimizeClick()
        {
            WindowState = WindowState.Minimized;
        }

        protected void HandleMaximizeClick()
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        protected void HandleCloseClick()
        {
            Close();
        }
    }
}
