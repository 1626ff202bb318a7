/*
 * Brightness control for one device in two styles. Callback methods report a ResultData. Task
 * methods, meant for batch use, pair the device with a result code, so results from many devices
 * can be told apart.
 */
using System;
using System.Threading.Tasks;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.Brightness;

/// <summary>
/// 亮度控制
/// </summary>
public interface IBrightnessRepository
{
    /// <summary>
    /// Only this getter and GetBrightnessAcquicent accept a null onResult.
    /// </summary>
    void GetScreenBrightness(Action<ResultData<BrightValue>>? onResult);

    void SetScreenBrightness(BrightValue brightValue, Action<ResultData<BrightValue>> onResult);

    void GetBrightnessAcquicent(Action<ResultData<BrightnessAcquicent>>? onResult);

    void SetBrightnessAcquicent(BrightnessAcquicent brightnessAcquicent, Action<ResultData<BrightnessAcquicent>> onResult);

    void GetModel(Action<ResultData<BrightnessMode>> onResult);

    void SetModel(BrightnessMode model, Action<ResultData<BrightnessMode>> onResult);

    void GetAutoAdjustSolution(Action<ResultData<AutoBrightSolution>> onResult);

    void SetAutoAdjustSolution(AutoBrightSolution policy, Action<ResultData<AutoBrightSolution>> onResult);

    void GetTimesAdjustSolution(Action<ResultData<TimesBrightSolution>> onResult);

    void SetTimesAdjustSolution(TimesBrightSolution policy, Action<ResultData<TimesBrightSolution>> onResult);

    /// <summary>
    /// Sends a whole BrightSolution, with either the older conditions list or the newer segment
    /// config, rather than a single auto or timed plan.
    /// </summary>
    void SetBrightnessPolicy(BrightSolution policy, Action<ResultData<object>> onResult);

    /// <summary>
    /// 批量设置用：返回设备与结果码（0 成功）
    /// </summary>
    Task<(DeviceModel Device, int Result)> SetBrightness(BrightValue brightValue);

    /// <summary>
    /// Like SetBrightness, returns the device together with the code of its own request, so a
    /// caller awaiting many tasks can match each result to its device.
    /// </summary>
    Task<(DeviceModel Device, int Result)> SetBrightnessModel(BrightnessMode model);

    Task<(DeviceModel Device, int Result)> SetBrightnessTime(TimesBrightSolution policy);

    /// <summary>
    /// 先下发光感采集参数，再下发自动亮度方案；结果码取自方案
    /// </summary>
    Task<(DeviceModel Device, int Result)> SetBrightnessAuto(AutoBrightSolution policy, BrightnessAcquicent brightnessAcquicent);
}
