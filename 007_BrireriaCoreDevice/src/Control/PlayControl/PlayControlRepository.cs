/*
 * Implements the play-control interface as thin wrappers over the shared GatewayProtocol instance,
 * bound to the DeviceModel held by BaseRepository. Most methods build a path under the core v1
 * prefix and go through the private Get or Post helpers, which pass the gateway's ResultData
 * straight to the caller's callback. File transfer and screenshot bytes go directly to the
 * gateway's download and upload calls on the tools path instead. No state is kept between calls,
 * so requests can be issued in any order and each reply stands on its own.
 */
using System;
using System.Collections.Generic;
using Brireria.Base.Network.Http.Interface;
using brireria.Core.Device.Control.Play;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using FileModel = Brireria.Core.Device.Control.PlayControl.Model;

namespace brireria.Core.Device.Control.PlayControl;

/// <summary>
/// 播放控制，经终端网关读写；每个方法一次请求，结果原样交给回调
/// </summary>
public class PlayControlRepository : BaseRepository, IPlayControlRepository
{
    /// <summary>
    /// 终端不支持暂停/恢复播放时的错误码
    /// </summary>
    public const int UNSUPPORT_PAUSE_ERROR = -2001;

    /// <summary>
    /// Prefix for every setting, monitor and control endpoint here; the file transfer and
    /// screenshot calls use the tools v1 path instead.
    /// </summary>
    private const string V1 = "/terminal/core/v1";

    public PlayControlRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    /// <summary>
    /// Issues a GET for path and relays the result; the ?. guard in the lambda tolerates a null
    /// onResult by dropping the reply. Only GetOffLineImagePath supplies parameter.
    /// </summary>
    private void Get<T>(string path, Action<ResultData<T>> onResult, Dictionary<string, string> parameter = null)
    {
        GatewayProtocol.Instance.GetAsync<T>(result => onResult?.Invoke(result), DeviceModel, path, parameter);
    }

    /// <summary>
    /// Posts data as the body with no extra parameters; data is typed object so anonymous objects
    /// such as { action = "pause" } can be sent while the reply is still decoded as T.
    /// </summary>
    private void Post<T>(string path, object data, Action<ResultData<T>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<T>(result => onResult?.Invoke(result), DeviceModel, path, null, data);
    }

    public void GetVolume(Action<ResultData<Volume>> onResult) => Get(V1 + "/volume", onResult);

    public void SetVolume(Volume volume, Action<ResultData<Volume>> onResult) => Post(V1 + "/volume", volume, onResult);

    public void GetRenderMode(Action<ResultData<RenderMode>> onResult) => Get(V1 + "/play/render/mode", onResult);

    public void SetRenderMode(RenderModeData renderModeData, Action<ResultData<RenderMode>> onResult) => Post(V1 + "/play/render/mode", renderModeData, onResult);

    public void GetAfbc(Action<ResultData<OperateAfbcResult>> onResult) => Get(V1 + "/play/render/afbc", onResult);

    public void SetAfbc(SetAfbcData setAfbcData, Action<ResultData<OperateAfbcResult>> onResult) => Post(V1 + "/play/render/afbc", setAfbcData, onResult);

    /// <summary>
    /// 从终端下载文件到本地
    /// </summary>
    public void GetFile(string localPath, string remotePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback? progressCallback = null)
    {
        GatewayProtocol.Instance.DownloadAsync(result => onResult?.Invoke(result), DeviceModel, "/terminal/tools/v1/file/download", localPath, remotePath, progressCallback);
    }

    /// <summary>
    /// 上传本地文件到终端
    /// </summary>
    public void SetFile(string localPath, string remotePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback? progressCallback = null)
    {
        // Uses the binary upload endpoint, the same one JtPublishRepository uses for font files.
        GatewayProtocol.Instance.UploadAsync(result => onResult?.Invoke(result), DeviceModel, "/terminal/tools/v1/file/uploadUseBinary", localPath, remotePath, progressCallback);
    }

    public void GetOffLineImageInfo(Action<ResultData<FileModel.FileList>> onResult) => Get(V1 + "/play/offline/image", onResult);

    /// <summary>
    /// size is converted with ToString into the parameter map, so 5 is sent as "5" under the key
    /// size.
    /// </summary>
    public void GetOffLineImagePath(int size, Action<ResultData<FileModel.FileList>> onResult) =>
        Get(V1 + "/play/offline/image/path", onResult, new Dictionary<string, string> { { "size", size.ToString() } });

    /// <summary>
    /// The path is wrapped as { url = path }, so the body key is url; the endpoint is the general
    /// file delete rather than one under play.
    /// </summary>
    public void DeleteOffLineImage(string path, Action<ResultData<object>> onResult) => Post(V1 + "/file/delete", new { url = path }, onResult);

    public void GetPresetImage(Action<ResultData<FileModel.PresetImage>> onResult) => Get(V1 + "/play/preset/image", onResult);

    public void SetPresetImage(FileModel.PresetImage presetImage, Action<ResultData<FileModel.PresetImage>> onResult) => Post(V1 + "/play/preset/image", presetImage, onResult);

    public void TestPresetImage(FileModel.TestPresetImage testPresetImage, Action<ResultData<object>> onResult) => Post(V1 + "/play/preset/image/test", testPresetImage, onResult);

    public void GetStartingUpLogoConfig(Action<ResultData<FileModel.StartingUpLogoManageInfo>> onResult) => Get(V1 + "/play/startup/logo", onResult);

    public void SetStartingUpLogo(FileModel.StartingUpLogoManageInfo startingUpLogo, Action<ResultData<FileModel.StartingUpLogoManageInfo>> onResult) => Post(V1 + "/play/startup/logo", startingUpLogo, onResult);

    public void GetStandAlonePlayInfo(Action<ResultData<StandAlonePlayManageInfo>> onResult) => Get(V1 + "/play/standalone", onResult);

    public void SetStandAlonePlayInfo(StandAlonePlayManageInfo info, Action<ResultData<StandAlonePlayManageInfo>> onResult) => Post(V1 + "/play/standalone", info, onResult);

    public void GetAutoSpliceInfo(Action<ResultData<AutoSpliceManageInfo>> onResult) => Get(V1 + "/play/auto/splice", onResult);

    public void SetAutoSpliceInfo(AutoSpliceManageInfo info, Action<ResultData<object>> onResult) => Post(V1 + "/play/auto/splice", info, onResult);

    public void GetDeviceInfo(Action<ResultData<DeviceJson>> onResult) => Get(V1 + "/monitor/device/info", onResult);

    public void GetCPUUsage(Action<ResultData<CPUUsage>> onResult) => Get(V1 + "/monitor/cpu", onResult);

    public void GetMemoryInfo(Action<ResultData<MemoryJson>> onResult) => Get(V1 + "/monitor/memory", onResult);

    public void GetStorageInfo(Action<ResultData<StorageJson>> onResult) => Get(V1 + "/monitor/storage", onResult);

    public void GetEnvironmentBrightness(Action<ResultData<EnvironmentBrightness>> onResult) => Get(V1 + "/brightness/env", onResult);

    /// <summary>
    /// All three whole-play calls share the play/control endpoint and differ only in the action
    /// value; unlike ControlPlay they send no identifier field.
    /// </summary>
    public void RestartPlayAll(Action<ResultData<object>> onResult) => Post(V1 + "/play/control", new { action = "play" }, onResult);

    public void ResumePlayAll(Action<ResultData<object>> onResult) => Post(V1 + "/play/control", new { action = "resume" }, onResult);

    public void PausePlayAll(Action<ResultData<object>> onResult) => Post(V1 + "/play/control", new { action = "pause" }, onResult);

    /// <summary>
    /// The anonymous object takes the argument names as keys, so the body is { action, identifier }
    /// with action passed through exactly as given.
    /// </summary>
    public void ControlPlay(string action, string identifier, Action<ResultData<object>> onResult) => Post(V1 + "/play/control", new { action, identifier }, onResult);

    public void ReadRotation(Action<ResultData<FileModel.RotationData>> onResult) => Get(V1 + "/screen/rotation", onResult);

    /// <summary>
    /// Only RotationValue is set on a fresh RotationData; any other members keep their defaults
    /// when serialized.
    /// </summary>
    public void SetRotation(int rotationValue, Action<ResultData<FileModel.RotationData>> onResult) =>
        Post(V1 + "/screen/rotation", new FileModel.RotationData { RotationValue = rotationValue }, onResult);

    /// <summary>
    /// 取终端上的图片内容，失败时回调 null
    /// </summary>
    public void GetScreenShotStreamAsync(string remotePath, Action<byte[]> onResult)
    {
        // DownloadBytes takes the remote path before the endpoint, the reverse of GetFile's order.
        // ContinueWith hands the task's Result to onResult on whatever thread runs the
        // continuation, and this method returns without waiting.
        GatewayProtocol.Instance.DownloadBytes(DeviceModel, remotePath, "/terminal/tools/v1/file/download")
            .ContinueWith(t => onResult?.Invoke(t.Result));
    }

    public void GetSyncPlay(Action<ResultData<SyncPlay>> onResult) => Get(V1 + "/play/sync", onResult);

    /// <summary>
    /// Builds SyncPlay with only enable set, so the same type serves as both request body and
    /// reply.
    /// </summary>
    public void SetSyncPlay(bool enable, Action<ResultData<SyncPlay>> onResult) => Post(V1 + "/play/sync", new SyncPlay { enable = enable }, onResult);
}
