/*
 * A login window that hands itself and an IPageAuthAction to HighLevelLoginViewModel and takes the
 * main window's rendered size. Its password box blocks copy, cut and Shift+Insert. The error
 * message is hidden once the password is emptied, and focus moves to the password box after
 * loading. The close button, a grid click or the login button end the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Textboxs;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// HighLevelLoginView.xaml 的交互逻辑
    /// </summary>
    public partial class HighLevelLoginView
    {
        /// <summary>
        /// The view model receives this window, so it can act on the dialog directly. The main
        /// window must already be set.
        /// </summary>
        public HighLevelLoginView(IPageAuthAction authAction)
        {
            this.InitializeComponent();
            this.DataContext = new HighLevelLoginViewModel(this, authAction);
            Owner = Application.Current.MainWindow!;
            Width = Application.Current.MainWindow!.ActualWidth;
            Height = Application.Current.MainWindow!.ActualHeight;
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PasswordText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers are tested with a mask, so extra keys still match. For example,
            // Ctrl+Shift+C is blocked as well as Ctrl+C.
            if ((e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) ||
                (e.Key == Key.Insert && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) ||
                (e.Key == Key.X && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                e.Handled = true;
            }
        }

        private void PwdTextChange(object sender, TextChangedEventArgs e)
        {
            // The error message is hidden only when the password becomes empty, not on every edit.
            if (string.IsNullOrEmpty(PasswordText.Password))
            {
                ErrorMessage.Visibility = Visibility.Hidden;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, and it is valid only when the window was
            // opened with ShowDialog.
            DialogResult = false;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focus is queued at Background priority, so it is applied after loading and layout
            // work has run. Both logical and keyboard focus are set on the password box.
            Dispatcher.InvokeAsync(new Action(() =>
            {
                this.PasswordText.Focus();
                Keyboard.Focus(this.PasswordText);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
