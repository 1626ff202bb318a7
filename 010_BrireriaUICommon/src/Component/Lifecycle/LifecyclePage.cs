/*
 * A page that passes Loaded and Unloaded on to a LifecycleViewModelBase DataContext. It also
 * supplies empty router lifecycle hooks for subclasses to override. A DataContext of any other
 * type receives no calls.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Brireria.Base.FrameRouter.ViewModel;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Common.Component.Lifecycle
{
    /// <summary>
    /// 带生命周期的页面：加载时调用视图模型的 OnLoaded，卸载时调用 OnUnLoad；
    /// 路由在视图模型不处理导航时把导航通知交给页面本身。
    /// </summary>
    public class LifecyclePage : Page, IRouterViewModelLifecycle
    {
        public LifecyclePage()
        {
            // WPF can raise Loaded and Unloaded more than once, so OnLoaded and OnUnLoad may run
            // each time the page enters or leaves the tree.
            Loaded += OnPage_Loaded;
            Unloaded += OnPage_UnLoaded;
        }

        protected virtual void OnPage_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LifecycleViewModelBase)?.OnLoaded();
        }

        protected virtual void OnPage_UnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LifecycleViewModelBase)?.OnUnLoad();
        }

        public virtual void OnNavigatedTo(Dictionary<string, object>? parameter = null)
        {
        }

        public virtual void OnPageShow()
        {
        }

        public virtual void OnPageHide()
        {
        }

        /// <summary>
        /// By default navigation away always proceeds; an override returns false to stop it.
        /// </summary>
        public virtual bool CanNavigatedAway() => true;

        public virtual void OnNavigatedAway()
        {
        }
    }
}
