/*
 * Chooses the right-hand page for the current tree selection and returns a cached page for it.
 * GetPagePath maps the selection to one of six path constants. It tests multi-selection first,
 * then a group node, then a single device's upgrade, reboot and IP state, in that order. GetPage
 * maps a path to a Page, creating each known page once and keeping it in a dictionary. It also
 * records whether the upgrading page was the last one requested.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Maintenance;
using Brireria.Bll.Model.Device;
using Brireria.UI.Device.View;
using Brireria.UI.Device.View.Subpage;

namespace Brireria.UI.Device.Util
{
    /// <summary>
    /// 主页右侧区域按当前选中决定显示哪个页面：
    /// 未选中 → 空页；分组或多选 → 分组页；单台设备按状态 → 升级中、重启中、静态IP提示或设备页。
    /// 页面按路径缓存，每个路径只创建一次；以 "/" 开头的路径按 pack URI 加载。
    /// </summary>
    public class SingleScreenRightSelector
    {
        public const string PagePathScreenOnline = "ScreenOnlineBasePage";
        public const string PagePathSelectedEmpty = "ScreenSelectedEmptyPage";
        public const string PagePathSelectedGroup = "ScreenSelectedGroupPage";
        public const string PagePathRestart = "ScreenRestartPage";
        public const string PagePathUpgrading = "UpgradingPage";
        public const string PagePathStaticIPNotice = "StaticIPNoticeView";

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, even when several threads
        /// reach Instance together; the private constructor stops other code from creating a second
        /// one.
        /// </summary>
        private static readonly Lazy<SingleScreenRightSelector> LazyInstance = new(() => new SingleScreenRightSelector());

        public static SingleScreenRightSelector Instance => LazyInstance.Value;

        /// <summary>
        /// Pages stay here for the life of the singleton, so selecting the same path again returns
        /// the same page object with its state.
        /// </summary>
        private readonly Dictionary<string, Page> _pages = new();
        private readonly WpfPageHelper _wpfPageHelper = new();

        private SingleScreenRightSelector()
        {
        }

        /// <summary>
        /// 当前显示的是设备升级中页面
        /// </summary>
        public bool IsOnUpgradingPage { get; private set; }

        /// <summary>
        /// 按选中节点与多选列表得到页面路径
        /// </summary>
        public string GetPagePath(TreeItemModel? model, List<TreeDeviceItemModel>? selectedDevices)
        {
            // A multi-selection outranks the tree node: two checked devices show the group page
            // even when a device node is the current node.
            if (selectedDevices != null && selectedDevices.Count > 1)
            {
                return PagePathSelectedGroup;
            }
            if (model is TreeGroupItemModel)
            {
                return PagePathSelectedGroup;
            }
            // When the node is not a device (null or another non-group kind), a single checked
            // device stands in for it; for example, a null node with one checked device gives that
            // device's page.
            var device = model as TreeDeviceItemModel;
            if (device == null && selectedDevices != null && selectedDevices.Count == 1)
            {
                device = selectedDevices[0];
            }
            if (device == null)
            {
                return PagePathSelectedEmpty;
            }
            return GetDevicePagePath(device);
        }

        private static string GetDevicePagePath(TreeDeviceItemModel device)
        {
            // Upgrade is tested before the reboot action, so a device that is upgrading shows the
            // upgrading page even if its action is one of the reboot kinds.
            if (UpgradeService.Instance.IsDeviceUpgrading(device.SN))
            {
                return PagePathUpgrading;
            }
            var action = DeviceManager.Instance.GetDeviceAction(device.SN);
            if (action is DeviceAction.Reboot or DeviceAction.Reset or DeviceAction.ScreenReboot or DeviceAction.UpgradeReboot)
            {
                return PagePathRestart;
            }
            // IP state is tested last, so a rebooting device with an unset IP still gets the
            // restart page.
            if (device.Status is DeviceStatus.IPNotSet or DeviceStatus.IPConflict or DeviceStatus.IpWaiting)
            {
                return PagePathStaticIPNotice;
            }
            return PagePathScreenOnline;
        }

        /// <summary>
        /// 取路径对应的页面（缓存）；未知路径返回 null
        /// </summary>
        public Page? GetPage(string routerUrl)
        {
            if (string.IsNullOrEmpty(routerUrl))
            {
                return null;
            }
            // Set before any lookup, so a pack path or an unknown name also clears the flag; only
            // an empty path leaves it unchanged.
            IsOnUpgradingPage = routerUrl == PagePathUpgrading;
            // Paths starting with "/" are served by WpfPageHelper and never enter _pages.
            if (routerUrl.StartsWith("/", StringComparison.Ordinal))
            {
                return _wpfPageHelper.GetPage(routerUrl);
            }
            if (_pages.TryGetValue(routerUrl, out var page))
            {
                return page;
            }
            // An unknown name yields null and is not stored, so each later call for it runs this
            // switch again.
            page = routerUrl switch
            {
                PagePathScreenOnline => new ScreenOnlineBasePage(),
                PagePathSelectedEmpty => new ScreenSelectedEmptyPage(),
                PagePathSelectedGroup => new ScreenSelectedGroupPage(),
                PagePathRestart => new ScreenRestartPage(),
                PagePathUpgrading => new UpgradingPage(),
                PagePathStaticIPNotice => new StaticIPNoticeView(),
                _ => null
            };
            if (page != null)
            {
                _pages[routerUrl] = page;
            }
            return page;
        }
    }
}
