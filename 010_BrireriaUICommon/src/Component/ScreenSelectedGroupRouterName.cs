namespace Brireria.UI.Common.Component
{
    /// <summary>
    /// 选中分组后右侧区域的路由名：分组首页与分组设备操作日志页。
    /// </summary>
    public static class ScreenSelectedGroupRouterName
    {
        /// <summary>分组首页</summary>
        public const string HomeView = "GroupHomeView";

        /// <summary>分组设备操作日志页（参数 index 选择标签页）</summary>
        public const string DeviceOperationLogGroupView = "DeviceOperationLogGroupView";

        // The group cards open the operation log page under these names as well.
        public const string DeviceOperationLogGroupPage = DeviceOperationLogGroupView;
        public const string GroupScreenSelectedPage = DeviceOperationLogGroupView;
    }
}
