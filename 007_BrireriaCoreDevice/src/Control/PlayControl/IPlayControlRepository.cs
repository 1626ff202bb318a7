/*
 * Declares the callback-based play-control operations that PlayControlRepository implements by
 * forwarding each call to the terminal gateway. Each method only starts a request and returns at
 * once. The outcome arrives later through onResult, usually wrapped in ResultData with the
 * terminal's reply type. Getters and setters come in pairs for the same setting, while the
 * monitor, whole-play control and file transfer calls stand alone. GetScreenShotStreamAsync is the
 * one method whose callback receives raw bytes rather than a ResultData.
 */
using System;
using brireria.Core.Device.Control.Play;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Base.Network.Http.Interface;
using FileModel = Brireria.Core.Device.Control.PlayControl.Model;

namespace brireria.Core.Device.Control.PlayControl;

/// <summary>
/// 播放控制：音量、渲染、离线/预置图片、开机画面、单机播放、自动拼接、运行信息、全部播放/暂停/恢复、旋转、同步播放
/// </summary>
public interface IPlayControlRepository
{
    void GetVolume(Action<ResultData<Volume>> onResult);

    void SetVolume(Volume volume, Action<ResultData<Volume>> onResult);

    void GetRenderMode(Action<ResultData<RenderMode>> onResult);

    void SetRenderMode(RenderModeData renderModeData, Action<ResultData<RenderMode>> onResult);

    void GetAfbc(Action<ResultData<OperateAfbcResult>> onResult);

    void SetAfbc(SetAfbcData setAfbcData, Action<ResultData<OperateAfbcResult>> onResult);

    /// <summary>
    /// Downloads remotePath on the terminal into localPath; progressCallback may be left null when
    /// no progress reporting is wanted.
    /// </summary>
    void GetFile(string localPath, string remotePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback? progressCallback = null);

    /// <summary>
    /// Uploads localPath to remotePath on the terminal, the reverse direction of GetFile with the
    /// same callback shape.
    /// </summary>
    void SetFile(string localPath, string remotePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback? progressCallback = null);

    void GetOffLineImageInfo(Action<ResultData<FileModel.FileList>> onResult);

    void GetOffLineImagePath(int size, Action<ResultData<FileModel.FileList>> onResult);

    void DeleteOffLineImage(string path, Action<ResultData<object>> onResult);

    void GetPresetImage(Action<ResultData<FileModel.PresetImage>> onResult);

    void SetPresetImage(FileModel.PresetImage presetImage, Action<ResultData<FileModel.PresetImage>> onResult);

    void TestPresetImage(FileModel.TestPresetImage testPresetImage, Action<ResultData<object>> onResult);

    void GetStartingUpLogoConfig(Action<ResultData<FileModel.StartingUpLogoManageInfo>> onResult);

    void SetStartingUpLogo(FileModel.StartingUpLogoManageInfo startingUpLogo, Action<ResultData<FileModel.StartingUpLogoManageInfo>> onResult);

    void GetStandAlonePlayInfo(Action<ResultData<StandAlonePlayManageInfo>> onResult);

    void SetStandAlonePlayInfo(StandAlonePlayManageInfo info, Action<ResultData<StandAlonePlayManageInfo>> onResult);

    void GetAutoSpliceInfo(Action<ResultData<AutoSpliceManageInfo>> onResult);

    /// <summary>
    /// Unlike most setters, the reply is typed as object, so callers get no AutoSpliceManageInfo
    /// echoed back.
    /// </summary>
    void SetAutoSpliceInfo(AutoSpliceManageInfo info, Action<ResultData<object>> onResult);

    void GetDeviceInfo(Action<ResultData<DeviceJson>> onResult);

    void GetCPUUsage(Action<ResultData<CPUUsage>> onResult);

    void GetMemoryInfo(Action<ResultData<MemoryJson>> onResult);

    void GetStorageInfo(Action<ResultData<StorageJson>> onResult);

    void GetEnvironmentBrightness(Action<ResultData<EnvironmentBrightness>> onResult);

    /// <summary>
    /// Restart, resume and pause take no program argument, while ControlPlay adds an identifier to
    /// target one program.
    /// </summary>
    void RestartPlayAll(Action<ResultData<object>> onResult);

    void ResumePlayAll(Action<ResultData<object>> onResult);

    void PausePlayAll(Action<ResultData<object>> onResult);

    /// <summary>
    /// 对指定节目执行播放控制（action：play / resume / pause）
    /// </summary>
    void ControlPlay(string action, string identifier, Action<ResultData<object>> onResult);

    void ReadRotation(Action<ResultData<FileModel.RotationData>> onResult);

    void SetRotation(int rotationValue, Action<ResultData<FileModel.RotationData>> onResult);

    /// <summary>
    /// The callback receives only a byte array, with no result code to inspect.
    /// </summary>
    void GetScreenShotStreamAsync(string remotePath, Action<byte[]> onResult);

    void GetSyncPlay(Action<ResultData<SyncPlay>> onResult);

    void SetSyncPlay(bool enable, Action<ResultData<SyncPlay>> onResult);
}
