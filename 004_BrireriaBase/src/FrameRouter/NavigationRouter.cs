/*
 * Shows pages in one WPF Frame from route names registered with a page type and a
 * RouterPageStartType, and keeps its own back stack of route and page pairs. Routes must be
 * registered before SetHomeRoute or NavigateTo use them. Pages are created by reflection, get a
 * view model from InjectViewModel, and are cached when Single or when shown as home. Each move
 * calls the lifecycle methods on the page's view model, or on the page itself, in a fixed order,
 * and a RequiresAuth page is shown only after its auth action agrees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Brireria.Base.FrameRouter.Attributes;
using Brireria.Base.FrameRouter.ViewModel;
using Brireria.Base.Log;

namespace Brireria.Base.FrameRouter.Navigation
{
    /// <summary>
    /// Maps route names to page types and shows them in one Frame, keeping its own back stack.
    /// </summary>
    public class NavigationRouter
    {
        private readonly Frame _frame;
        private readonly Dictionary<string, object> _homeParameter;
        private readonly bool _useTransition;
        /// <summary>
        /// Registering the same name again overwrites the earlier page type and start type.
        /// </summary>
        private readonly Dictionary<string, (Type PageType, RouterPageStartType StartType)> _routes = new Dictionary<string, (Type, RouterPageStartType)>();
        /// <summary>
        /// Holds the one instance of each Single route and of the home route, so these survive
        /// navigation until Clear.
        /// </summary>
        private readonly Dictionary<string, object> _singlePages = new Dictionary<string, object>();
        /// <summary>
        /// The last entry is the visible page; the first is the home page once SetHomeRoute has
        /// shown it.
        /// </summary>
        private readonly List<(string Route, object Page)> _stack = new List<(string, object)>();
        private string _homeRoute;

        public NavigationRouter(Frame frame, Dictionary<string, object> homeParameter, bool useTransition)
        {
            _frame = frame;
            _homeParameter = homeParameter;
            _useTransition = useTransition;
        }

        public void RegisterRoute(string routeName, Type pageType, RouterPageStartType startType = RouterPageStartType.Multiple)
        {
            _routes[routeName] = (pageType, startType);
        }

        /// <summary>
        /// Makes the route the bottom of the back stack; unless ignoreShow, its page replaces everything shown.
        /// </summary>
        public void SetHomeRoute(string routeName, bool ignoreShow = false, bool suppressMainTransition = false)
        {
            _homeRoute = routeName;
            if (ignoreShow)
            {
                return;
            }
            // reuse is true, so the home page is taken from or added to the cache and GoHome shows
            // the same instance.
            var page = GetPage(routeName, true);
            if (page == null)
            {
                return;
            }
            // Every stacked page except the home instance gets OnNavigatedAway, from top to
            // bottom, before the stack is rebuilt with home alone.
            for (var i = _stack.Count - 1; i >= 0; i--)
            {
                if (!ReferenceEquals(_stack[i].Page, page))
                {
                    Lifecycle(_stack[i].Page)?.OnNavigatedAway();
                }
            }
            _stack.Clear();
            _stack.Add((routeName, page));
            // The home page gets OnNavigatedTo with the constructor's home parameter but no
            // OnPageShow.
            Lifecycle(page)?.OnNavigatedTo(_homeParameter);
            Show(page, !suppressMainTransition);
        }

        /// <summary>
        /// Shows the route's page; the page shown, or null when the route is unknown, the current page refuses to leave or access is refused.
        /// </summary>
        public Task<object> NavigateTo(string routeName, Dictionary<string, object> parameter = null)
        {
            // The navigation runs on the frame's dispatcher thread, so a caller on any thread gets
            // a task with the shown page or null.
            return _frame.Dispatcher.InvokeAsync(() => Navigate(routeName, parameter)).Task;
        }

        public bool GoBack()
        {
            // Unlike NavigateTo this runs on the calling thread, and Show sets Frame.Content,
            // which WPF allows only on the frame's thread; with fewer than two entries there is
            // nothing to go back to.
            if (_stack.Count < 2 || Lifecycle(_stack[^1].Page)?.CanNavigatedAway() == false)
            {
                return false;
            }
            var leaving = _stack[^1];
            _stack.RemoveAt(_stack.Count - 1);
            Lifecycle(leaving.Page)?.OnNavigatedAway();
            var previous = _stack[^1].Page;
            Show(previous, true);
            // The uncovered page gets OnPageShow but not OnNavigatedTo, so it keeps the state it
            // had when hidden.
            Lifecycle(previous)?.OnPageShow();
            return true;
        }

        public void GoHome()
        {
            if (_homeRoute != null)
            {
                SetHomeRoute(_homeRoute);
            }
        }

        internal void Clear()
        {
            // Each stacked page is notified bottom to top, and the cache is emptied, so later
            // navigation creates new pages.
            foreach (var entry in _stack)
            {
                Lifecycle(entry.Page)?.OnNavigatedAway();
            }
            _stack.Clear();
            _singlePages.Clear();
        }

        private object Navigate(string routeName, Dictionary<string, object> parameter)
        {
            if (!_routes.TryGetValue(routeName, out var route))
            {
                NLogHelper.LogWarn(LogModuleType.MainFrame, "未注册的路由: " + routeName);
                return null;
            }
            var auth = route.PageType.GetCustomAttribute<RequiresAuthAttribute>();
            // A new auth action is created by its parameterless constructor on each navigation;
            // RequestAuthorization is asked only when IsAuthorized is false, and a type that is
            // not IPageAuthAction lets navigation go on.
            if (auth != null && Activator.CreateInstance(auth.AuthActionType) is IPageAuthAction action && !action.IsAuthorized() && !action.RequestAuthorization())
            {
                return null;
            }
            // With an empty stack this is the default pair, whose Route and Page are both null.
            var current = _stack.Count > 0 ? _stack[^1] : default;
            if (current.Page != null && Lifecycle(current.Page)?.CanNavigatedAway() == false)
            {
                return null;
            }

            object page;
            // SingleTop reuses the top page only when it is the same route; the stack is left
            // unchanged.
            if (route.StartType == RouterPageStartType.SingleTop && current.Route == routeName)
            {
                page = current.Page;
            }
            else
            {
                // For Single, with stack [Home, A, B] and a move to A, A is found at index 1 and B
                // is removed with OnNavigatedAway; a Multiple page is always new, so it is never
                // found and is pushed after the current page gets OnPageHide.
                page = GetPage(routeName, route.StartType == RouterPageStartType.Single);
                var index = _stack.FindIndex(e => ReferenceEquals(e.Page, page));
                if (index >= 0)
                {
                    for (var i = _stack.Count - 1; i > index; i--)
                    {
                        Lifecycle(_stack[i].Page)?.OnNavigatedAway();
                        _stack.RemoveAt(i);
                    }
                }
                else
                {
                    if (current.Page != null)
                    {
                        Lifecycle(current.Page)?.OnPageHide();
                    }
                    _stack.Add((routeName, page));
                }
            }
            // Reused pages go through the same OnNavigatedTo, Show and OnPageShow sequence as new
            // ones.
            Lifecycle(page)?.OnNavigatedTo(parameter);
            Show(page, true);
            Lifecycle(page)?.OnPageShow();
            return page;
        }

        private object GetPage(string routeName, bool reuse)
        {
            if (!_routes.TryGetValue(routeName, out var route))
            {
                NLogHelper.LogWarn(LogModuleType.MainFrame, "未注册的路由: " + routeName);
                return null;
            }
            // Cached pages return without a new view model, so their DataContext and state are
            // kept.
            if ((reuse || route.StartType == RouterPageStartType.Single) && _singlePages.TryGetValue(routeName, out var cached))
            {
                return cached;
            }
            var page = Activator.CreateInstance(route.PageType);
            var inject = route.PageType.GetCustomAttribute<InjectViewModelAttribute>();
            // A view model is created only for pages that are FrameworkElements; others get none.
            if (inject != null && page is FrameworkElement element)
            {
                element.DataContext = Activator.CreateInstance(inject.ViewModelType);
            }
            if (reuse || route.StartType == RouterPageStartType.Single)
            {
                _singlePages[routeName] = page;
            }
            return page;
        }

        private void Show(object page, bool animate)
        {
            _frame.Content = page;
            // The 200 ms fade from 0 to 1 runs only when the router was built with transitions and
            // the caller asked for animation.
            if (_useTransition && animate && page is UIElement element)
            {
                element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
            }
        }

        private static IRouterViewModelLifecycle Lifecycle(object page)
        {
            // The DataContext is tried first, and the page itself only when its DataContext is not
            // a lifecycle object.
            return (page as FrameworkElement)?.DataContext as IRouterViewModelLifecycle ?? page as IRouterViewModelLifecycle;
        }
    }
}
