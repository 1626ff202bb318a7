/*
 * A draggable Wi-Fi password dialog whose confirm button starts disabled. The button is enabled
 * only while the password box holds 8 to 64 characters, and a localized error message is shown
 * otherwise. Ctrl+C, Ctrl+X and Shift+Insert are swallowed in the password box. The close button,
 * cancel and a border click all close the window.
 */
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.ViewModel;
using System.Windows;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    public partial class WifiLogin : MaskWindow
    {
        public WifiLogin()
        {
            InitializeComponent();
            // Disabled up front because the length check runs only when the password changes, so
            // an untouched empty box must not be confirmable.
            WifiLoginConfirm.IsEnabled = false;
        }


        /// <summary>
        /// 拖动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this event guarantees.
            this.DragMove();
        }

        /// <summary>
        /// 关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void ConfirmPasswordBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The pattern accepts 8 to 64 characters of any kind except a newline. For example, a
            // 7-character password keeps the button disabled and shows the length message.
            if (ConfirmPasswordBox.Password != null && RegexHelper.IsTryMatch(ConfirmPasswordBox.Password, "^.{8,64}$"))
            {
                ConfirmPasswordError.Text = "";
                WifiLoginConfirm.IsEnabled = true;
            }
            else
            {
                ConfirmPasswordError.Text = ResourceDictionaryManager.GetResource("ScreenCtl_WifiConfig_PWDLength");
                WifiLoginConfirm.IsEnabled = false;
            }
        }

        private void ConfirmPasswordBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking these key combinations as handled stops the password box from acting on
            // them.
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                || e.Key == Key.Insert && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift
                || e.Key == Key.X && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;
                return;
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
