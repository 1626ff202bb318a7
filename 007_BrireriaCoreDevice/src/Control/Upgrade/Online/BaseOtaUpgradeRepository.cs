/*
 * Provides the shared cloud lookup for a downloadable firmware package, which every OTA repository
 * inherits and may override. It refuses to query when the device's system version cannot be
 * formatted. Otherwise it posts a detection request built from the device model to a gateway URL
 * derived from the given node. Each step is logged under the host-firmware category.
 */
using System;
using Config.Upgrade;
using Newtonsoft.Json;
using Brireria.Base.Log;
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.Control.Upgrade.Online
{
    public class BaseOtaUpgradeRepository(brireria.Core.Device.Model.Device.DeviceModel deviceModel) : BaseRepository(deviceModel)
    {
        public virtual void GetOnlineUpgradePackage(string node,
            Action<ResultData<GetUpgradePackageResult>> getUpgradePackageResultAction)
        {
            // 设备当前版本为空或无法识别时跳过检测
            if (!TerminalSoftwareDetectRequest.TryFormatTerminalVersion(DeviceModel.Version?.SystemVersion,
                    out _))
            {
                //固件协议Log
                NLogHelper.LogInfo(LogModuleType.HostFirmwareProtocol,
                    $"{DeviceModel.Sn} 设备固件检测 获取设备版本失败:{DeviceModel.Version?.SystemVersion}");
                // A missing or unrecognised version ends the call with code -1, so no network
                // request is made.
                getUpgradePackageResultAction.Invoke(ResultData<GetUpgradePackageResult>.Error(-1));
                return;
            }

            var url = DesktopUpgradeApiUrls.BuildGatewayUrl(node,
                "v1/web-backend-service/calrano-desktop-software/terminal-software");
            var request = TerminalSoftwareDetectRequest.FromDevice(DeviceModel);
            // The serialized body is used only in the log line; the request object itself is what
            // PostAsync receives.
            var requestBody = JsonConvert.SerializeObject(request);

            NLogHelper.LogInfo(LogModuleType.HostFirmwareProtocol,
                $"{DeviceModel.Sn} 设备固件检测 请求检测 型号={DeviceModel.ProductName} " +
                $"当前版本={DeviceModel.Version?.SystemVersion} url={url} body={requestBody}");
            HttpsProtocol.Instance.PostAsync<GetUpgradePackageResult>(result =>
            {
                // A reply is usable only if it succeeded, has data and carries a non-blank
                // download URL. A successful reply without a URL is still reported as an error,
                // carrying that reply's code.
                if (result.IsSuccess && result.Data != null && !string.IsNullOrWhiteSpace(result.Data.Url))
                {
                    NLogHelper.LogInfo(LogModuleType.HostFirmwareProtocol,
                        $"{DeviceModel.Sn} 设备固件检测 检测到可升级包 目标版本={result.Data.Version} url={result.Data.Url}");
                    getUpgradePackageResultAction.Invoke(ResultData<GetUpgradePackageResult>.Success(result.Data));
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.HostFirmwareProtocol,
                        $"{DeviceModel.Sn} 设备固件检测 无可用升级包 code={result.Code}");
                    getUpgradePackageResultAction.Invoke(ResultData<GetUpgradePackageResult>.Error(result.Code));
                }
            }, url, null, null, request);
        }
    }
}
