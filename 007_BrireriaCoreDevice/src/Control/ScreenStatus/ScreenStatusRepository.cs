/*
 * Maps each screen-state operation onto one of three gateway paths under
 * /terminal/core/v1/screen/status, using the GatewayProtocol singleton. Callback methods pass the
 * result straight to onResult and tolerate a null callback. The batch setters await PostTask and
 * return the device together with the response Code.
 */
using System;
using System.Threading.Tasks;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace brireria.Core.Device.Control.ScreenStatus;

/// <summary>
/// 屏幕状态，经网关读写；结果原样交给回调，批量接口返回网关的 code
/// </summary>
public class ScreenStatusRepository : BaseRepository, IScreenStatusRepository
{
    /// <summary>
    /// Status, adjust mode and timing policy each use one path for both the read (GET) and the
    /// write (POST).
    /// </summary>
    private const string StatusPath = "/terminal/core/v1/screen/status";
    private const string ModePath = "/terminal/core/v1/screen/status/mode";
    private const string PolicyPath = "/terminal/core/v1/screen/status/policy";

    public ScreenStatusRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    /// <summary>
    /// onResult?.Invoke lets a caller pass a null callback; the request is still issued and the
    /// reply is dropped.
    /// </summary>
    public void GetScreenState(Action<ResultData<ScreenStatusData>> onResult) =>
        GatewayProtocol.Instance.GetAsync<ScreenStatusData>(result => onResult?.Invoke(result), DeviceModel, StatusPath);

    public void SetScreenState(ScreenStatusData screenStatusData, Action<ResultData<ScreenStatusData>> onResult) =>
        GatewayProtocol.Instance.PostAsync<ScreenStatusData>(result => onResult?.Invoke(result), DeviceModel, StatusPath, null, screenStatusData);

    public void GetTimingScreenState(Action<ResultData<ScreenStatusSolution>> onResult) =>
        GatewayProtocol.Instance.GetAsync<ScreenStatusSolution>(result => onResult?.Invoke(result), DeviceModel, PolicyPath);

    public void SetTimingScreenState(ScreenStatusSolution solution, Action<ResultData<object>> onResult) =>
        GatewayProtocol.Instance.PostAsync<object>(result => onResult?.Invoke(result), DeviceModel, PolicyPath, null, solution);

    public void GetScreenStatusMode(Action<ResultData<ScreenStatusMode>> onResult) =>
        GatewayProtocol.Instance.GetAsync<ScreenStatusMode>(result => onResult?.Invoke(result), DeviceModel, ModePath);

    public void SetScreenStatusMode(ScreenStatusMode screenStatusMode, Action<ResultData<ScreenStatusMode>> onResult) =>
        GatewayProtocol.Instance.PostAsync<ScreenStatusMode>(result => onResult?.Invoke(result), DeviceModel, ModePath, null, screenStatusMode);

    /// <summary>
    /// ConfigureAwait(false) keeps the continuation from returning to the caller's synchronization
    /// context. The payload type is object because only Code is read.
    /// </summary>
    public async Task<(DeviceModel Device, int Result)> SetScreenStatus(ScreenStatusData screenStatusData) =>
        (DeviceModel, (await GatewayProtocol.Instance.PostTask<object>(DeviceModel, StatusPath, null, screenStatusData).ConfigureAwait(false)).Code);

    public async Task<(DeviceModel Device, int Result)> SetScreenStatusMode(ScreenStatusMode screenStatusMode) =>
        (DeviceModel, (await GatewayProtocol.Instance.PostTask<object>(DeviceModel, ModePath, null, screenStatusMode).ConfigureAwait(false)).Code);

    /// <summary>
    /// Posts to the same policy path as SetTimingScreenState, so both write the same solution.
    /// </summary>
    public async Task<(DeviceModel Device, int Result)> SetTimingScreenStatus(ScreenStatusSolution solution) =>
        (DeviceModel, (await GatewayProtocol.Instance.PostTask<object>(DeviceModel, PolicyPath, null, solution).ConfigureAwait(false)).Code);
}
