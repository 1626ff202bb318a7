/*
 * Reboot control that reports every outcome through an onResult callback instead of a return
 * value. It includes two Reboot overloads, one plain and one taking a RebootData.
 */
using System;
using brireria.Core.Device.Control.Reboot.Model;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.Reboot;

/// <summary>
/// 重启控制（立即、应急、定时）
/// </summary>
public interface IRebootRepository
{
    void Reboot(Action<ResultData<object>> onResult);
    void EmergencyReboot(Action<ResultData<object>> onResult);
    void GetRebootSolution(Action<ResultData<RebootData>> onResult);
    void SetRebootSolution(RebootData rebootData, Action<ResultData<RebootData>> onResult);
    void Reboot(RebootData rebootData, Action<ResultData<object>> onResult);
}
