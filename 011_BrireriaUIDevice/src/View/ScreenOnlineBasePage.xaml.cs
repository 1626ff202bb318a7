/*
 * Keeps a frame on this page bound to the shared main-page router, with its two routes registered
 * and the default screen set as home, each time the page is built or loaded. The constructor and
 * the Loaded handler both run EnsureMainBasePageReady, and two flags let repeated calls skip setup
 * already done. DisposeCachedContent disposes the frame's content, resets the router and clears
 * both flags, so the next ensure call rebuilds the router, routes and home. A navigating handler
 * cancels back navigation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Brireria.Base.Log;
using Brireria.Base.FrameRouter.Service;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Component.Lifecycle;

namespace Brireria.UI.Device.View;

    /// <summary>
    /// ScreenOnlineBasePage.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenOnlineBasePage: LifecyclePage
    {
        /// <summary>
        /// Set once InitMainBasePageRouter has bound the router to this page's frame; cleared by
        /// DisposeCachedContent.
        /// </summary>
        private bool _routerInitialized;
        /// <summary>
        /// Forced back to false whenever the router is re-created, because a new router starts with
        /// no routes.
        /// </summary>
        private bool _routesRegistered;

        public ScreenOnlineBasePage()
        {
            NLogHelper.LogDebug(LogModuleType.APPLOG, "[PerfTiming][StartupRoute] ScreenOnlineBasePage.ctor begin");
            InitializeComponent();
            // Runs again on Loaded; the flags keep that second call from repeating setup unless
            // DisposeCachedContent reset the router in between.
            EnsureMainBasePageReady();
            NLogHelper.LogDebug(LogModuleType.APPLOG, "[PerfTiming][StartupRoute] ScreenOnlineBasePage.ctor end");
        }

        private void PageFrame_OnNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Only back navigation is cancelled; all other navigation modes go through unchanged.
            if(e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                e.Cancel = true;
                return;
            }
        }

        protected override void OnPage_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            NLogHelper.LogInfo(LogModuleType.APPLOG, "[PerfTiming] ScreenOnlineBasePage OnPage_Loaded begin");
            base.OnPage_Loaded(sender, routedEventArgs);
            // Running on every load lets a page reloaded after DisposeCachedContent get a fresh
            // router and home page.
            EnsureMainBasePageReady();
            NLogHelper.LogInfo(LogModuleType.APPLOG, "[PerfTiming] ScreenOnlineBasePage OnPage_Loaded end");
        }

        protected override void OnPage_UnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            base.OnPage_UnLoaded(sender, routedEventArgs);
        }

        public void DisposeCachedContent()
        {
            // Content is disposed only if it implements IDisposable; it is not removed from the
            // frame here.
            if(MainBasePageFrame.Content is IDisposable disposable)
            {
                disposable.Dispose();
            }

            // The router is reset before the flags are cleared, so the next
            // EnsureMainBasePageReady sees both false and re-initializes.
            RouterManager.Instance.ResetMainBasePageRouter();
            _routerInitialized = false;
            _routesRegistered = false;
        }

        private void EnsureMainBasePageReady()
        {
            NLogHelper.LogDebug(
                LogModuleType.APPLOG,
                $"[PerfTiming][StartupRoute] ScreenOnlineBasePage.EnsureMainBasePageReady begin " +
                $"routerInitialized={_routerInitialized} routesRegistered={_routesRegistered} " +
                $"hasRouter={RouterManager.Instance.MainBasePageRouter != null} " +
                $"content={MainBasePageFrame.Content?.GetType().Name ?? "null"}");

            // The null check also catches a router reset elsewhere while _routerInitialized is
            // still true.
            if(!_routerInitialized || RouterManager.Instance.MainBasePageRouter == null)
            {
                RouterManager.Instance.InitMainBasePageRouter(MainBasePageFrame, null);
                _routerInitialized = true;
                // A new router has no routes, so registration must run again below.
                _routesRegistered = false;
            }

            if(!_routesRegistered)
            {
                RouterManager.Instance.MainBasePageRouter?.RegisterRoute(
                    MainBasePageRouterName.DefaultPage,
                    typeof(ScreenControls),
                    Brireria.Base.FrameRouter.Navigation.RouterPageStartType.SingleTop);

                RouterManager.Instance.MainBasePageRouter?.RegisterRoute(
                    MainBasePageRouterName.DevelopeBasePage,
                    typeof(UI.Toolsmenu.View.DebugTools),
                    Brireria.Base.FrameRouter.Navigation.RouterPageStartType.SingleTop);

                _routesRegistered = true;
            }

            // An empty frame gets the default route as home with ignoreShow false, and the method
            // returns early.
            if(MainBasePageFrame.Content == null)
            {
                NLogHelper.LogDebug(LogModuleType.APPLOG, "[PerfTiming][StartupRoute] ScreenOnlineBasePage.SetHomeRoute begin reason=nullContent");
                RouterManager.Instance.MainBasePageRouter?.SetHomeRoute(MainBasePageRouterName.DefaultPage, ignoreShow: false);
                NLogHelper.LogDebug(LogModuleType.APPLOG, "[PerfTiming][StartupRoute] ScreenOnlineBasePage.SetHomeRoute end reason=nullContent");
                NLogHelper.LogDebug(LogModuleType.APPLOG,
                    "[PerfTiming][StartupRoute] ScreenOnlineBasePage.EnsureMainBasePageReady end content=" +
                    (MainBasePageFrame.Content?.GetType().Name ?? "null"));
                return;
            }

            // If the frame holds another page, for example DebugTools, home is still set to the
            // default route but with ignoreShow true; a ScreenControls page is left as it is.
            if(MainBasePageFrame.Content is not ScreenControls)
            {
                NLogHelper.LogDebug(
                    LogModuleType.APPLOG,
                    "[PerfTiming][StartupRoute] ScreenOnlineBasePage.SetHomeRoute begin reason=contentType:" + MainBasePageFrame.Content.GetType().Name);
                RouterManager.Instance.MainBasePageRouter?.SetHomeRoute(MainBasePageRouterName.DefaultPage, ignoreShow: true);
                NLogHelper.LogDebug(
                    LogModuleType.APPLOG,
                    "[PerfTiming][StartupRoute] ScreenOnlineBasePage.SetHomeRoute end reason=contentType:" +
                    (MainBasePageFrame.Content?.GetType().Name ?? "null"));
            }

            NLogHelper.LogDebug(
                LogModuleType.APPLOG,
                "[PerfTiming][StartupRoute] ScreenOnlineBasePage.EnsureMainBasePageReady end content=" +
                (MainBasePageFrame.Content?.GetType().Name ?? "null"));
        }
    }
