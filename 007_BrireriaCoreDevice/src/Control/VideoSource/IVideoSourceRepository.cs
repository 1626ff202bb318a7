/*
 * Input-source access in which every member is a void call reporting through onResult. Some
 * payloads are bare values rather than models: an int for the source index, priority mode and
 * zoom; a string for the resolution; and a list of strings for the supported resolutions.
 */
using System;
using System.Collections.Generic;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.VideoSource;

/// <summary>
/// 输入源：调节模式、源列表与切换、HDMI 配置、定时方案、内外源优先、分辨率、EDID、缩放
/// </summary>
public interface IVideoSourceRepository
{
    void GetVideoMode(Action<ResultData<VideoMode>> onResult);

    void SetVideoMode(VideoMode videoMode, Action<ResultData<object>> onResult);

    void GetALLVideoSourceInfo(Action<ResultData<AllVideoSourceInfo>> onResult);

    /// <summary>
    /// sourceIndex is a plain int; the implementation wraps it in an object before posting.
    /// </summary>
    void SwitchSource(int sourceIndex, Action<ResultData<object>> onResult);

    void GetHDMIConfig(Action<ResultData<VideoSourceConfigData>> onResult);

    void SetHDMIConfig(VideoSourceConfigData configData, Action<ResultData<object>> onResult);

    void GetVideoPolicy(Action<ResultData<VideoConditions>> onResult);

    void SetVideoPolicy(VideoConditions conditions, Action<ResultData<VideoConditions>> onResult);

    /// <summary>
    /// The int follows the VideoSouthModes values, for example 2 for outside source first.
    /// </summary>
    void GetVideoSouthMode(Action<ResultData<int>> onResult);

    void SetVideoSouthMode(int mode, Action<ResultData<object>> onResult);

    void GetResolution(Action<ResultData<string>> onResult);

    void SetResolution(ResulutionData resolution, Action<ResultData<object>> onResult);

    void GetSupportedResolution(Action<ResultData<List<string>>> onResult);

    /// <summary>
    /// Like SetVideoPolicy, this setter's callback carries a typed payload; the other setters use
    /// object.
    /// </summary>
    void SetRecCustomResolution(RecCustomResolution resolution, Action<ResultData<RecCustomResolution>> onResult);

    void GetEDIDConfig(Action<ResultData<EDIDConfig>> onResult);

    void SetEDIDConfig(EDIDConfig config, Action<ResultData<object>> onResult);

    void GetVideoZoom(Action<ResultData<int>> onResult);

    void SetVideoZoom(int zoom, Action<ResultData<object>> onResult);
}
