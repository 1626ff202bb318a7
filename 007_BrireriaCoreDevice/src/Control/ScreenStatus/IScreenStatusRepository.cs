/*
 * Screen-state access in two styles. The Get/Set pairs report through a callback that carries the
 * gateway's ResultData. The three Task-returning setters suit batch work: each pairs the device
 * with its result code, so callers can match results after awaiting many devices together.
 */
using System;
using System.Threading.Tasks;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.ScreenStatus;

/// <summary>
/// 屏幕状态（正常/黑屏/关屏）、调节模式与定时方案
/// </summary>
public interface IScreenStatusRepository
{
    void GetScreenState(Action<ResultData<ScreenStatusData>> onResult);

    void SetScreenState(ScreenStatusData screenStatusData, Action<ResultData<ScreenStatusData>> onResult);

    void GetTimingScreenState(Action<ResultData<ScreenStatusSolution>> onResult);

    /// <summary>
    /// Unlike the other callback setters, the timing setter's callback carries no typed payload,
    /// only ResultData&lt;object&gt;.
    /// </summary>
    void SetTimingScreenState(ScreenStatusSolution solution, Action<ResultData<object>> onResult);

    void GetScreenStatusMode(Action<ResultData<ScreenStatusMode>> onResult);

    void SetScreenStatusMode(ScreenStatusMode screenStatusMode, Action<ResultData<ScreenStatusMode>> onResult);

    /// <summary>
    /// 批量设置用：返回设备与结果码（0 成功）
    /// </summary>
    Task<(DeviceModel Device, int Result)> SetScreenStatus(ScreenStatusData screenStatusData);

    Task<(DeviceModel Device, int Result)> SetScreenStatusMode(ScreenStatusMode screenStatusMode);

    Task<(DeviceModel Device, int Result)> SetTimingScreenStatus(ScreenStatusSolution solution);
}
