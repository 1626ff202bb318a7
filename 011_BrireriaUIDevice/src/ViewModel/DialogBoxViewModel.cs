/*
 * Holds the state of a generic dialog: texts, button visibility and callbacks. The caller sets the
 * type and texts, assigns ConfirmCallback or LoadFunc, then shows the window. Confirm sets
 * HasCloseAction, runs the callback and closes the window. Load awaits LoadFunc and, only on true,
 * goes through that same confirm path, so either way a confirmed close is marked before the window
 * closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Enum;

namespace Brireria.UI.Device.ViewModel
{
    /// <summary>
    /// 通用对话框（DialogWindow）的数据：标题、内容、按钮与确认/取消回调。
    /// 点击确认或加载成功后 HasCloseAction 为 true，窗口关闭时据此决定是否还要回调取消。
    /// </summary>
    public class DialogBoxViewModel : ViewModelBase
    {
        private string _title = string.Empty;
        private string _content = string.Empty;
        private string _contentTip = string.Empty;
        /// <summary>
        /// The confirm text defaults to the localized Confirm resource, read once when the view
        /// model is built; callers such as the delete dialog overwrite it.
        /// </summary>
        private string _rightButtomText = ResourceDictionaryManager.GetResource("Confirm");
        private Visibility _tipsVisibility = Visibility.Collapsed;
        private Visibility _leftButtonIsVisible = Visibility.Visible;
        private Visibility _rightButtonIsVisible = Visibility.Visible;
        private Visibility _loadButtonIsVisible = Visibility.Collapsed;
        private bool _isShowMuti;
        private bool _isLoading;
        private DialogType _dialogType;

        /// <summary>
        /// 对话框类型
        /// </summary>
        public DialogType DialogType
        {
            get => _dialogType;
            private set => SetProperty(ref _dialogType, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// 一级提示
        /// </summary>
        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        /// <summary>
        /// 二级提示
        /// </summary>
        public string ContentTip
        {
            get => _contentTip;
            set => SetProperty(ref _contentTip, value);
        }

        public Visibility TipsVisibility
        {
            get => _tipsVisibility;
            set => SetProperty(ref _tipsVisibility, value);
        }

        /// <summary>
        /// 确认按钮文字
        /// </summary>
        public string RightButtomText
        {
            get => _rightButtomText;
            set => SetProperty(ref _rightButtomText, value);
        }

        /// <summary>
        /// 取消按钮，只有一个按钮的类型隐藏它
        /// </summary>
        public Visibility LeftButtonIsVisible
        {
            get => _leftButtonIsVisible;
            set => SetProperty(ref _leftButtonIsVisible, value);
        }

        public Visibility RightButtonIsVisible
        {
            get => _rightButtonIsVisible;
            set => SetProperty(ref _rightButtonIsVisible, value);
        }

        /// <summary>
        /// 加载按钮：点击后执行 LoadFunc，返回 true 时按确认处理并关闭
        /// </summary>
        public Visibility LoadButtonIsVisible
        {
            get => _loadButtonIsVisible;
            set => SetProperty(ref _loadButtonIsVisible, value);
        }

        /// <summary>
        /// 是否显示复选框
        /// </summary>
        public bool IsShowMuti
        {
            get => _isShowMuti;
            set => SetProperty(ref _isShowMuti, value);
        }

        /// <summary>
        /// LoadFunc 执行中
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value);
        }

        public Action? ConfirmCallback { get; set; }

        public Action? CancelCallback { get; set; }

        public Func<Task<bool>>? LoadFunc { get; set; }

        /// <summary>
        /// 已经通过确认（或加载成功）关闭
        /// </summary>
        public bool HasCloseAction { get; private set; }

        /// <summary>
        /// 设置类型与标题；只有一个按钮的类型隐藏取消按钮
        /// </summary>
        public void SetDialogType(DialogType type, string title = "")
        {
            DialogType = type;
            // A null title becomes an empty string, so the bound text never receives null.
            Title = title ?? string.Empty;
            // Only TipDialog and Error hide cancel; every other type, Delete included, shows both
            // buttons. Example: SetDialogType(DialogType.Error) collapses LeftButtonIsVisible.
            LeftButtonIsVisible = type is DialogType.TipDialog or DialogType.Error ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 确认：参数为对话框窗口
        /// </summary>
        public ICommand ConfirmCommand => new DelegateCommand<Window>(OnConfirm);

        /// <summary>
        /// 取消：关闭窗口，窗口关闭时回调 CancelCallback
        /// </summary>
        public ICommand CancelCommand => new DelegateCommand<Window>(window => window?.Close());

        /// <summary>
        /// Each read of these command properties builds a new command; CanExecute is false while
        /// LoadFunc runs, and OnLoad repeats the check itself.
        /// </summary>
        public ICommand LoadCommand => new DelegateCommand<Window>(OnLoad, _ => !IsLoading);

        private void OnConfirm(Window window)
        {
            // Set before the callback and Close, so when closing is handled the close already
            // counts as confirmed and is not treated as a cancel.
            HasCloseAction = true;
            ConfirmCallback?.Invoke();
            window?.Close();
        }

        /// <summary>
        /// The async void handler awaits LoadFunc on the UI context; exceptions from it are caught
        /// and logged below.
        /// </summary>
        private async void OnLoad(Window window)
        {
            // Returns without effect when no LoadFunc is set or a previous run is still in
            // progress, so a second click cannot start LoadFunc twice.
            if (LoadFunc == null || IsLoading)
            {
                return;
            }
            IsLoading = true;
            bool ok;
            try
            {
                ok = await LoadFunc();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("DialogBox LoadFunc exception", ex);
                // An exception counts as failure: the dialog stays open, and the user may try
                // again.
                ok = false;
            }
            // Reset after both outcomes so the load button can run again.
            IsLoading = false;
            if (ok)
            {
                // Success reuses the confirm path: HasCloseAction, ConfirmCallback, then Close.
                OnConfirm(window);
            }
        }
    }
}
