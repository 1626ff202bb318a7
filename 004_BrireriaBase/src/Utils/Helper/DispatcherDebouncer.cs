/*
 * Runs only the last action passed to Debounce, once no further call has come for the delay. Each
 * call restarts a DispatcherTimer bound to the dispatcher of the thread that constructed the
 * instance, so the action runs on that thread. Dispose stops the timer and drops the pending
 * action, and later Debounce calls throw.
 */
using System;
using System.Windows.Threading;

namespace Brireria.Base.Utils.Helper;

/// <summary>
/// 防抖动处理类,连续点击会清除上次点击
/// </summary>
public sealed class DispatcherDebouncer : IDisposable
{
    private readonly TimeSpan _delay;
    private Action _pendingAction;
    private readonly DispatcherTimer _timer;
    private bool _disposed;

    public DispatcherDebouncer(TimeSpan delay)
    {
        _delay = delay;
        _timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher.CurrentDispatcher)
        {
            Interval = delay,
            IsEnabled = false
        };
        _timer.Tick += OnTimerTick;
    }

    public void Debounce(Action action)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(DispatcherDebouncer));
        }

        _pendingAction = action;
        // Stop then Start resets the countdown; e.g. calls at 0 and 200 ms with a 300 ms delay run
        // only the second action, at about 500 ms.
        _timer.Stop();
        _timer.Start();
    }

    private void OnTimerTick(object sender, EventArgs e)
    {
        // Stopping first makes each Debounce fire at most once instead of repeating every
        // interval.
        _timer.Stop();
        _pendingAction?.Invoke();
        _pendingAction = null;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _timer.Stop();
        _timer.Tick -= OnTimerTick;
        _pendingAction = null;
    }
}
