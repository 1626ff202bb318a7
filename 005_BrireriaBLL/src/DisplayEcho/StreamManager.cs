/*
 * Keeps one lazily created, process-wide display state for pushed screenshots, plus a change
 * event. Assigning DisplayState raises nothing, so the code that switches the state notifies
 * subscribers itself.
 */
using System;

namespace Brireria.Bll.DisplayEcho;

/// <summary>
/// 推送截图（回显）的显示状态：主界面、小窗或监看；状态改变时由切换方通知订阅者
/// </summary>
public class StreamManager
{
    private static readonly Lazy<StreamManager> LazyInstance = new(() => new StreamManager());

    public static StreamManager Instance => LazyInstance.Value;

    private StreamManager()
    {
    }

    public MediaDisplayState DisplayState { get; set; } = MediaDisplayState.MainDisplay;

    /// <summary>
    /// 显示状态改变的订阅
    /// </summary>
    public event EventHandler<MediaDisplayState>? OnMediaDisplayStateChanged;

    /// <summary>
    /// An event can only be raised inside its own class, so switching code invokes this returned
    /// delegate instead; it is null when nobody has subscribed.
    /// </summary>
    public EventHandler<MediaDisplayState>? GetOnMediaDisplayStateChanged() => OnMediaDisplayStateChanged;
}
