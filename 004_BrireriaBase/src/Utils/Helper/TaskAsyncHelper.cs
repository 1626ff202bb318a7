/*
 * Runs work on BackgroundTaskQueue and hands results back to the UI thread through
 * UiDispatcherHelper. RunAsync and Run wrap their delegates and reach RunWithParam, which starts
 * the queued work without waiting for it and then passes the result to the callback on the
 * dispatcher. RunWithParamSync instead turns callback-style code into a Task that finishes when
 * the callback fires or an optional token is cancelled.
 */
using System.Windows.Threading;
using Brireria.Base.Utils.Concurrency;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper;

/// <summary>
///     线程帮助类
/// </summary>
public static class TaskAsyncHelper
{
    public delegate TResult AsyncFunctionWithParam<out TResult, in TParam>(TParam param);

    public delegate TResult AsyncFunction<out TResult>();

    /// <summary>
    ///     同级操作
    /// </summary>
    public static void ToUiDispatcher(Action action, bool async = false,
        DispatcherPriority priority = DispatcherPriority.Normal)
    {
        // When async is true the action is posted and this returns at once; when false, Invoke is
        // called on the dispatcher helper with the given priority.
        if (async)
            UiDispatcherHelper.Post(action, priority);
        else
            UiDispatcherHelper.Invoke(action, priority);
    }

    /// <summary>
    /// 异步运行
    /// </summary>
    /// <param name="action"></param>
    /// <param name="mainCallback"></param>
    public static void RunAsync(Action action, Action? mainCallback = null, CancellationTokenSource? cancellationTokenSource = null)
    {
        // The bool result exists only to fit Run, and the callback drops it. Because async is true
        // here, the callback is posted rather than invoked.
        Run<bool>(() =>
        {
            action.Invoke();
            return true;
        }, mainCallback == null ? null : _ => mainCallback?.Invoke(),
              async: true,
              cancellationTokenSource: cancellationTokenSource);
    }

    /// <summary>
    ///     开启异步
    /// </summary>
    /// <typeparam name="TResult">返回结果类型</typeparam>
    /// <param name="asyncFunction">异步操作</param>
    /// <param name="mainCallback">主线程返回值</param>
    /// <param name="async"></param>
    public static void Run<TResult>(AsyncFunction<TResult> asyncFunction, Action<TResult>? mainCallback = null,
        bool async = false, DispatcherPriority priority = DispatcherPriority.Normal, CancellationTokenSource? cancellationTokenSource = null)
    {
        // The parameter value true is never read; it only gives RunWithParam a TParam.
        RunWithParam(_ => asyncFunction(), true, mainCallback, async, priority, cancellationTokenSource);
    }

    /// <summary>
    ///     开启异步
    /// </summary>
    /// <typeparam name="TResult">返回结果类型</typeparam>
    /// <typeparam name="TParam">参数类型</typeparam>
    /// <param name="asyncFunction">异步操作</param>
    /// <param name="param">参数值</param>
    /// <param name="mainCallback">主线程返回值</param>
    /// <param name="async">子线程</param>
    /// <param name="includeExceptionInCallback">null: a failed task never calls mainCallback. Set: a
    /// failure still reaches mainCallback, with the exception when true and it fits TResult, else
    /// with default(TResult).</param>
    /// <param name="callbackPriority">Dispatcher priority of mainCallback; priority when null.</param>
    public static void RunWithParam<TResult, TParam>(AsyncFunctionWithParam<TResult, TParam> asyncFunction,
        TParam param = default, Action<TResult>? mainCallback = null, bool async = false,
        DispatcherPriority priority = DispatcherPriority.Normal, CancellationTokenSource? cancellationTokenSource = null,
        bool? includeExceptionInCallback = null, DispatcherPriority? callbackPriority = null)
    {

        // The returned task is discarded, so the caller returns before the work runs, and failures
        // reach only the log.
        _ = RunInternalAsync();


        // 异步执行闭包
        async Task RunInternalAsync()
        {
            try
            {
                var token = cancellationTokenSource?.Token ?? default;

                TResult result;
                try
                {
                    // The work always goes through the background queue at Normal priority; the
                    // async flag only chooses how the callback reaches the UI.
                    // ConfigureAwait(false) keeps the continuation off the UI thread, which is why
                    // the dispatcher hop below is needed.
                    result = await BackgroundTaskQueue.Instance.RunAsync(
                        _ => asyncFunction(param),
                        TaskPriority.Normal,
                        token).ConfigureAwait(false); // 执行异步操作
                }
                catch (Exception ex) when (includeExceptionInCallback != null && mainCallback != null)
                {
                    NLogHelper.LogError(LogModuleType.Exception, "TaskAsyncHelper.RunWithParam GeneralError", ex);
                    // Example: with TResult Exception and the flag true, the callback gets the
                    // thrown exception; with TResult bool it gets false. This catch also takes
                    // cancellation, so a cancelled task still calls back when the flag is set.
                    result = includeExceptionInCallback == true && ex is TResult exResult ? exResult : default!;
                }
                // Without includeExceptionInCallback the callback runs only on success; a cancelled
                // or failed task never calls it.
                if (mainCallback != null) ToUiDispatcher(() => mainCallback(result), async, callbackPriority ?? priority); // 回到 UI 线程
            }
            catch (OperationCanceledException ex)
            {
                // Reached when the inner filter is false or later steps throw. Cancellation is
                // logged as info rather than as an error.
                NLogHelper.LogInfo(LogModuleType.TaskAsyncHelper, "TaskAsyncHelper.RunWithParam canceled: " + ex.Message);
            }
            catch (InvalidOperationException ex)
            {
                NLogHelper.LogWarn(LogModuleType.TaskAsyncHelper, "TaskAsyncHelper.RunWithParam skipped: " + ex.Message);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Exception, "TaskAsyncHelper.RunWithParam GeneralError", ex);
            }
        }
    }

    /// <summary>
    /// Returns at once: asyncFunction receives a completion callback, and the task finishes with
    /// whichever comes first of the callback's value, cancellation of the optional token, or an
    /// exception thrown synchronously by asyncFunction. The Try calls ignore later outcomes. If
    /// neither the callback nor cancellation ever happens, the task stays pending.
    /// </summary>
    public static Task<TResult> RunWithParamSync<TResult>(Action<Action<TResult>> asyncFunction, CancellationToken? cancellationToken = default)
    {
        var tcs = new TaskCompletionSource<TResult>();
        var cts = new CancellationTokenSource();
        CancellationTokenRegistration? registration = null;

        // 外部取消源
        if (cancellationToken.HasValue)
        {
            // If the token is already cancelled, this runs during registration, so the task is
            // cancelled before asyncFunction is called. asyncFunction still runs, and its result
            // is ignored.
            registration = cancellationToken.Value.RegisterSafe(() =>
            {
                if (tcs.TrySetCanceled(cancellationToken.Value))
                    NLogHelper.LogInfo(LogModuleType.Async, "RunWithParamSync canceled by external token");
                cts.Dispose();
            });
        }

        try
        {
            asyncFunction(res =>
            {
                try
                {
                    if (tcs.TrySetResult(res))
                        NLogHelper.LogInfo(LogModuleType.Async, $"RunWithParamSync callback received: {res}");
                }
                finally
                {
                    registration?.Dispose();
                    cts.Dispose();
                }
            });
        }
        catch (Exception ex)
        {
            tcs.TrySetException(ex);
            registration?.Dispose();
            cts.Dispose();
        }

        return tcs.Task;
    }

    /// <summary>
    /// Registering on a token whose source was disposed throws ObjectDisposedException. That case
    /// returns a default registration, whose Dispose does nothing, and the same exception inside
    /// the callback is logged and swallowed.
    /// </summary>
    private static CancellationTokenRegistration RegisterSafe(this CancellationToken token, Action callback)
    {
        try
        {
            return token.Register(() =>
            {
                try
                {
                    callback();
                }
                catch (ObjectDisposedException ex)
                {
                    NLogHelper.LogDebug(LogModuleType.TaskAsyncHelper,
                        $"RunWithParamSync token callback ignored after dispose: {ex.Message}");
                }
            });
        }
        catch (ObjectDisposedException ex)
        {
            NLogHelper.LogDebug(LogModuleType.TaskAsyncHelper,
                $"RunWithParamSync token registration ignored after dispose: {ex.Message}");
            return default;
        }
    }
}
