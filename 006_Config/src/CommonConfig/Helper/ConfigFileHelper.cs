using Brireria.Base.Log;
using Brireria.Base.Network.Http;
using Brireria.Core.Device.Util;
using Config.Upgrade;
using Newtonsoft.Json.Linq;

namespace Brireria.Core.CommonConfig.Helper
{
    /// <summary>
    /// 配置下载：拿到节点域名后，从云端网关下载终端产品型号配置，交给 ProductModelConfigHelper 保存到
    /// Config/ProductModelConfig.json 并刷新它的缓存。下载失败时保留本地已有的配置。
    /// </summary>
    public static class ConfigFileHelper
    {
        /// <summary>产品型号配置的网关接口；应答的每个顶层对象是一个型号（或 "Def"）的配置，另有 error 块。</summary>
        public const string ProductModelConfigEndpoint = "v1/web-backend-service/calrano-desktop-software/product-model-config";

        /// <summary>
        /// Blocks until the download ends, so callers run it off the UI thread. Never throws: a
        /// failure is logged.
        /// </summary>
        public static void Init(string domainUrl)
        {
            try
            {
                var url = DesktopUpgradeApiUrls.BuildGatewayUrl(domainUrl, ProductModelConfigEndpoint);
                using var httpClient = new HttpClient();
                var response = new NetHttpClient(httpClient).Get<JObject>(url).GetAwaiter().GetResult();
                var error = response.Data?["error"]?["code"]?.Value<int>() ?? 0;
                if (!response.IsSuccess || response.Data == null || error != 0)
                {
                    NLogHelper.LogError(LogModuleType.ConfigModule, $"ConfigFileHelper 下载产品型号配置失败 code={response.Code} error={error} {response.Message}");
                    return;
                }

                response.Data.Remove("error");
                var configData = response.Data.ToObject<Dictionary<string, Dictionary<string, JToken>>>()!;
                // An empty answer keeps the local file rather than wiping it.
                if (configData.Count > 0 && ProductModelConfigHelper.SaveConfigData(configData))
                {
                    NLogHelper.LogInfo(LogModuleType.ConfigModule, $"ConfigFileHelper 产品型号配置已更新，共 {configData.Count} 项");
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.ConfigModule, "ConfigFileHelper 下载产品型号配置异常", ex);
            }
        }
    }
}
