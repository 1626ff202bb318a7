namespace Brireria.UI.Common.Enum
{
    /// <summary>
    /// 弹窗类型：决定 DialogWindow 显示的按钮组合与图标。
    /// Several callers name the same layout differently; those names share one value.
    /// </summary>
    public enum DialogType
    {
        /// <summary>确认/取消两个按钮</summary>
        Confirm,
        /// <summary>只有一个"我知道了"按钮的提示</summary>
        TipDialog,
        /// <summary>警告图标，确认/取消两个按钮</summary>
        Warning,
        /// <summary>错误图标，只有一个确认按钮</summary>
        Error,
        /// <summary>删除确认，确认/取消两个按钮</summary>
        Delete,
        /// <summary>是/否两个按钮</summary>
        YesNo,
        /// <summary>置于上方居中的确认/取消提示</summary>
        DialogTypeTopCenter,
        /// <summary>需要重启设备的提示</summary>
        NotifyReboot,
        /// <summary>保存提示（保存/不保存）</summary>
        SaveTips,
        /// <summary>带文本输入框的编辑弹窗</summary>
        Edit,
        /// <summary>覆盖确认</summary>
        Cover,

        ConfirmOperation = Confirm,
        TwoButton = Confirm,
        TwoButtonDlg = Confirm,
        Question = Confirm,
        Normal = Confirm,
        YesCancelType = Confirm,
        OneButton = TipDialog,
        OnlyISKnowType = TipDialog,
        Message = TipDialog,
        Label = TipDialog,
        WarningTips = Warning,
        Warn = Warning,
        WarnConfirm = Warning,
        Warning_OkCancelBtn = Warning,
        Remove = Delete,
        YESNO = YesNo,
    }
}
