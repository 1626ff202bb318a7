/*
 * Contract for peripheral reads and writes in callback style. Every member returns void and
 * delivers a ResultData to onResult, and each setter takes the whole request model.
 */
using System;
using System.Collections.Generic;
using Brireria.Core.Device.Control.ExternalDevice.Model;
using Brireria.Core.Device.Control.TimeManager.Model;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.ExternalDevice;

/// <summary>
/// 外接设备（传感器、射频、LoRa）
/// </summary>
public interface IExternalDeviceRepository
{
    void GetMFNSensorInfo(Action<ResultData<List<MFNSensorList>>> onResult);
    void GetRFInfo(Action<ResultData<RFManageInfo>> onResult);
    void GetSensorInfo(Action<ResultData<SensorList>> onResult);
    void GetSensorPath(Action<ResultData<SensorCheckPath>> onResult);
    /// <summary>
    /// Yields a LoraInfo model, not a bool.
    /// </summary>
    void IsSupportLora(Action<ResultData<LoraInfo>> onResult);
    void SetRFInfo(RFManageInfo reqData, Action<ResultData<object>> onResult);
    void SetSensorInfo(SensorList reqData, Action<ResultData<SensorList>> onResult);
    void SetSensorUpdateConfig(SensorUpdateConfig reqData, Action<ResultData<SensorUpdateConfig>> onResult);
}
