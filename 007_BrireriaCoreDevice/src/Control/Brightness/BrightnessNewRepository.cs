/*
 * Implements the brightness repository against the gateway, using the v2 mode path for the
 * brightness mode and v1 paths for the auto and timing policies. Most methods hand the gateway
 * result straight to the caller. GetModel rebuilds the response into a BrightnessMode.
 * SetBrightnessPolicy splits one combined BrightSolution into an auto policy and a timing policy,
 * posts them one after the other, and reports a single combined code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Brireria.Base.Log;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace brireria.Core.Device.Control.Brightness;

public class BrightnessNewRepository : BrightnessCommonRepository
{
    public BrightnessNewRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    /// <summary>
    /// 获取模式
    /// </summary>
    /// <param name="onResult"></param>
    public override void GetModel(Action<ResultData<BrightnessMode>> onResult)
    {
        GatewayProtocol.Instance.GetAsync<BrightnessNewMode>(new GatewayProtocolCallBack<BrightnessNewMode>(result =>
        {
            // Logs the response message with the device serial before mapping; DeviceModel is
            // null-checked here only for the log text.
            NLogHelper.LogInfo(LogModuleType.VPlayer,$"{this.DeviceModel?.Sn} 获取亮度模式 V2 msg:{result.Message}");
            // Only a success with non-null Data becomes a Success, and it carries just
            // AdjustModel. Anything else becomes an Error that keeps the gateway code, original
            // message, original data and Sn.
            onResult?.Invoke(result.IsSuccess && result.Data != null
                ? ResultData<BrightnessMode>.Success(new BrightnessMode()
                {
                    AdjustModel = result.Data.AdjustModel
                },result.OriginalMessage,result.OriginalData,result.Sn)
                : ResultData<BrightnessMode>.Error(result.Code,result.OriginalMessage,result.OriginalData,result.Sn)); 
        }), DeviceModel, "/terminal/core/v2/brightness/mode");
    }

    /// <summary>
    /// 设置模式
    /// </summary>
    /// <param name="onResult"></param>
    public override void SetModel(BrightnessMode model, Action<ResultData<BrightnessMode>> onResult)
    {
        // The request body is a BrightnessNewMode holding only AdjustModel, while the response is
        // read as BrightnessMode and passed through unchanged.
        var param = new BrightnessNewMode
        {
            AdjustModel = model.AdjustModel
        };

        GatewayProtocol.Instance.PostAsync<BrightnessMode>(new GatewayProtocolCallBack<BrightnessMode>(result =>
        {
            onResult?.Invoke(result);
        }), DeviceModel, "/terminal/core/v2/brightness/mode", null, param);
    }

    /// <summary>
    /// 获取亮度方案自动
    /// </summary>
    /// <param name="onResult"></param>
    public override void GetAutoAdjustSolution(Action<ResultData<AutoBrightSolution>> onResult)
    {
        GatewayProtocol.Instance.GetAsync<AutoBrightSolution>(new GatewayProtocolCallBack<AutoBrightSolution>(result =>
        {
            onResult?.Invoke(result);
        }), DeviceModel, "/terminal/core/v1/brightness/auto-policy");
    }

    public override void SetAutoAdjustSolution(AutoBrightSolution policy,Action<ResultData<AutoBrightSolution>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<AutoBrightSolution>(new GatewayProtocolCallBack<AutoBrightSolution>(result =>
        {
            onResult?.Invoke(result);
        }), DeviceModel, "/terminal/core/v1/brightness/auto-policy", null, policy);
    }

    public override void GetTimesAdjustSolution(Action<ResultData<TimesBrightSolution>> onResult)
    {
        GatewayProtocol.Instance.GetAsync<TimesBrightSolution>(new GatewayProtocolCallBack<TimesBrightSolution>(result =>
        {
            onResult?.Invoke(result);
        }), DeviceModel, "/terminal/core/v1/brightness/timing-policy");
    }

    public override void SetTimesAdjustSolution(TimesBrightSolution policy, Action<ResultData<TimesBrightSolution>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<TimesBrightSolution>(new GatewayProtocolCallBack<TimesBrightSolution>(result =>
        {
            onResult?.Invoke(result);
        }), DeviceModel, "/terminal/core/v1/brightness/timing-policy", null, policy);
    }

    //设置亮度方案
    public override void SetBrightnessPolicy(BrightSolution policy, Action<ResultData<object>> onResult)
    {

        // The segments are copied into a new list, or an empty list when the segment config or its
        // segments are absent. Start and end time come from the first TYPE_AUTO condition; with no
        // such condition both are null.
        var autoPolicy = new AutoBrightSolution
        {
            SegmentList = policy.SegmentConfig?.Segments?.ToList() ?? new List<Segment>(),
            OpticalFailureInfo = policy.SegmentConfig?.OpticalFailureInfo,
            StartTime = policy.Conditions.FirstOrDefault(x => x.ConditionType == ConditionType.TYPE_AUTO)?.StartTime,
            EndTime = policy.Conditions.FirstOrDefault(x => x.ConditionType == ConditionType.TYPE_AUTO)?.EndTime
        };
        // Each TYPE_TIMING condition becomes one TimeCondition. Its brightness is the first entry
        // of Args, or 0 when Args is null or empty, and Enable copies IsConditionEnable.
        var timesPolicy = new TimesBrightSolution
        {
            Conditions = policy.Conditions.Where(x => x.ConditionType == ConditionType.TYPE_TIMING)
                .Select(x => new TimeCondition
                {
                    Cron = x.Cron,
                    StartTime = x.StartTime,
                    EndTime = x.EndTime,
                    ScreenBrightness = x.Args?.FirstOrDefault() ?? 0,
                    Enable = x.IsConditionEnable
                }).ToList()
        };

        // The timing policy is posted only after the auto-policy response arrives, and it is sent
        // whatever that response says.
        GatewayProtocol.Instance.PostAsync<AutoBrightSolution>(new GatewayProtocolCallBack<AutoBrightSolution>(autoResult =>
        {
            GatewayProtocol.Instance.PostAsync<TimesBrightSolution>(new GatewayProtocolCallBack<TimesBrightSolution>(timesResult =>
            {
                // The combined code is 0 only when both posts succeed, else -1: auto success with
                // timing failure gives -1. Message, data and Sn come from the auto response alone.
                onResult?.Invoke(ResultData<object>.Create(autoResult.IsSuccess && timesResult.IsSuccess ? 0 : -1, null, autoResult.OriginalMessage, autoResult.OriginalData, autoResult.Sn));
            }), DeviceModel, "/terminal/core/v1/brightness/timing-policy", null,timesPolicy);
        }), DeviceModel, "/terminal/core/v1/brightness/auto-policy", null, autoPolicy);
    }
}
