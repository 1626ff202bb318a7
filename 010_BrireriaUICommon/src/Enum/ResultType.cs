namespace Brireria.UI.Common.Enum
{
    /// <summary>
    /// 结果提示类型：决定 ResultBox 的图标与配色。
    /// Callers name the same kind of result differently; those names share one value.
    /// </summary>
    public enum ResultType
    {
        Success,
        Warning,
        Error,
        Wait,
        /// <summary>普通信息，不换图标与配色</summary>
        Normal,

        Ok = Success,
        OK = Success,
        success = Success,
        Successful = Success,
        SuccessfulOperation = Success,
        Correct = Success,
        Warn = Warning,
        WARNING = Warning,
        Fail = Error,
        fail = Error,
        Failed = Error,
        failed = Error,
        Failure = Error,
        Unsuccessful = Error,
        UnSuccessed = Error,
        Wrong = Error,
        Info = Normal,
        Cancel = Normal,
    }
}
