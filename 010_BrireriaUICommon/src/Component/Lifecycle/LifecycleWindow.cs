/*
 * A window that calls its view model's OnLoaded when loaded and OnUnLoad once closed.
 */
using System;
using System.Windows;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Common.Component.Lifecycle
{
    /// <summary>
    /// 带生命周期的窗口：加载时调用视图模型的 OnLoaded，关闭后调用 OnUnLoad。
    /// </summary>
    public class LifecycleWindow : Window
    {
        public LifecycleWindow()
        {
            Loaded += OnWindow_Loaded;
            // Closed rather than Unloaded. DataContext is read at that moment, so a view model
            // swapped in earlier receives the call.
            Closed += OnWindow_Closed;
        }

        protected virtual void OnWindow_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LifecycleViewModelBase)?.OnLoaded();
        }

        protected virtual void OnWindow_Closed(object? sender, EventArgs e)
        {
            (DataContext as LifecycleViewModelBase)?.OnUnLoad();
        }
    }
}
