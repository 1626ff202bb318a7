/*
 * Lets callers run a control on one device by naming the manager type. Each ControlRun call
 * creates a new TManager through its parameterless constructor and returns that manager's Run task
 * unchanged.
 */
using System.Threading.Tasks;
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Control;

/// <summary>
/// 对单台设备执行一次控制，返回结果码（0 成功）；群控时每台设备各跑一次
/// </summary>
public interface IControlManager<in TParam>
{
    Task<int> Run(DeviceModel deviceModel, TParam param);
}

public static class DeviceControlExtensions
{
    /// <summary>
    /// 用 <typeparamref name="TManager"/> 对该设备执行控制
    /// </summary>
    public static Task<int> ControlRun<TManager, TParam>(this DeviceModel deviceModel, TParam param)
        where TManager : IControlManager<TParam>, new()
    {
        return new TManager().Run(deviceModel, param);
    }
}
