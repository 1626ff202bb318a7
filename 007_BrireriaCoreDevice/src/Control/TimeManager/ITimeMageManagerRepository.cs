/*
 * Time management access. Most members report through a callback. GetCloudNTPServerList instead
 * returns its list directly, so the call must finish its request before returning.
 */
using System;
using System.Collections.Generic;
using Brireria.Core.Device.Control.NetWork.model;
using Brireria.Core.Device.Control.TimeManager.Model;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.TimeManager;

/// <summary>
/// 时间管理：时区与时间、夏令时、校时方式、NTP、GPS 校时、射频
/// </summary>
public interface ITimeMageManagerRepository
{
    void GetRFInfo(Action<ResultData<RFManageInfo>> onResult);

    void GetDSTInfo(Dictionary<string, string> requestData, Action<ResultData<DSTInfo>> onResult);

    ServerAddressList GetCloudNTPServerList(string label, string node);

    void GetZone(Action<ResultData<TimeAndZone>> onResult);

    /// <summary>
    /// SetZone, CalibrateTime and SetCorrectTimeConfig are generic, so the caller picks the type
    /// the reply is parsed into.
    /// </summary>
    void SetZone<T>(TimeAndZone timeAndZone, Action<ResultData<T>> onResult);

    void CalibrateTime<T>(TimeAndZone timeAndZone, Action<ResultData<T>> onResult);

    void GetCorrectTimeInfo(Action<ResultData<CorrectTimeConfig>> onResult);

    void SetCorrectTimeConfig<T>(CorrectTimeConfig config, Action<ResultData<T>> onResult);

    void SetGps_Mode(GPSLocationInfo gpsLocationInfo, Action<ResultData<object>> onResult);

    void SetNTPInfo(Ntp config, Action<ResultData<object>> onResult);

    void GetNTPServiceInfo(Action<ResultData<NTPServiceInfo>> onResult);

    /// <summary>
    /// The reply payload of this setter is typed as int, unlike the object replies of the GPS and
    /// NTP setters.
    /// </summary>
    void SetNTPServiceInfo(NTPServiceInfo config, Action<ResultData<int>> onResult);
}
