/*
 * Turns detect-version responses from two sources, a gateway ResultData and a raw
 * OtaCheckVersionResult body, into a yes/no answer plus a VersionResult. Both paths reject null
 * input and a non-success code, then pass the data to TryExtractVersionResult, which accepts it
 * only when Url holds non-whitespace text. Each outcome is logged, and versionResult is null
 * whenever false is returned.
 */
using Brireria.Base.Log;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;

namespace Brireria.Core.Device.Control.Upgrade.Online
{
    /// <summary>
    /// 归一化 OTA detect-version 响应：仅 code=0 且 data.url 非空时视为终端获取到升级包。
    /// </summary>
    public static class OtaDetectVersionResponseHelper
    {
        /// <summary>
        /// 自 ResultData 解析 VersionResult
        /// </summary>
        public static bool TryNormalize(ResultData<VersionResult> gatewayResult, out VersionResult versionResult)
        {
            versionResult = null;
            if (gatewayResult == null)
            {
                NLogHelper.LogInfo(LogModuleType.AppCore, "OTA DetectVersion 响应归一化：gatewayResult 为空");
                return false;
            }

            // Sn is used only in the log lines; a null Sn logs as an empty prefix.
            string sn = gatewayResult.Sn ?? string.Empty;
            // 检查接口调用是否成功
            if (!gatewayResult.IsSuccess)
            {
                NLogHelper.LogInfo(LogModuleType.AppCore, $"{sn} OTA DetectVersion 终端未获取到升级包 code={gatewayResult.Code}（仅 code=0 视为成功） message={gatewayResult.OriginalMessage}");
                return false;
            }

            if (TryExtractVersionResult(gatewayResult.Data, out versionResult))
            {
                NLogHelper.LogInfo(LogModuleType.AppCore, $"{sn} OTA DetectVersion 终端获取升级包成功 code=0 version={versionResult.Version} url={versionResult.Url}");
                return true;
            }

            NLogHelper.LogInfo(LogModuleType.AppCore, sn + " OTA DetectVersion code=0 但 data.url 为空，不认为终端获取到升级包");
            return false;
        }

        /// <summary>
        /// 将 OtaCheckVersionResult 转换为 VersionResult
        /// </summary>
        public static bool TryFromOtaCheckVersionResult(OtaCheckVersionResult body, out VersionResult versionResult)
        {
            versionResult = null;
            if (body == null)
            {
                NLogHelper.LogInfo(LogModuleType.AppCore, "OTA DetectVersion ApiService 响应体为空");
                return false;
            }

            // Here success is judged only by the body's inner Code, not by any wrapper status.
            if (body.Code != 0)
            {
                NLogHelper.LogInfo(LogModuleType.AppCore, $"OTA DetectVersion 终端未获取到升级包 innerCode={body.Code}（仅 code=0 视为成功） message={body.Message}");
                return false;
            }

            if (TryExtractVersionResult(body.Data, out versionResult))
            {
                NLogHelper.LogInfo(LogModuleType.AppCore, "OTA DetectVersion ApiService 终端获取升级包成功 innerCode=0 version=" + versionResult.Version + " url=" + versionResult.Url);
                return true;
            }

            NLogHelper.LogInfo(LogModuleType.AppCore, "OTA DetectVersion ApiService innerCode=0 但 data.url 为空，不认为终端获取到升级包");
            return false;
        }

        /// <summary>
        /// Returns the same instance, not a copy. A Url that is null, empty or whitespace rejects
        /// the data; for example, Url "  " gives false.
        /// </summary>
        private static bool TryExtractVersionResult(VersionResult result, out VersionResult versionResult)
        {
            versionResult = null;
            if (string.IsNullOrWhiteSpace(result?.Url))
                return false;

            versionResult = result;
            return true;
        }
    }
}
