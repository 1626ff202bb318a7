/*
 * Implements the power-control repository with canned results instead of device traffic. Every
 * getter reports success with a freshly built model, and every setter reports success by echoing
 * back exactly the object it received. No state is kept between calls, so a value passed to a
 * setter is never returned by a later getter. Each result reaches the caller through ToUiThread,
 * inherited from BaseRepository. GetFunpowerInfo is the only method that defers this, by 500 ms.
 */
using System;
using Brireria.Core.Device.Control.Power.Model;
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Util;

namespace Brireria.Core.Device.Control.Power;

/// <summary>
/// The constructor only forwards the device model to BaseRepository; this class declares no fields
/// of its own.
/// </summary>
public  class DemoPowerRepository(DeviceModel deviceModel) : BaseRepository(deviceModel), IPowerRepository
{

    public void GetPowerMode(Action<ResultData<PowerMode>> onResult)
    {
        ToUiThread(onResult, ResultData<PowerMode>.Success(new PowerMode()));
    }


    public void SetPowerMode(PowerMode mode, Action<ResultData<PowerMode>> onResult)
    {
        ToUiThread(onResult, ResultData<PowerMode>.Success(mode));
    }


    public void GetRelayPowerInfo(Action<ResultData<RelayPowerInfo>> onResult)
    {
        // Returns a single relay entry with Status 1 and PowerIndex -1. Its name is looked up in
        // the resource dictionary on every call, so it follows the language active at that moment.
        ToUiThread(onResult, ResultData<RelayPowerInfo>.Success(new RelayPowerInfo()
        {
            RelayStatus = new List<RelayPower>() { new RelayPower()
        {
                Name = ResourceDictionaryManager.GetResource("Control_ScreenPower"), Status = 1,PowerIndex = -1} }
        }));

    }


    public void SetRelayPowerLable(RelayPowerInfo lable, Action<ResultData<RelayPowerInfo>> onResult)
    {
        ToUiThread(onResult, ResultData<RelayPowerInfo>.Success(lable));
    }


    public void SetRelayPowerInfo(List<RelayPower> statu, Action<ResultData<List<RelayPower>>> onResult)
    {
        ToUiThread(onResult, ResultData<List<RelayPower>>.Success(statu));
    }


    public void GetRelayPowerPolicy(Action<ResultData<RelayPowerPolicy>> onResult)
    {
        ToUiThread(onResult, ResultData<RelayPowerPolicy>.Success(new()));
    }


    /// <summary>
    /// A null policy is not rejected; it is passed into the success result unchanged.
    /// </summary>
    public void SetRelayPowerPolicy(List<ConditionForRelay>? policy, Action<ResultData<List<ConditionForRelay>>> onResult)
    {
        ToUiThread(onResult, ResultData<List<ConditionForRelay>>.Success(policy));
    }


    public void GetFunDelayTime(Action<ResultData<FunctionDelayTime>> onResult)
    {
        ToUiThread(onResult, ResultData<FunctionDelayTime>.Success(new()));
    }

    public void SetFunDelayTime(FunctionDelayTime time, Action<ResultData<FunctionDelayTime>> onResult)
    {
        ToUiThread(onResult, ResultData<FunctionDelayTime>.Success(time));
    }

    public void GetFunpowerInfo(Action<ResultData<FunPowerInfo>> onResult)
    {
        // The configuration is read synchronously before the delay starts. The result therefore
        // reflects the configuration at call time, and the method returns before the callback
        // runs.
        var funPowerInfo = ProductModelConfigHelper.GetFunPowerInfo();
        // The callback is deferred by at least 500 ms in a continuation. Even then, the result is
        // handed to ToUiThread rather than invoked directly.
        Task.Delay(500).ContinueWith(_ =>
        {
            ToUiThread(onResult, ResultData<FunPowerInfo>.Success(funPowerInfo));
        });
    }

    public void SetFunpowerInfo(List<FunPowerDataForSet> dataSet, Action<ResultData<List<FunPowerDataForSet>>> onResult)
    {
        ToUiThread(onResult, ResultData<List<FunPowerDataForSet>>.Success(dataSet));
    }

    public void SetFunPowerLable(List<FunPowerLableSet> dataSet, Action<ResultData<List<FunPowerLableSet>>> onResult)
    {

        ToUiThread(onResult, ResultData<List<FunPowerLableSet>>.Success(dataSet));
    }

    public void SetFunPowerInfoByPowerIndex(List<FunPowerInfoSet> dataSet, Action<ResultData<List<FunPowerInfoSet>>> onResult)
    {
        ToUiThread(onResult, ResultData<List<FunPowerInfoSet>>.Success(dataSet));
    }


    public void GetFunPowerInfoFromLCT(Action<ResultData<FunPowerInfoForLCT>> onResult)
    {
        ToUiThread(onResult, ResultData<FunPowerInfoForLCT>.Success(new()));
    }

    /// <summary>
    /// This overload of SetFunPowerLable takes the LCT model instead of a list. Like the list
    /// version, it only echoes its argument.
    /// </summary>
    public void SetFunPowerLable(FunPowerInfoForLCT infoLCT, Action<ResultData<FunPowerInfoForLCT>> onResult)
    {
        ToUiThread(onResult, ResultData<FunPowerInfoForLCT>.Success(infoLCT));
    }

    public void GetFunpowerPolicy(Action<ResultData<FunPowerPolicy>> onResult)
    {
        ToUiThread(onResult, ResultData<FunPowerPolicy>.Success(new()));
    }

    public void SetFunPowerPolicy(List<FunPowerCondition> policy, Action<ResultData<List<FunPowerCondition>>> onResult)
    {
        ToUiThread(onResult, ResultData<List<FunPowerCondition>>.Success(policy));
    }


    public void GetPowerLabelConfigPolicy(Action<ResultData<PowerLabelConfigPolicy>> onResult)
    {
        ToUiThread(onResult, ResultData<PowerLabelConfigPolicy>.Success(new()));
    }


    public void SetPowerLabelConfigPolicy(PowerLabelConfigPolicy policy, Action<ResultData<PowerLabelConfigPolicy>> onResult)
    {
        ToUiThread(onResult, ResultData<PowerLabelConfigPolicy>.Success(policy));
    }
}
