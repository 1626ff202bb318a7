/*
 * Routes time, DST, correction mode, GPS, NTP and RF calls to gateway paths under
 * /terminal/core/v1. Two private helpers wrap the GatewayProtocol singleton and use ?. so a null
 * onResult is tolerated. SetZone and CalibrateTime both post a TimeAndZone to /time, so they
 * differ only in the name the caller uses. GetCloudNTPServerList is the one synchronous call.
 */
using System;
using System.Collections.Generic;
using Brireria.Core.Device.Control.NetWork.model;
using Brireria.Core.Device.Control.TimeManager.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace brireria.Core.Device.Control.TimeManager;

/// <summary>
/// 时间管理，经网关读写：/time 为 {utcTimeMillis, timeZone, gmt}，写入即改终端时钟与时区
/// </summary>
public class TimeManagerRepository : BaseRepository, ITimeMageManagerRepository
{
    private const string V1 = "/terminal/core/v1";

    public TimeManagerRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    /// <summary>
    /// The optional dictionary is handed to GetAsync as its parameter argument; only GetDSTInfo
    /// supplies one.
    /// </summary>
    private void Get<T>(string path, Action<ResultData<T>> onResult, Dictionary<string, string> parameter = null) =>
        GatewayProtocol.Instance.GetAsync<T>(result => onResult?.Invoke(result), DeviceModel, path, parameter);

    private void Post<T>(string path, object data, Action<ResultData<T>> onResult) =>
        GatewayProtocol.Instance.PostAsync<T>(result => onResult?.Invoke(result), DeviceModel, path, null, data);

    public void GetRFInfo(Action<ResultData<RFManageInfo>> onResult) => Get(V1 + "/peripheral/rf", onResult);

    /// <summary>
    /// requestData is forwarded unchanged, so the caller decides which DST query keys are sent.
    /// </summary>
    public void GetDSTInfo(Dictionary<string, string> requestData, Action<ResultData<DSTInfo>> onResult) => Get(V1 + "/time/dst", onResult, requestData);

    /// <summary>
    /// 终端可用的 NTP 服务器（按语言分组），可按名称、节点过滤（空串不过滤）；失败时为 null
    /// </summary>
    public ServerAddressList GetCloudNTPServerList(string label, string node)
    {
        // Null or empty filters are left out entirely. For example, label "" and node "x" gives a
        // dictionary holding only node=x.
        var parameter = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(label)) parameter.Add("label", label);
        if (!string.IsNullOrEmpty(node)) parameter.Add("node", node);
        // Unlike the callback methods, this waits for the response and returns only its Data,
        // without the Code.
        return GatewayProtocol.Instance.Get<ServerAddressList>(DeviceModel, V1 + "/time/ntp/servers", parameter).Data;
    }

    public void GetZone(Action<ResultData<TimeAndZone>> onResult) => Get(V1 + "/time", onResult);

    public void SetZone<T>(TimeAndZone timeAndZone, Action<ResultData<T>> onResult) => Post(V1 + "/time", timeAndZone, onResult);

    /// <summary>
    /// 按给定的 UTC 时间校准终端时钟（与设置时区同一接口）
    /// </summary>
    public void CalibrateTime<T>(TimeAndZone timeAndZone, Action<ResultData<T>> onResult) => Post(V1 + "/time", timeAndZone, onResult);

    public void GetCorrectTimeInfo(Action<ResultData<CorrectTimeConfig>> onResult) => Get(V1 + "/time/correct", onResult);

    public void SetCorrectTimeConfig<T>(CorrectTimeConfig config, Action<ResultData<T>> onResult) => Post(V1 + "/time/correct", config, onResult);

    public void SetGps_Mode(GPSLocationInfo gpsLocationInfo, Action<ResultData<object>> onResult) => Post(V1 + "/time/gps", gpsLocationInfo, onResult);

    public void SetNTPInfo(Ntp config, Action<ResultData<object>> onResult) => Post(V1 + "/time/ntp", config, onResult);

    public void GetNTPServiceInfo(Action<ResultData<NTPServiceInfo>> onResult) => Get(V1 + "/time/ntp/service", onResult);

    public void SetNTPServiceInfo(NTPServiceInfo config, Action<ResultData<int>> onResult) => Post(V1 + "/time/ntp/service", config, onResult);
}
