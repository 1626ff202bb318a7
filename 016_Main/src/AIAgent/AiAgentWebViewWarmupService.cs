/*
 * Keeps one registered WebView2 host and, on request, starts a warmup that creates a WebView2
 * environment on the app's data folder and binds the host to it. Registering and unregistering
 * only swap the static reference. TryStart caches the first warmup task, so later calls return
 * that same task even after the host changes. The task does not fault, because failures are caught
 * and logged.
 */
using System;
using System.Threading.Tasks;
using Brireria.Base.Log;
using Config;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Brireria.UI.Cloud.AIAgent
{
    /// <summary>
    /// AI助手WebView预热：主窗口登记一个隐藏的WebView2宿主，应用空闲时在程序的WebView2数据目录上
    /// 创建浏览器进程，之后打开AI助手页面时不必再等待首次启动。
    /// </summary>
    public static class AiAgentWebViewWarmupService
    {
        private static WebView2? _host;
        private static Task? _warmupTask;

        public static void RegisterHost(WebView2 host)
        {
            _host = host;
        }

        public static void UnregisterHost(WebView2 host)
        {
            // Only the registered host can clear the slot, so an unregister from an older host
            // leaves a newer registration in place.
            if (ReferenceEquals(_host, host))
            {
                _host = null;
            }
        }

        /// <summary>
        /// 每个进程只预热一次；没有登记宿主时什么也不做
        /// </summary>
        public static Task TryStart()
        {
            var host = _host;
            if (host == null)
            {
                return Task.CompletedTask;
            }

            return _warmupTask ??= WarmupAsync(host);
        }

        private static async Task WarmupAsync(WebView2 host)
        {
            try
            {
                var environment = await CoreWebView2Environment.CreateAsync(null, CommonFolderHelper.WebView2DataFolder);
                await host.EnsureCoreWebView2Async(environment);
                NLogHelper.LogInfo(LogModuleType.App, "AI助手 WebView2 预热完成");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.App, "AI助手 WebView2 预热失败", ex);
            }
        }
    }
}
