namespace Brireria.UI.Common.Component
{
    /// <summary>
    /// 单台终端设置区的路由名：设置列表页与设置详情页。
    /// </summary>
    public static class MonitorHomeSettingNavigationRouterName
    {
        /// <summary>设置列表页</summary>
        public const string Setting = "MonitorHomeSetting";

        /// <summary>设置详情页（参数 ViewType 决定显示哪一项）</summary>
        public const string SettingDetails = "MonitorHomeSettingDetails";

        // The settings items name the details page in their own words; they lead to the one
        // registered route.
        public const string Details = SettingDetails;
        public const string DetailsView = SettingDetails;
        public const string MonitorHomeSettingDetails = SettingDetails;
        public const string MonitorHomeSettingDetailsView = SettingDetails;
    }
}
