/*
 * Runs actions on the application's UI dispatcher in three ways: Invoke blocks and rethrows, Post
 * queues the action and only logs failures, and InvokeAsync returns a task. Each method first
 * calls TryGetAvailableDispatcher, which turns the call into a logged no-op when there is no
 * Application or its dispatcher is shutting down. Invoke and InvokeAsync run the action inline
 * when the caller is already on the UI thread. Queued work goes through ObserveDispatcherTask, so
 * its faults are logged even if no one awaits the task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper;

public static class UiDispatcherHelper
{
    public static void Invoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        ArgumentNullException.ThrowIfNull(action);

        if (!TryGetAvailableDispatcher(nameof(Invoke), out var dispatcher))
            return;

        try
        {
            // On the UI thread the action runs directly instead of going through the dispatcher
            // queue.
            if (dispatcher.CheckAccess())
            {
                action();
                return;
            }
            dispatcher.Invoke(action, priority);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.UserControl, "UiDispatcherHelper.Invoke GeneralError", ex);
            // After logging, the exception still reaches the caller of Invoke.
            throw;
        }
    }

    public static void Post(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        ArgumentNullException.ThrowIfNull(action);

        if (!TryGetAvailableDispatcher(nameof(Post), out var dispatcher))
            return;

        try
        {
            // Post does not wait, so an exception from the action later shows up only in the log,
            // through the continuation.
            var dispatcherTask = dispatcher.InvokeAsync(action, priority).Task;
            ObserveDispatcherTask(dispatcherTask, nameof(Post));
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.UserControl, "UiDispatcherHelper.Post GeneralError", ex);
        }
    }

    /// <summary>
    /// UI 线程执行 Action，返回可 await 的 Task。
    /// </summary>
    public static Task InvokeAsync(Action action, DispatcherPriority priority = DispatcherPriority.Normal, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(action);

        // An already cancelled token gives a cancelled task without touching the dispatcher.
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled(cancellationToken);

        if (!TryGetAvailableDispatcher(nameof(InvokeAsync), out var dispatcher))
            return Task.CompletedTask;

        Task uiTask;
        if (dispatcher.CheckAccess())
        {
            try
            {
                action();
                uiTask = Task.CompletedTask;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UserControl, "UiDispatcherHelper.InvokeAsync GeneralError", ex);
                // An inline failure becomes a faulted task instead of being thrown, which matches
                // the queued path.
                uiTask = Task.FromException(ex);
            }
        }
        else
        {
            try
            {
                var dispatcherTask = dispatcher.InvokeAsync(action, priority, cancellationToken).Task;
                ObserveDispatcherTask(dispatcherTask, nameof(InvokeAsync));
                uiTask = dispatcherTask;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UserControl, "UiDispatcherHelper.InvokeAsync GeneralError", ex);
                uiTask = Task.FromException(ex);
            }
        }

        return uiTask;
    }

    private static bool TryGetAvailableDispatcher(string callerName, out Dispatcher dispatcher)
    {
        var appDispatcher = Application.Current?.Dispatcher;
        if (appDispatcher is null)
        {
            // null! fills the out parameter; callers read it only after a true result.
            dispatcher = null!;
            NLogHelper.LogWarn(LogModuleType.NoLabel, $"UiDispatcherHelper.{callerName} skipped: Application.Current.Dispatcher is unavailable.");
            return false;
        }

        dispatcher = appDispatcher;
        if (dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
        {
            NLogHelper.LogWarn(LogModuleType.NoLabel, $"UiDispatcherHelper.{callerName} skipped: UI dispatcher is shutting down.");
            return false;
        }

        return true;
    }

    private static void ObserveDispatcherTask(Task dispatcherTask, string callerName)
    {
        // OnlyOnFaulted on the default scheduler logs off the UI thread and ignores success and
        // cancellation, and GetBaseException unwraps the AggregateException.
        dispatcherTask.ContinueWith(
            task =>
            {
                if (task.Exception != null)
                    NLogHelper.LogError(LogModuleType.UserControl, $"UiDispatcherHelper.{callerName} GeneralError", task.Exception.GetBaseException());
            },
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted,
            TaskScheduler.Default);
    }
}
