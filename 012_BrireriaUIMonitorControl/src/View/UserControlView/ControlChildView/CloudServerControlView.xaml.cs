/*
 * Fills cloud or care account credentials from clipboard text in two ways. A paste into UserName
 * or PasswordBox hands the text to the view-model's OnPaste and cancels the normal paste when that
 * returns true. A left click on an enabled input box reads the clipboard, checks it with the
 * view-model and, if it is valid, shows a modal confirm dialog whose confirm callback applies the
 * text. Both dialog callbacks clear the clipboard and reset isOpen, which blocks a second dialog
 * while one is shown.
 */
using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Common.Component.Textboxs;
using Brireria.UI.Common.View;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    [InjectViewModel(typeof(CloudServerControlVM))]
    public partial class CloudServerControlView : LifecycleUserControl
    {
        private enum PasteTarget  // 明确指定 PasteTarget 是枚举类型
        {
            Cloud,
            Care
        }

        /// <summary>
        /// True only while the confirm dialog is showing; the dialog callbacks set it back to
        /// false.
        /// </summary>
        private bool isOpen = false;

        public CloudServerControlView()
        {
            InitializeComponent();

            // 订阅粘贴事件
            DataObject.AddPastingHandler(UserName, OnPaste);
            // Pasting handlers catch every paste command on these boxes, whether it comes from the
            // keyboard or a context menu.
            DataObject.AddPastingHandler(PasswordBox, OnPaste);
        }

        // 处理粘贴事件
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                string pastedText = (string)e.DataObject.GetData(DataFormats.Text);

                // 如果是空内容，允许默认操作
                if (string.IsNullOrEmpty(pastedText))
                    return;

                // A missing view-model or a false result lets the default paste insert the text
                // unchanged.
                if ((DataContext as CloudServerControlVM)?.OnPaste(pastedText) is true)
                {
                    e.CancelCommand(); // 正确阻止粘贴行为
                    e.Handled = true;  // 标记事件已处理
                }
            }
        }

        // 安全获取剪贴板文本
        private static string GetClipboardTextSafely()
        {
            // Clipboard read failures are written to the console and treated as empty text, so the
            // caller shows no dialog.
            if (!Clipboard.ContainsText()) return string.Empty;

            try
            {
                return Clipboard.GetText();
            }
            catch (Exception ex)
            {
                Console.WriteLine("获取剪贴板内容失败: " + ex.Message);
                return string.Empty;
            }
        }

        private bool ShowPasteConfirm(PasteTarget target)
        {
            // Returning false leaves the mouse event unhandled, so the click goes on as usual.
            if (isOpen || DataContext is not CloudServerControlVM vm)
                return false;

            string pastedText = GetClipboardTextSafely();
            if (string.IsNullOrEmpty(pastedText))
                return false;

            bool isValid = target == PasteTarget.Cloud
                ? vm.CheckPasteData(pastedText)
                : vm.CheckCarePasteData(pastedText);

            if (!isValid)
                return false;

            var dialogWindow = new DialogWindow(false);
            // Without a DialogBoxViewModel as DataContext no dialog is shown and the click is not
            // consumed.
            if (dialogWindow.DataContext is not DialogBoxViewModel viewModel)
                return false;

            viewModel.SetDialogType(Common.Enum.DialogType.Confirm);
            viewModel.Content = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Control_CloudServerPaste");
            viewModel.TipsVisibility = Visibility.Visible;

            viewModel.ConfirmCallback = () =>
            {
                if (target == PasteTarget.Cloud)
                {
                    // PlayerName is saved and restored around OnPaste, so pasted cloud data never
                    // changes it.
                    string playerName = vm.PlayerName;
                    vm.OnPaste(pastedText);
                    vm.PlayerName = playerName;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        UserNameCheckTips.IsOpen = false;
                        PasswordBoxCheckTips.IsOpen = false;
                    }));
                }
                else
                {
                    vm.OnCarePaste(pastedText);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CareUserNameCheckTips.IsOpen = false;
                        CarPasswordBoxCheckTips.IsOpen = false;
                    }));
                }

                // Clearing the clipboard makes the next click read empty text, so the same data
                // does not bring up the dialog again.
                Clipboard.Clear();
                isOpen = false;
            };

            viewModel.CancelCallback = () =>
            {
                Clipboard.Clear();
                isOpen = false;
            };

            // Set before ShowDialog, which blocks until the dialog closes; the callbacks reset it.
            isOpen = true;
            dialogWindow.ShowDialog();

            return true;
        }

        private void CloudInputBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not FrameworkElement { IsEnabled: true })
                return;

            if (ShowPasteConfirm(PasteTarget.Cloud))
                e.Handled = true;
        }

        private void CareInputBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not FrameworkElement { IsEnabled: true })
                return;

            if (ShowPasteConfirm(PasteTarget.Care))
                e.Handled = true;
        }

        private void LifecycleUserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ConfirmPasswordBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //禁止对密码进行复制、剪切及 Shift+Insert 粘贴操作
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                || e.Key == Key.Insert && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift
                || e.Key == Key.X && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true; 
            }
        }
    }
}
