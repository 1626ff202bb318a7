/*
 * Color temperature contract: read the supported range or the current value, write a value with a
 * callback, or write it as a task that pairs the device with its result code.
 */
using System;
using System.Threading.Tasks;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.ColorTemperature;

/// <summary>
/// 色温控制
/// </summary>
public interface IColorTemperatureRepository
{
    void GetColorTemperatureRange(Action<ResultData<ColorTemperatureDataRange>>? onResult);
    void GetColorTemperature(Action<ResultData<ColorTemperatureData>>? onResult);
    void SetColorTemperature(ColorTemperatureData obj, Action<ResultData<ColorTemperatureData>>? onResult);

    /// <summary>
    /// 批量设置用：返回设备与结果码（0 成功）
    /// </summary>
    Task<(DeviceModel Device, int Result)> SetColorTemperature(ColorTemperatureData obj);
}
