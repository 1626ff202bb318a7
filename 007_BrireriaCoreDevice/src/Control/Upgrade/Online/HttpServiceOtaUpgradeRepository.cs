/*
 * Talks to the host directly through the gateway protocol, choosing on each call between the
 * native /api paths and the same paths under /terminal/extend/v1. The prefixed form is used when
 * the device's HTTPS entrance port equals the TERMINALENTRANCEPORTHTTPS value. Detection and
 * status report the protocol's code and original message on failure. Sending posts a multipart
 * request built from the package URL.
 */
using System;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.Control.Upgrade.Online;

/// <summary>
/// 直连主机的 OTA 升级 — 路径带 /api 或 /terminal/extend（16674）
/// </summary>
internal class HttpServiceOtaUpgradeRepository(brireria.Core.Device.Model.Device.DeviceModel deviceModel)
    : BaseOtaUpgradeRepository(deviceModel),
        IOtaUpgradeRespository
{
    /// <summary>
    /// 判断是否是网关端口
    /// </summary>
    private bool IsGatewayPort => DeviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS;

    #region IOtaUpgradeRespository

    /// <summary>
    /// 向机器检测当前版本是否有升级
    /// </summary>
    public void DetectVersion(Action<ResultData<VersionResult>> onResult)
    {
        //原生路径 /api/...，网关路径 /terminal/extend/v1/api/...
        var path = IsGatewayPort
            ? "/terminal/extend/v1/api/system/ota/detectVersion"
            : "/api/system/ota/detectVersion";
        // IsGatewayPort is read on every call, so a change to the device's port takes effect on
        // the next request; when it is true, /api/system/ota/detectVersion becomes
        // /terminal/extend/v1/api/system/ota/detectVersion.
        GatewayProtocol.Instance.GetAsync<VersionResult>(res =>
        {
            if (OtaDetectVersionResponseHelper.TryNormalize(res, out var normalized))
            {
                onResult?.Invoke(ResultData<VersionResult>.Success(normalized));
                // Returning here keeps the error callback from also firing after a successful
                // normalization.
                return;
            }

            onResult?.Invoke(ResultData<VersionResult>.Error(
                res.Code,
                res.OriginalMessage,
                res.OriginalData));
        }, DeviceModel, path, IOtaUpgradeRespository.GetDefaultParameter());
    }


    /// <summary>
    /// 获取固件升级状态
    /// 16673
    /// https://ip:16673/api/system/ota/checkUpgradeStatus
    /// 聚合服务
    /// http://ip/terminal/extend/v1/api/system/ota/checkUpgradeStatus
    /// </summary>
    public void GetUpgradeState(Action<ResultData<OtaUpgradeState>> action)
    {
        var path = IsGatewayPort
            ? "/terminal/extend/v1/api/system/ota/checkUpgradeStatus"
            : "/api/system/ota/checkUpgradeStatus";
        // The callback is invoked without a null check, so callers must supply one.
        GatewayProtocol.Instance.GetAsyncV2<OtaUpgradeState>(res =>
        {
            if (res.IsSuccess)
                action.Invoke(ResultData<OtaUpgradeState>.Success(res.Data));
            else
                action.Invoke(ResultData<OtaUpgradeState>.Error(res.Code,
                    res.OriginalMessage));
        }, DeviceModel, path, IOtaUpgradeRespository.GetDefaultParameter());
    }

    /// <summary>
    /// 发送升级
    /// </summary>
    public void SendOtaUpgrade(string pageUrl, Action<ResultData<SendOtaUpgradeResult>> onResult)
    {
        var path = IsGatewayPort
            ? "/terminal/extend/v1/api/system/ota/upgradeForOta"
            : "/api/system/ota/upgradeForOta";
        // Uses the same multipart helper as the direct API variant; only the path differs.
        OtaUpgradeRequestHelper.PostMultipartParamSend(DeviceModel, path,
            new SendOtaUpgradeRequest(pageUrl), onResult);
    }

    #endregion
}
