/*
 * Answers play-control calls locally, without any gateway request. Most Set calls put their model
 * into one process-wide dictionary keyed by device Sn plus a setting name, and the matching Get
 * returns that object or a fresh default. Calls with nothing to keep return empty models or null.
 * Results go through the base class's ToUiThread, except the screenshot stream, which calls back
 * directly. Memory and storage figures come from DemoVirtualDeviceCapacityHelper.
 */
using System;
using System.Collections.Concurrent;
using brireria.Core.Device.Control.Play;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Base.Network.Http.Interface;
using FileModel = Brireria.Core.Device.Control.PlayControl.Model;

namespace brireria.Core.Device.Control.PlayControl;

/// <summary>
/// 虚拟设备的播放控制：设置的值按设备 SN 保存在内存中并原样读回，内存和存储容量按机型给出，每个调用都成功
/// </summary>
public class DemoPlayControlRepository : BaseRepository, IPlayControlRepository
{
    /// <summary>
    /// Static, so every instance created for the same Sn sees the same values for the life of the
    /// process. ConcurrentDictionary allows these calls from several threads.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> _values = new();

    public DemoPlayControlRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    /// <summary>
    /// Returns the stored object only when it is a T. A missing key or a stored null gives
    /// defaultValue, which is not stored. Example: SetVolume(null) followed by GetVolume yields a
    /// new Volume(100).
    /// </summary>
    private T Read<T>(string key, T defaultValue) =>
        _values.TryGetValue(DeviceModel.Sn + key, out var value) && value is T t ? t : defaultValue;

    /// <summary>
    /// The key is Sn and the name concatenated; for example, Sn "A1" and "volume" give "A1volume",
    /// and a later Store overwrites it. Objects are kept by reference, so changes a caller makes to
    /// a returned model show up in later reads.
    /// </summary>
    private void Store(string key, object value) => _values[DeviceModel.Sn + key] = value;

    /// <summary>
    /// Wraps data in a success ResultData and hands it to ToUiThread together with the callback.
    /// </summary>
    private void Success<T>(Action<ResultData<T>> onResult, T data) => ToUiThread(onResult, ResultData<T>.Success(data));

    /// <summary>
    /// Volume is 100 until the first SetVolume for this Sn.
    /// </summary>
    public void GetVolume(Action<ResultData<Volume>> onResult) => Success(onResult, Read("volume", new Volume(100)));

    public void SetVolume(Volume volume, Action<ResultData<Volume>> onResult)
    {
        Store("volume", volume);
        Success(onResult, volume);
    }

    public void GetRenderMode(Action<ResultData<RenderMode>> onResult) => Success(onResult, Read("render", new RenderMode()));

    public void SetRenderMode(RenderModeData renderModeData, Action<ResultData<RenderMode>> onResult)
    {
        // Stores a new RenderMode built from RenderType alone, not the request object.
        var mode = new RenderMode { RenderType = renderModeData.RenderType };
        Store("render", mode);
        Success(onResult, mode);
    }

    public void GetAfbc(Action<ResultData<OperateAfbcResult>> onResult) => Success(onResult, Read("afbc", new OperateAfbcResult()));

    public void SetAfbc(SetAfbcData setAfbcData, Action<ResultData<OperateAfbcResult>> onResult) => Success(onResult, Read("afbc", new OperateAfbcResult()));

    /// <summary>
    /// No transfer happens: GetFile echoes localPath, SetFile echoes remotePath, and
    /// progressCallback is never called.
    /// </summary>
    public void GetFile(string localPath, string remotePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback? progressCallback = null) =>
        Success(onResult, new GatewayFilePath { Path = localPath });

    public void SetFile(string localPath, string remotePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback? progressCallback = null) =>
        Success(onResult, new GatewayFilePath { Path = remotePath });

    /// <summary>
    /// The offline image calls return empty FileList models and keep nothing.
    /// </summary>
    public void GetOffLineImageInfo(Action<ResultData<FileModel.FileList>> onResult) => Success(onResult, new FileModel.FileList());

    public void GetOffLineImagePath(int size, Action<ResultData<FileModel.FileList>> onResult) => Success(onResult, new FileModel.FileList());

    /// <summary>
    /// Calls with no payload succeed with null data.
    /// </summary>
    public void DeleteOffLineImage(string path, Action<ResultData<object>> onResult) => Success<object>(onResult, null);

    public void GetPresetImage(Action<ResultData<FileModel.PresetImage>> onResult) => Success(onResult, Read("preset", new FileModel.PresetImage()));

    public void SetPresetImage(FileModel.PresetImage presetImage, Action<ResultData<FileModel.PresetImage>> onResult)
    {
        Store("preset", presetImage);
        Success(onResult, presetImage);
    }

    public void TestPresetImage(FileModel.TestPresetImage testPresetImage, Action<ResultData<object>> onResult) => Success<object>(onResult, null);

    public void GetStartingUpLogoConfig(Action<ResultData<FileModel.StartingUpLogoManageInfo>> onResult) => Success(onResult, Read("logo", new FileModel.StartingUpLogoManageInfo()));

    public void SetStartingUpLogo(FileModel.StartingUpLogoManageInfo startingUpLogo, Action<ResultData<FileModel.StartingUpLogoManageInfo>> onResult)
    {
        Store("logo", startingUpLogo);
        Success(onResult, startingUpLogo);
    }

    public void GetStandAlonePlayInfo(Action<ResultData<StandAlonePlayManageInfo>> onResult) => Success(onResult, Read("standalone", new StandAlonePlayManageInfo()));

    public void SetStandAlonePlayInfo(StandAlonePlayManageInfo info, Action<ResultData<StandAlonePlayManageInfo>> onResult)
    {
        Store("standalone", info);
        Success(onResult, info);
    }

    public void GetAutoSpliceInfo(Action<ResultData<AutoSpliceManageInfo>> onResult) => Success(onResult, Read("splice", new AutoSpliceManageInfo()));

    /// <summary>
    /// Stores the info but answers with null data instead of echoing it back.
    /// </summary>
    public void SetAutoSpliceInfo(AutoSpliceManageInfo info, Action<ResultData<object>> onResult)
    {
        Store("splice", info);
        Success<object>(onResult, null);
    }

    /// <summary>
    /// Device info, CPU usage and environment brightness are fresh default models on every call.
    /// </summary>
    public void GetDeviceInfo(Action<ResultData<DeviceJson>> onResult) => Success(onResult, new DeviceJson());

    public void GetCPUUsage(Action<ResultData<CPUUsage>> onResult) => Success(onResult, new CPUUsage());

    public void GetMemoryInfo(Action<ResultData<MemoryJson>> onResult)
    {
        var capacity = DemoVirtualDeviceCapacityHelper.GetCapacity(DeviceModel);
        // Memory figures are divided by 1024*1024, so 2147483648 becomes 2048.0, and
        // RealTotalMemory repeats TotalMemory.
        const double mb = 1024 * 1024;
        Success(onResult, new MemoryJson
        {
            AvailableMemory = capacity.AvailableMemory / mb,
            TotalMemory = capacity.TotalMemory / mb,
            RealTotalMemory = capacity.TotalMemory / mb
        });
    }

    public void GetStorageInfo(Action<ResultData<StorageJson>> onResult)
    {
        // Storage values are passed on exactly as the helper gives them, without the division
        // applied to memory.
        var capacity = DemoVirtualDeviceCapacityHelper.GetCapacity(DeviceModel);
        Success(onResult, new StorageJson
        {
            DiskAvailableSize = capacity.AvailableStorage,
            DiskTotalSize = capacity.TotalStorage
        });
    }

    public void GetEnvironmentBrightness(Action<ResultData<EnvironmentBrightness>> onResult) => Success(onResult, new EnvironmentBrightness());

    public void RestartPlayAll(Action<ResultData<object>> onResult) => Success<object>(onResult, null);

    public void ResumePlayAll(Action<ResultData<object>> onResult) => Success<object>(onResult, null);

    public void PausePlayAll(Action<ResultData<object>> onResult) => Success<object>(onResult, null);

    public void ControlPlay(string action, string identifier, Action<ResultData<object>> onResult) => Success<object>(onResult, null);

    public void ReadRotation(Action<ResultData<FileModel.RotationData>> onResult) => Success(onResult, Read("rotation", new FileModel.RotationData()));

    public void SetRotation(int rotationValue, Action<ResultData<FileModel.RotationData>> onResult)
    {
        // Stores a new RotationData holding only the value; ReadRotation returns that same
        // instance afterwards.
        var rotation = new FileModel.RotationData { RotationValue = rotationValue };
        Store("rotation", rotation);
        Success(onResult, rotation);
    }

    /// <summary>
    /// Calls back with null directly, neither through ToUiThread nor wrapped in ResultData; a null
    /// onResult is ignored.
    /// </summary>
    public void GetScreenShotStreamAsync(string remotePath, Action<byte[]> onResult) => onResult?.Invoke(null);

    public void GetSyncPlay(Action<ResultData<SyncPlay>> onResult) => Success(onResult, Read("sync", new SyncPlay()));

    public void SetSyncPlay(bool enable, Action<ResultData<SyncPlay>> onResult)
    {
        // Written under the key sync, which is the key GetSyncPlay reads.
        var syncPlay = new SyncPlay { enable = enable };
        Store("sync", syncPlay);
        Success(onResult, syncPlay);
    }
}
