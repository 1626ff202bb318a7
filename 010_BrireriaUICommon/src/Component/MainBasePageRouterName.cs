namespace Brireria.UI.Common.Component
{
    /// <summary>
    /// 主页面内容区的路由名：终端控制页与调试工具页。
    /// </summary>
    public static class MainBasePageRouterName
    {
        /// <summary>终端控制页（默认页）</summary>
        public const string DefaultPage = "DefaultPage";

        /// <summary>调试工具页</summary>
        public const string DevelopeBasePage = "DevelopeBasePage";

        // Callers name the same two pages in their own words; they lead to the registered routes.
        public const string WorkbenchHomeView = DefaultPage;
        public const string Debug = DevelopeBasePage;
        public const string DebuggingPage = DevelopeBasePage;
        public const string DeveloperOptionsPage = DevelopeBasePage;
    }
}
