using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Base.MessageCenter
{
    /// <summary>
    /// The WPF dispatcher calls of the MessageCenter, kept apart so that the centre runs without WPF loaded
    /// when no subscriber asks for the UI thread.
    /// </summary>
    internal static class UiDispatcher
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsUiThread()
        {
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher != null && dispatcher.CheckAccess();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Run(Action action, int priority, bool wait)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted || (wait && dispatcher.CheckAccess()))
            {
                action();
            }
            else if (wait)
            {
                dispatcher.Invoke(action, (DispatcherPriority)priority);
            }
            else
            {
                dispatcher.BeginInvoke(action, (DispatcherPriority)priority);
            }
        }
    }
}
