namespace Brireria.UI.Common.Component
{
    /// <summary>
    /// 主窗口路由名：主窗口注册这些路由，其它页面按名字导航。
    /// </summary>
    public static class MainRouterName
    {
        /// <summary>主页面</summary>
        public const string HomePage = "HomePage";

        /// <summary>软件自升级页面</summary>
        public const string SelfUpgradePage = "SelfUpgradePage";

        /// <summary>配置页面（终端固件升级、降级）</summary>
        public const string ConfigurationPage = "ConfigurationPage";

        // The upgrade buttons of the device pages name the same configuration page in their own
        // words; they lead to the one registered route.
        public const string UpgradeConfigPage = ConfigurationPage;
        public const string FirmwareUpgrade = ConfigurationPage;
        public const string FirmwaveSettingRouter = ConfigurationPage;
    }
}
