using System;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.Brightness;

/// <summary>
/// 亮度控制
/// </summary>
public interface IBrightnessRepository
{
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

    void SetBrightnessPolicy(BrightSolution policy, Action<ResultData<object>> onResult);
}
