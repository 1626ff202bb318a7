using System;
using System.Windows;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.ViewModel;

namespace Brireria.UI.Common.Component.Windows
{
    /// <summary>
    /// 常用弹窗的打开方式：按类型、提示与回调打开通用对话框并等待用户选择。
    /// </summary>
    public static class WindowManagement
    {
        /// <summary>
        /// Shows the common dialog over the main window. Confirm runs confirmCallback; closing it any
        /// other way runs cancelCallback.
        /// </summary>
        public static bool? ShowDialogWindow(DialogType dialogType, Visibility tipsVisibility, string content, string contentTip,
            Action? confirmCallback, Action? cancelCallback)
        {
            var dialog = new DialogWindow(true);
            if (dialog.DataContext is DialogBoxViewModel viewModel)
            {
                viewModel.SetDialogType(dialogType);
                viewModel.Content = content;
                viewModel.ContentTip = contentTip;
                viewModel.TipsVisibility = tipsVisibility;
                viewModel.ConfirmCallback = confirmCallback;
                viewModel.CancelCallback = cancelCallback;
            }

            return dialog.ShowDialog();
        }
    }
}
