namespace Brireria.UI.Common.View
{
    /// <summary>
    /// 加载状态：LoadingView 在 Loading 时显示动画，在 Error 时显示重新读取，在 Success 时隐藏。
    /// Callers name the same state differently; those names share one value.
    /// </summary>
    public enum LoadType
    {
        None,
        Loading,
        Success,
        Error,
        /// <summary>显示内容本身</summary>
        Content,

        IsLoading = Loading,
        Loaded = Success,
        IsSuccessful = Success,
        Failed = Error,
        Fail = Error,
        IsFailed = Error,
        Status = Content,
    }
}
