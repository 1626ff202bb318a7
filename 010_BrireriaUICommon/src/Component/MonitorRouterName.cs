namespace Brireria.UI.Common.Component
{
    /// <summary>
    /// 单台终端控制区的路由名：控制首页、屏体配置页与设备操作日志页。
    /// </summary>
    public static class MonitorRouterName
    {
        /// <summary>控制首页</summary>
        public const string Home = "MonitorHome";

        /// <summary>屏体配置页</summary>
        public const string LEDScreen = "LEDScreen";

        /// <summary>设备操作日志页（参数 index 选择标签页）</summary>
        public const string DeviceOperationLog = "DeviceOperationLog";

        // The setting items and alarm cards open the same pages under these names.
        public const string ScreenConfig = LEDScreen;
        public const string MonitorControl = DeviceOperationLog;
        public const string DeviceOperationLogPage = DeviceOperationLog;
        public const string MonitorDeviceLogPageRouter = DeviceOperationLog;
    }
}
