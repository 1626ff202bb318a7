/*
 * Holds the program's six NavigationRouters in one shared instance, each created by its Init
 * method with the Frame it drives and an optional home parameter. Only the main window router
 * fades pages in. Each Reset method clears its router, so stacked pages get OnNavigatedAway, then
 * sets the property to null until Init is called again.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Brireria.Base.FrameRouter.Navigation;

namespace Brireria.Base.FrameRouter.Service
{
    /// <summary>
    /// The program's routers, one per frame, created when the page holding the frame loads.
    /// </summary>
    public class RouterManager
    {
        /// <summary>
        /// Created once when the type is initialised; all callers share it.
        /// </summary>
        public static RouterManager Instance { get; } = new RouterManager();

        /// <summary>
        /// Null until InitMainRouter runs and again after ResetMainRouter, so callers check before
        /// use.
        /// </summary>
        public NavigationRouter MainWindowRouter { get; private set; }

        public NavigationRouter MainBasePageRouter { get; private set; }

        public NavigationRouter MonitorRouter { get; private set; }

        public NavigationRouter MonitorHomeSettingRouter { get; private set; }

        public NavigationRouter GroupMonitorHomeSettingRouter { get; private set; }

        public NavigationRouter ScreenSelectedGroupRouter { get; private set; }

        /// <summary>
        /// Calling an Init again replaces the router without calling Clear on the old one, so its
        /// pages get no OnNavigatedAway; the Reset methods clear first.
        /// </summary>
        public void InitMainRouter(Frame frame, Dictionary<string, object> homeParameter = null)
        {
            // The main window router is the only one built with transitions, so only its pages
            // fade in.
            MainWindowRouter = new NavigationRouter(frame, homeParameter, true);
        }

        public void InitMainBasePageRouter(Frame frame, Dictionary<string, object> homeParameter = null)
        {
            MainBasePageRouter = new NavigationRouter(frame, homeParameter, false);
        }

        public void InitMonitorRouter(Frame frame, Dictionary<string, object> homeParameter = null)
        {
            MonitorRouter = new NavigationRouter(frame, homeParameter, false);
        }

        public void InitMonitorHomeSettingRouter(Frame frame, Dictionary<string, object> homeParameter = null)
        {
            MonitorHomeSettingRouter = new NavigationRouter(frame, homeParameter, false);
        }

        public void InitGroupMonitorHomeSettingRouter(Frame frame, Dictionary<string, object> homeParameter = null)
        {
            GroupMonitorHomeSettingRouter = new NavigationRouter(frame, homeParameter, false);
        }

        public void InitScreenSelectedGroupRouter(Frame frame, Dictionary<string, object> homeParameter = null)
        {
            ScreenSelectedGroupRouter = new NavigationRouter(frame, homeParameter, false);
        }

        public void ResetMainRouter()
        {
            // Clear runs before the property is dropped so each stacked page is notified and the
            // cached Single pages are released.
            MainWindowRouter?.Clear();
            MainWindowRouter = null;
        }

        public void ResetMainBasePageRouter()
        {
            MainBasePageRouter?.Clear();
            MainBasePageRouter = null;
        }

        public void ResetMonitorRouter()
        {
            MonitorRouter?.Clear();
            MonitorRouter = null;
        }

        public void ResetMonitorHomeSettingRouter()
        {
            MonitorHomeSettingRouter?.Clear();
            MonitorHomeSettingRouter = null;
        }

        public void ResetGroupMonitorHomeSettingRouter()
        {
            GroupMonitorHomeSettingRouter?.Clear();
            GroupMonitorHomeSettingRouter = null;
        }

        public void ResetScreenSelectedGroupRouter()
        {
            ScreenSelectedGroupRouter?.Clear();
            ScreenSelectedGroupRouter = null;
        }
    }
}
