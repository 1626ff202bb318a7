/*
 * Runs at most one caller-supplied action at a time and hands each action a completion callback;
 * calls that arrive while one is running only replace a single pending action and parameter, so
 * intermediate calls are dropped. Debounce filters out a parameter equal to the last accepted one,
 * stores the pending pair and calls ExecuteAction. ExecuteAction starts the pending action unless
 * one is still marked running. The callback, once the action invokes it, waits the configured
 * delay, clears the running mark and starts whatever became pending meanwhile.
 */
using System;
using System.Threading.Tasks;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper;

/// <summary>
/// 支持延迟执行的动作防抖器
/// 在指定延迟时间内，后续调用会覆盖之前的调用，确保延迟动作不会被无限重置
/// </summary>
/// <typeparam name="P">参数类型</typeparam>
public sealed class ActionDebouncer<P> : IDisposable
{
    #region 私有变量

    /// <summary>
    /// 延迟时间
    /// </summary>
    private readonly TimeSpan _delay;

    /// <summary>
    /// 延迟执行超时时间
    /// </summary>
    private readonly TimeSpan _timeout = TimeSpan.FromSeconds(15); // 15 秒超时

    /// <summary>
    /// 上一次执行的时间
    /// </summary>
    private DateTime _lastExecuteTime = DateTime.UtcNow;

    /// <summary>
    /// 待执行的动作
    /// </summary>
    private Action<P, Action> _pendingAction;

    /// <summary>
    /// 待执行的参数
    /// </summary>
    private P _pendingActionParam;

    /// <summary>
    /// 保存状态，比对参数是否相等
    /// </summary>
    private P _lastParam;

    /// <summary>
    /// 正在执行的动作
    /// </summary>
    private Action<P, Action> _executeAction;

    /// <summary>
    /// 释放资源
    /// </summary>
    private bool _disposed;

    #endregion

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="delay">延迟时间</param>
    public ActionDebouncer(TimeSpan delay, P p = default)
    {
        _delay = delay;
        // Seeding the last parameter means a first Debounce with this same value is ignored while
        // equality checking is on; with the default p, a first call passing default is dropped.
        _lastParam = p;
    }

    /// <summary>
    /// 执行延迟操作
    /// </summary>
    /// <param name="action">要执行的动作</param>
    /// <param name="p">参数</param>
    /// <param name="isCheckParametersEquals">是否判断参数是否相等</param>
    public void Debounce(Action<P, Action> action, P p = default, bool isCheckParametersEquals = true)
    {
        if (_disposed)
        {
            NLogHelper.LogError("ActionDebouncer Disposed");
            return;
        }

        // Compares with the last accepted parameter, not the pending one; e.g. calls with 1, 2, 1
        // all pass, but 1, 1 drops the second. Passing false skips this filter.
        if (isCheckParametersEquals && EqualityComparer<P>.Default.Equals(_lastParam, p))
        {
            NLogHelper.LogInfo("ActionDebouncer param sample");
            return;
        }

        _lastParam = p;

        _pendingAction = action;
        _pendingActionParam = p;

        ExecuteAction();
    }

    /// <summary>
    /// 执行延迟操作
    /// </summary>
    private void ExecuteAction()
    {
        // A running mark set at least 15 seconds before this call is treated as stale and cleared,
        // so an action that never invokes its callback stops blocking once a later call arrives; a
        // mark set 16 s ago lets the new action start.
        if (_executeAction is not null)
        {
            // 判断是否超时
            if (DateTime.UtcNow.Subtract(_lastExecuteTime).TotalMilliseconds >= _timeout.TotalMilliseconds)
            {
                // 释放资源
                _executeAction = null;
            }
        }

        // While an action is still running, the new one stays in the pending slot and is picked up
        // by the callback.
        if (_executeAction is not null || _pendingAction is null)
        {
            return;
        }

        _lastExecuteTime = DateTime.UtcNow;
        // 开启执行标识
        _executeAction = _pendingAction;

        var p = _pendingActionParam;
        // Clearing the pending slot before invoking lets the callback tell whether a new call
        // arrived while this action ran.
        _pendingAction = null;

        // The action must invoke this callback when done; the delay counts from that moment, so
        // with a 300 ms delay the next pending action starts no sooner than 300 ms after the
        // previous one reports completion.
        Action callbackAction = async () =>
        {
            try
            {
                if (_delay.TotalMilliseconds > 0)
                {
                    await Task.Delay(_delay);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("TaskDebouncer ExecuteAction", ex);
            }

            // Released only after the delay, so calls made during the delay still only update the
            // pending slot.
            _executeAction = null;

            if (_pendingAction is not null)
            {
                ExecuteAction();
            }
        };

        _executeAction?.Invoke(p, callbackAction);
    }

    /// <summary>
    /// 释放相关资源
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _pendingAction = null;
        _executeAction = null;
    }

    /// <summary>
    /// Drops the pending and running marks without disposing, so the next Debounce starts its
    /// action at once; _lastParam is kept, so an equal parameter is still filtered.
    /// </summary>
    public void Clear()
    {
        _pendingAction = null;
        _executeAction = null;
    }
}
