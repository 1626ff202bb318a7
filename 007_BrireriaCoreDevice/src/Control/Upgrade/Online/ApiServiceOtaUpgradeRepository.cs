/*
 * Queries, polls and starts a device firmware upgrade by calling the device's own HTTPS service on
 * a fixed port. The device model's token is sent as the Authorization header. Each of the three
 * operations first checks that the token is present; if it is blank, it reports error code -1 and
 * sends nothing. Version detection and status polling build their URL here, while starting the
 * upgrade hands the relative path to a shared multipart helper. Results come back through the
 * callbacks, not as return values.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Brireria.Base.Network.Http;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.Control.Upgrade.Online;

internal class ApiServiceOtaUpgradeRepository(brireria.Core.Device.Model.Device.DeviceModel deviceModel)
    : BaseOtaUpgradeRepository(deviceModel),
        IOtaUpgradeRespository
{
    /// <summary>OTA 固定端口</summary>
    private const int Port = 16673;

    public void DetectVersion(Action<ResultData<VersionResult>> onResult)
    {
        if (string.IsNullOrWhiteSpace(DeviceModel.Token))
        {
            onResult?.Invoke(ResultData<VersionResult>.Error(-1));
            return;
        }

        var url = $"https://{DeviceModel.IpAddress}:{Port}/{"/api/system/ota/detectVersion".TrimStart('/')}";
        // A new client wrapper is made on each call, unlike the shared HttpsProtocol instance used
        // by GetUpgradeState.
        var httpClient = new NetHttpClient(new HttpClient());
        httpClient.GetAsync<OtaCheckVersionResult>(url, new Dictionary<string, string>
        {
            { "Authorization", DeviceModel.Token }
        }, IOtaUpgradeRespository.GetDefaultParameter(), null, res =>
        {
            if (OtaDetectVersionResponseHelper.TryFromOtaCheckVersionResult(res.Data, out var normalized))
            {
                onResult?.Invoke(ResultData<VersionResult>.Success(normalized));
            }
            else
            {
                // An error code inside the response body takes precedence over the transport-level
                // code, and the body's message, if any, is passed along.
                var code = res.Data?.Code ?? res.Code;
                onResult?.Invoke(ResultData<VersionResult>.Error(code, res.Data?.Message));
            }
        });
    }

    public void GetUpgradeState(Action<ResultData<OtaUpgradeState>> action)
    {
        if (string.IsNullOrWhiteSpace(DeviceModel.Token))
        {
            // Unlike the other two methods, this callback is invoked without a null check, so
            // callers must supply one.
            action.Invoke(ResultData<OtaUpgradeState>.Error(-1));
            return;
        }

        var url = $"https://{DeviceModel.IpAddress}:{Port}/{"/api/system/ota/checkUpgradeStatus".TrimStart('/')}";
        HttpsProtocol.Instance.GetAsync<OtaUpgradeState>(res =>
        {
            if (res.IsSuccess)
            {
                action.Invoke(ResultData<OtaUpgradeState>.Success(res.Data));
            }
            else
            {
                action.Invoke(ResultData<OtaUpgradeState>.Error(res.Code));
            }
        }, url, new Dictionary<string, string>
        {
            { "Authorization", DeviceModel.Token }
        }, IOtaUpgradeRespository.GetDefaultParameter());
    }

    public void SendOtaUpgrade(string pageUrl, Action<ResultData<SendOtaUpgradeResult>> onResult)
    {
        if (string.IsNullOrWhiteSpace(DeviceModel.Token))
        {
            if (onResult != null) onResult.Invoke(ResultData<SendOtaUpgradeResult>.Error(-1));
            return;
        }

        OtaUpgradeRequestHelper.PostMultipartParamSend(
            DeviceModel,
            "/api/system/ota/upgradeForOta",
            new SendOtaUpgradeRequest(pageUrl),
            onResult);
    }
}
