/*
 * Maps input-source operations onto GET and POST calls under /terminal/core/v1/video through two
 * private helpers around the GatewayProtocol singleton. Results go to onResult unchanged, and a
 * null onResult is tolerated. Several paths are shared between a read and a write. Some request
 * bodies are bare values rather than models.
 */
using System;
using System.Collections.Generic;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace brireria.Core.Device.Control.VideoSource;

/// <summary>
/// 输入源，经网关读写：/video/source 保存当前源配置（切换后终端推送 screen_source_state_change）；结果原样交给回调
/// </summary>
public class VideoSourceRepository : BaseRepository, IVideoSourceRepository
{
    private const string Video = "/terminal/core/v1/video";

    public VideoSourceRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    private void Get<T>(string path, Action<ResultData<T>> onResult) =>
        GatewayProtocol.Instance.GetAsync<T>(result => onResult?.Invoke(result), DeviceModel, path);

    private void Post<T>(string path, object data, Action<ResultData<T>> onResult) =>
        GatewayProtocol.Instance.PostAsync<T>(result => onResult?.Invoke(result), DeviceModel, path, null, data);

    public void GetVideoMode(Action<ResultData<VideoMode>> onResult) => Get(Video + "/mode", onResult);

    public void SetVideoMode(VideoMode videoMode, Action<ResultData<object>> onResult) => Post(Video + "/mode", videoMode, onResult);

    public void GetALLVideoSourceInfo(Action<ResultData<AllVideoSourceInfo>> onResult) => Get(Video + "/source/list", onResult);

    /// <summary>
    /// The index is wrapped in an anonymous object, so it is sent under a source key, for example
    /// source = 2.
    /// </summary>
    public void SwitchSource(int sourceIndex, Action<ResultData<object>> onResult) => Post(Video + "/source", new { source = sourceIndex }, onResult);

    /// <summary>
    /// HDMI config lives at /source/config, separate from the /source path that SwitchSource posts
    /// to.
    /// </summary>
    public void GetHDMIConfig(Action<ResultData<VideoSourceConfigData>> onResult) => Get(Video + "/source/config", onResult);

    public void SetHDMIConfig(VideoSourceConfigData configData, Action<ResultData<object>> onResult) => Post(Video + "/source/config", configData, onResult);

    public void GetVideoPolicy(Action<ResultData<VideoConditions>> onResult) => Get(Video + "/policy", onResult);

    /// <summary>
    /// The policy reply is parsed as VideoConditions, the same type that is sent.
    /// </summary>
    public void SetVideoPolicy(VideoConditions conditions, Action<ResultData<VideoConditions>> onResult) => Post(Video + "/policy", conditions, onResult);

    public void GetVideoSouthMode(Action<ResultData<int>> onResult) => Get(Video + "/source/priority", onResult);

    /// <summary>
    /// mode is posted as a bare int, not wrapped like the source index. For example, 2 selects
    /// outside source first.
    /// </summary>
    public void SetVideoSouthMode(int mode, Action<ResultData<object>> onResult) => Post(Video + "/source/priority", mode, onResult);

    public void GetResolution(Action<ResultData<string>> onResult) => Get(Video + "/resolution", onResult);

    /// <summary>
    /// The resolution goes out wrapped in ResulutionData, while the read side returns a plain
    /// string.
    /// </summary>
    public void SetResolution(ResulutionData resolution, Action<ResultData<object>> onResult) => Post(Video + "/resolution", resolution, onResult);

    public void GetSupportedResolution(Action<ResultData<List<string>>> onResult) => Get(Video + "/resolution/supported", onResult);

    /// <summary>
    /// Custom resolution has its own sub-path and a typed reply.
    /// </summary>
    public void SetRecCustomResolution(RecCustomResolution resolution, Action<ResultData<RecCustomResolution>> onResult) => Post(Video + "/resolution/custom", resolution, onResult);

    public void GetEDIDConfig(Action<ResultData<EDIDConfig>> onResult) => Get(Video + "/edid", onResult);

    public void SetEDIDConfig(EDIDConfig config, Action<ResultData<object>> onResult) => Post(Video + "/edid", config, onResult);

    public void GetVideoZoom(Action<ResultData<int>> onResult) => Get(Video + "/zoom", onResult);

    /// <summary>
    /// Zoom is posted as a bare int, like the priority mode.
    /// </summary>
    public void SetVideoZoom(int zoom, Action<ResultData<object>> onResult) => Post(Video + "/zoom", zoom, onResult);
}
