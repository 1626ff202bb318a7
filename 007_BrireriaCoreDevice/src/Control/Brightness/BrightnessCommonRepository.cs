/*
 * Base class for brightness repositories that talk to a device through the gateway singleton. The
 * brightness value and the environment-argument settings are read and written here against fixed
 * v1 paths. Mode and policy calls are left abstract. Each callback method passes the gateway
 * result through unchanged. The Task-returning Set methods wrap those callbacks through
 * ToBatchResult, so a caller can await a pair of device and result code.
 */
using System;
using System.Threading.Tasks;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace brireria.Core.Device.Control.Brightness;

public abstract class BrightnessCommonRepository : BaseRepository, IBrightnessRepository
{
    public abstract void GetModel(Action<ResultData<BrightnessMode>> onResult);
    public abstract void SetModel(BrightnessMode model,Action<ResultData<BrightnessMode>> onResult);
    public abstract void GetAutoAdjustSolution(Action<ResultData<AutoBrightSolution>> onResult);

    public BrightnessCommonRepository(DeviceModel deviceModel) : base(deviceModel)
    {

    }

    /// <summary>
    /// 获取亮度
    /// </summary>
    /// <param name="onResult"></param>
    public virtual void GetScreenBrightness(Action<ResultData<BrightValue>>? onResult)
    {
        GatewayProtocol.Instance.GetAsync<BrightValue>(new GatewayProtocolCallBack<BrightValue>(result =>
        {
            // A null callback still sends the request and simply drops the response.
            onResult?.Invoke(result);
        }), DeviceModel, "/terminal/core/v1/brightness");
    }

    public virtual void SetScreenBrightness(BrightValue brightValue, Action<ResultData<BrightValue>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<BrightValue>(new GatewayProtocolCallBack<BrightValue>(result =>
        {
            onResult?.Invoke(result);
        }), DeviceModel, "/terminal/core/v1/brightness", null, brightValue);
    }

    public virtual void GetBrightnessAcquicent(Action<ResultData<BrightnessAcquicent>>? onResult)
    {
        GatewayProtocol.Instance.GetAsync<BrightnessAcquicent>(new GatewayProtocolCallBack<BrightnessAcquicent>(result =>
        {
            onResult?.Invoke(result);
        }), DeviceModel, "/terminal/core/v1/brightness/env/arg");
    }

    public virtual void SetBrightnessAcquicent(BrightnessAcquicent brightnessAcquicent, Action<ResultData<BrightnessAcquicent>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<BrightnessAcquicent>(new GatewayProtocolCallBack<BrightnessAcquicent>(result =>
        {
            onResult?.Invoke(result);
        }), DeviceModel, "/terminal/core/v1/brightness/env/arg", null, brightnessAcquicent);
    }

    public abstract void SetAutoAdjustSolution(AutoBrightSolution policy,Action<ResultData<AutoBrightSolution>> onResult);
    public abstract void GetTimesAdjustSolution(Action<ResultData<TimesBrightSolution>> onResult);
    public abstract void SetTimesAdjustSolution(TimesBrightSolution policy, Action<ResultData<TimesBrightSolution>> onResult);
    public abstract void SetBrightnessPolicy(BrightSolution policy, Action<ResultData<object>> onResult);

    public Task<(DeviceModel Device, int Result)> SetBrightness(BrightValue brightValue) =>
        ToBatchResult<BrightValue>(onResult => SetScreenBrightness(brightValue, onResult));

    public Task<(DeviceModel Device, int Result)> SetBrightnessModel(BrightnessMode model) =>
        ToBatchResult<BrightnessMode>(onResult => SetModel(model, onResult));

    public Task<(DeviceModel Device, int Result)> SetBrightnessTime(TimesBrightSolution policy) =>
        ToBatchResult<TimesBrightSolution>(onResult => SetTimesAdjustSolution(policy, onResult));

    /// <summary>
    /// Both posts go to the same device, but only the auto-policy response settles the returned
    /// task.
    /// </summary>
    public Task<(DeviceModel Device, int Result)> SetBrightnessAuto(AutoBrightSolution policy, BrightnessAcquicent brightnessAcquicent)
    {
        // The environment argument is posted with an empty callback and is not awaited. Its
        // outcome never reaches the returned code, and the auto-policy post does not wait for it.
        SetBrightnessAcquicent(brightnessAcquicent, _ => { });
        return ToBatchResult<AutoBrightSolution>(onResult => SetAutoAdjustSolution(policy, onResult));
    }

    /// <summary>
    /// 把回调式接口转为批量结果：无结果时记为 -1（失败）
    /// </summary>
    private Task<(DeviceModel Device, int Result)> ToBatchResult<T>(Action<Action<ResultData<T>>> send)
    {
        // RunContinuationsAsynchronously keeps code awaiting this task from running inline inside
        // the gateway callback.
        var tcs = new TaskCompletionSource<(DeviceModel Device, int Result)>(TaskCreationOptions.RunContinuationsAsynchronously);
        // TrySetResult lets only the first response settle the task. A null result maps to -1;
        // otherwise the response Code is used, so a reply with Code 0 yields (DeviceModel, 0). If
        // send never invokes its callback, the task stays pending.
        send(result => tcs.TrySetResult((DeviceModel, result?.Code ?? -1)));
        return tcs.Task;
    }
}
