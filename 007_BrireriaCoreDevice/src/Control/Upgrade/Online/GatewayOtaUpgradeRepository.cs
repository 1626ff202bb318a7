/*
 * Implements the three OTA operations by routing requests through the aggregation gateway
 * protocol, which takes the device model and a relative path rather than a full URL. No token
 * check is made before calling out, unlike the direct API variant. Detection failures forward the
 * gateway's code, original message and original data, so callers can inspect the raw reply.
 */
using System;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.Control.Upgrade.Online;

/// <summary>
/// OTA 升级 — 走聚合网关协议
/// </summary>
internal class GatewayOtaUpgradeRepository(brireria.Core.Device.Model.Device.DeviceModel deviceModel)
    : BaseOtaUpgradeRepository(deviceModel),
        IOtaUpgradeRespository
{
    #region IOtaUpgradeRespository

    /// <summary>
    /// 向机器检测当前版本是否有升级
    /// </summary>
    public void DetectVersion(Action<ResultData<VersionResult>> onResult)
    {
        GatewayProtocol.Instance.GetAsync<VersionResult>(res =>
        {
            // The helper decides whether the reply counts as success and supplies the normalized
            // VersionResult passed to the callback.
            if (OtaDetectVersionResponseHelper.TryNormalize(res, out var normalized))
            {
                onResult?.Invoke(ResultData<VersionResult>.Success(normalized));
            }
            else
            {
                onResult?.Invoke(ResultData<VersionResult>.Error(
                    res.Code,
                    res.OriginalMessage,
                    res.OriginalData));
            }
        }, DeviceModel, "/terminal/emergency/v1/upgrade/ota/version", IOtaUpgradeRespository.GetDefaultParameter());
    }

    /// <summary>
    /// 获取升级状态
    /// </summary>
    public void GetUpgradeState(Action<ResultData<OtaUpgradeState>> action)
    {
        // Status polling uses the V2 GET call. The callback is invoked directly, so it must not be
        // null.
        GatewayProtocol.Instance.GetAsyncV2<OtaUpgradeState>(res =>
        {
            if (res.IsSuccess)
                action.Invoke(ResultData<OtaUpgradeState>.Success(res.Data));
            else
                action.Invoke(ResultData<OtaUpgradeState>.Error(res.Code,
                    res.OriginalMessage));
        }, DeviceModel, "/terminal/emergency/v1/upgrade/status", IOtaUpgradeRespository.GetDefaultParameter());
    }

    /// <summary>
    /// 发送升级
    /// </summary>
    public void SendOtaUpgrade(string pageUrl, Action<ResultData<SendOtaUpgradeResult>> onResult)
    {
        // No path is passed, so the endpoint is fixed inside the helper, which reports through
        // onResult.
        OtaUpgradeRequestHelper.PostGatewayEmergencySend(
            DeviceModel,
            new SendOtaUpgradeRequest(pageUrl),
            onResult);
    }

    #endregion
}
