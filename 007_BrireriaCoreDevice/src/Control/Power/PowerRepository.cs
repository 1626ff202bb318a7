/*
 * Implements power control as one gateway request per method, each path built under the core v1
 * power prefix and bound to the DeviceModel given to BaseRepository through the primary
 * constructor. Get and Post pass the gateway's ResultData straight to the callback, and no state
 * is kept between calls. Depending on the endpoint, setters post either a wrapper object or a bare
 * list, and expect the same type back.
 */
using System;
using System.Collections.Generic;
using Brireria.Core.Device.Control.Power.Model;
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.Control.Power;

/// <summary>
/// 电源控制（控制模式、继电器、多功能卡电源及其定时策略），经网关读写；结果原样交给回调
/// </summary>
public class PowerRepository(DeviceModel deviceModel) : BaseRepository(deviceModel), IPowerRepository
{
    private const string Power = "/terminal/core/v1/power";

    /// <summary>
    /// GET with no parameters; the ?. guard tolerates a null onResult.
    /// </summary>
    private void Get<T>(string path, Action<ResultData<T>> onResult) =>
        GatewayProtocol.Instance.GetAsync<T>(result => onResult?.Invoke(result), DeviceModel, path);

    /// <summary>
    /// One type argument covers both body and reply, so every setter expects the terminal to answer
    /// in the shape it sent: a List&lt;RelayPower&gt; posted to relay/status is decoded as a
    /// List&lt;RelayPower&gt;.
    /// </summary>
    private void Post<T>(string path, T data, Action<ResultData<T>> onResult) =>
        GatewayProtocol.Instance.PostAsync<T>(result => onResult?.Invoke(result), DeviceModel, path, null, data);

    public void GetPowerMode(Action<ResultData<PowerMode>> onResult) => Get(Power + "/mode", onResult);

    public void SetPowerMode(PowerMode mode, Action<ResultData<PowerMode>> onResult) => Post(Power + "/mode", mode, onResult);

    public void GetRelayPowerInfo(Action<ResultData<RelayPowerInfo>> onResult) => Get(Power + "/relay", onResult);

    /// <summary>
    /// Sends the whole RelayPowerInfo, statuses included, to the label endpoint.
    /// </summary>
    public void SetRelayPowerLable(RelayPowerInfo info, Action<ResultData<RelayPowerInfo>> onResult) => Post(Power + "/relay/label", info, onResult);

    public void SetRelayPowerInfo(List<RelayPower> info, Action<ResultData<List<RelayPower>>> onResult) => Post(Power + "/relay/status", info, onResult);

    public void GetRelayPowerPolicy(Action<ResultData<RelayPowerPolicy>> onResult) => Get(Power + "/relay/policy", onResult);

    /// <summary>
    /// Posts the bare list even though GetRelayPowerPolicy reads it wrapped in RelayPowerPolicy.
    /// </summary>
    public void SetRelayPowerPolicy(List<ConditionForRelay> policy, Action<ResultData<List<ConditionForRelay>>> onResult) => Post(Power + "/relay/policy", policy, onResult);

    public void GetFunDelayTime(Action<ResultData<FunctionDelayTime>> onResult) => Get(Power + "/function/delay", onResult);

    public void SetFunDelayTime(FunctionDelayTime time, Action<ResultData<FunctionDelayTime>> onResult) => Post(Power + "/function/delay", time, onResult);

    public void GetFunpowerInfo(Action<ResultData<FunPowerInfo>> onResult) => Get(Power + "/function", onResult);

    public void SetFunpowerInfo(List<FunPowerDataForSet> info, Action<ResultData<List<FunPowerDataForSet>>> onResult) => Post(Power + "/function/status", info, onResult);

    /// <summary>
    /// This overload takes a list and goes to function/label; the overload taking
    /// FunPowerInfoForLCT goes to function/lct, so the argument type selects the endpoint.
    /// </summary>
    public void SetFunPowerLable(List<FunPowerLableSet> dataSet, Action<ResultData<List<FunPowerLableSet>>> onResult) => Post(Power + "/function/label", dataSet, onResult);

    public void SetFunPowerInfoByPowerIndex(List<FunPowerInfoSet> dataSet, Action<ResultData<List<FunPowerInfoSet>>> onResult) => Post(Power + "/function/index", dataSet, onResult);

    public void GetFunPowerInfoFromLCT(Action<ResultData<FunPowerInfoForLCT>> onResult) => Get(Power + "/function/lct", onResult);

    /// <summary>
    /// Writes back the same LCT card shape that GetFunPowerInfoFromLCT reads.
    /// </summary>
    public void SetFunPowerLable(FunPowerInfoForLCT info, Action<ResultData<FunPowerInfoForLCT>> onResult) => Post(Power + "/function/lct", info, onResult);

    public void GetFunpowerPolicy(Action<ResultData<FunPowerPolicy>> onResult) => Get(Power + "/function/policy", onResult);

    public void SetFunPowerPolicy(List<FunPowerCondition> policy, Action<ResultData<List<FunPowerCondition>>> onResult) => Post(Power + "/function/policy", policy, onResult);

    public void GetPowerLabelConfigPolicy(Action<ResultData<PowerLabelConfigPolicy>> onResult) => Get(Power + "/label/policy", onResult);

    public void SetPowerLabelConfigPolicy(PowerLabelConfigPolicy policy, Action<ResultData<PowerLabelConfigPolicy>> onResult) => Post(Power + "/label/policy", policy, onResult);
}
