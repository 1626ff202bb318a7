/*
 * A non-modal progress window: Show opens it and returns it, the caller feeds it through
 * UpdateProgress, and the caller closes it when done.
 */
using System.Windows;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// 进度提示窗：显示一段说明与 0～100 的进度，由调用方在完成后关闭。
    /// </summary>
    public partial class TipsMessageWindow : Window
    {
        public TipsMessageWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the window (without blocking) over the given owner and returns it.
        /// </summary>
        public static TipsMessageWindow Show(Window? owner)
        {
            var window = new TipsMessageWindow();
            // Only a loaded owner is attached; otherwise the window centres itself on the screen.
            if (owner != null && owner.IsLoaded)
            {
                window.Owner = owner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            window.Show();
            return window;
        }

        public void UpdateProgress(int progress, string message)
        {
            // Out-of-range values are clamped: 150 shows as 100 and -5 as 0.
            Progress.Value = System.Math.Clamp(progress, 0, 100);
            MessageText.Text = message;
        }
    }
}
