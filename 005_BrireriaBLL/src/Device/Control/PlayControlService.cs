/*
 * Forwards play-control requests for one selected device to that device's play-control repository.
 * SetDeviceModel must run first: it builds DeviceControlRepositories for the device and keeps only
 * the PlayControlRepository, which every device call then uses. Because each call goes through a
 * null-conditional, before a device is set the calls do nothing and their onResult is never
 * invoked. Results come back through the callbacks, not return values. The auto-splice helpers are
 * the exception, delegating synchronously to AutoSpliceConfigHelper without touching the device.
 */
using brireria.Core.Device;
using brireria.Core.Device.Control.Play;
using brireria.Core.Device.Control.PlayControl;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Base.Log;
using CoreModel = brireria.Core.Device.Control.PlayControl.Model;
using FileModel = Brireria.Core.Device.Control.PlayControl.Model;

namespace Brireria.Bll.Device.Control
{
    /// <summary>
    /// 播放控制服务的全局单例：音量、渲染模式、断网/预置图片、开机画面、单机播放、多屏拼接、设备运行信息与播放控制
    /// </summary>
    public class PlayControlService
    {
        /// <summary>
        /// Created eagerly at type initialization; the empty constructor leaves the repository null
        /// until a device is set.
        /// </summary>
        private static readonly PlayControlService _instance = new PlayControlService();
        public static PlayControlService Instance => _instance;

        /// <summary>
        /// 设备播放控制存储库
        /// </summary>
        private IPlayControlRepository _playControlRepository;

        private PlayControlService()
        {
        }

        /// <summary>
        /// 当前设备；这是共享实例，切换后所有调用方都作用于新设备
        /// </summary>
        public DeviceModel DeviceModel { get; private set; }

        public void SetDeviceModel(DeviceModel deviceModel)
        {
            // A null device is ignored, so the previous device and repository stay in effect.
            if (deviceModel == null)
            {
                return;
            }

            NLogHelper.LogInfo("播放控制的设备：" + deviceModel.Sn);
            DeviceModel = deviceModel;
            // A fresh repository set is built on every switch, so requests issued afterwards go to
            // the new device.
            DeviceControlRepositories deviceControlRepositories = new(deviceModel);
            _playControlRepository = deviceControlRepositories.PlayControlRepository;
        }

        #region 音量

        public void GetVolume(Action<ResultData<CoreModel.Volume>> onResult)
        {
            // Like every forwarder here, the call is skipped when no repository exists, and
            // onResult is then never called.
            _playControlRepository?.GetVolume(onResult);
        }

        public void SetVolume(int volume, Action<ResultData<CoreModel.Volume>> onResult)
        {
            // The integer is wrapped as a Volume with no range check in this method.
            _playControlRepository?.SetVolume(new CoreModel.Volume(volume), onResult);
        }

        #endregion

        #region 渲染模式与AFBC

        public void GetRenderMode(Action<ResultData<CoreModel.RenderMode>> onResult)
        {
            _playControlRepository?.GetRenderMode(onResult);
        }

        public void SetRenderMode(Action<ResultData<CoreModel.RenderMode>> onResult, CoreModel.RenderType renderType)
        {
            // The render-mode and AFBC setters take the callback first, unlike the other setters;
            // the enum is wrapped in RenderModeData before sending.
            _playControlRepository?.SetRenderMode(new CoreModel.RenderModeData { RenderType = renderType }, onResult);
        }

        public void GetAfbc(Action<ResultData<CoreModel.OperateAfbcResult>> onResult)
        {
            _playControlRepository?.GetAfbc(onResult);
        }

        public void SetAfbc(Action<ResultData<CoreModel.OperateAfbcResult>> onResult, bool isOpen)
        {
            _playControlRepository?.SetAfbc(new CoreModel.SetAfbcData { IsOpenAFBC = isOpen }, onResult);
        }

        #endregion

        #region 文件、断网图片、预置图片、开机画面

        /// <summary>
        /// 从设备下载文件到本地
        /// </summary>
        public void GetFile(string localPath, string remotePath, Action<ResultData<GatewayFilePath>> onResult)
        {
            // The repository's last argument is given as null here and in SetFile.
            _playControlRepository?.GetFile(localPath, remotePath, onResult, null);
        }

        /// <summary>
        /// 上传本地文件到设备
        /// </summary>
        public void SetFile(string localPath, string remotePath, Action<ResultData<GatewayFilePath>> onResult)
        {
            _playControlRepository?.SetFile(localPath, remotePath, onResult, null);
        }

        public void GetOffLineImageInfo(Action<ResultData<FileModel.FileList>> onResult)
        {
            _playControlRepository?.GetOffLineImageInfo(onResult);
        }

        /// <summary>
        /// 按图片大小获取断网图片的上传路径
        /// </summary>
        public void GetOffLineImagePath(int size, Action<ResultData<FileModel.FileList>> onResult)
        {
            // The image size is forwarded unchanged, and the path comes back inside the FileList
            // result.
            _playControlRepository?.GetOffLineImagePath(size, onResult);
        }

        public void DeleteOffLineImage(string path, Action<ResultData<object>> onResult)
        {
            _playControlRepository?.DeleteOffLineImage(path, onResult);
        }

        public void GetPresetImage(Action<ResultData<FileModel.PresetImage>> onResult)
        {
            _playControlRepository?.GetPresetImage(onResult);
        }

        public void SetPresetImage(FileModel.PresetImage presetImage, Action<ResultData<FileModel.PresetImage>> onResult)
        {
            _playControlRepository?.SetPresetImage(presetImage, onResult);
        }

        public void TestPresetImage(bool isTesting, Action<ResultData<object>> onResult)
        {
            // The flag is wrapped as TestPresetImage.Value, so starting and stopping the test use
            // the same call.
            _playControlRepository?.TestPresetImage(new FileModel.TestPresetImage { Value = isTesting }, onResult);
        }

        /// <summary>
        /// 下载设备上的图片（如预置图片）为字节；失败时回调 null
        /// </summary>
        public void GetScreenShotStreamAsync(string remotePath, Action<byte[]> onResult)
        {
            // Despite the Async name this returns nothing to await; the bytes arrive only through
            // onResult.
            _playControlRepository?.GetScreenShotStreamAsync(remotePath, onResult);
        }

        public void SetStartingUpLogo(FileModel.StartingUpLogoManageInfo startingUpLogo, Action<ResultData<FileModel.StartingUpLogoManageInfo>> onResult)
        {
            _playControlRepository?.SetStartingUpLogo(startingUpLogo, onResult);
        }

        #endregion

        #region 画面旋转

        public void ReadRotation(Action<ResultData<FileModel.RotationData>> onResult)
        {
            _playControlRepository?.ReadRotation(onResult);
        }

        public void SetRotation(int rotationValue, Action<ResultData<FileModel.RotationData>> onResult)
        {
            // The rotation value is passed on as is, with no check of allowed values here.
            _playControlRepository?.SetRotation(rotationValue, onResult);
        }

        #endregion

        #region 同步播放

        public void GetSyncPlay(Action<ResultData<SyncPlay>> onResult)
        {
            _playControlRepository?.GetSyncPlay(onResult);
        }

        public void SetSyncPlay(bool enable, Action<ResultData<SyncPlay>> onResult)
        {
            // The enable flag is passed straight through, and the outcome arrives as a SyncPlay
            // result.
            _playControlRepository?.SetSyncPlay(enable, onResult);
        }

        #endregion

        #region 单机播放与多屏拼接

        public void GetStandAlonePlayInfo(Action<ResultData<CoreModel.StandAlonePlayManageInfo>> onResult)
        {
            _playControlRepository?.GetStandAlonePlayInfo(onResult);
        }

        public void SetStandAlonePlayInfo(CoreModel.StandAlonePlayManageInfo info, Action<ResultData<CoreModel.StandAlonePlayManageInfo>> onResult)
        {
            _playControlRepository?.SetStandAlonePlayInfo(info, onResult);
        }

        public void GetAutoSpliceInfo(Action<ResultData<CoreModel.AutoSpliceManageInfo>> onResult)
        {
            _playControlRepository?.GetAutoSpliceInfo(onResult);
        }

        public void SetAutoSpliceInfo(CoreModel.AutoSpliceManageInfo info, Action<ResultData<object>> onResult)
        {
            _playControlRepository?.SetAutoSpliceInfo(info, onResult);
        }

        /// <summary>
        /// These auto-splice helpers need no device or repository and work before SetDeviceModel;
        /// they only pass through to AutoSpliceConfigHelper.
        /// </summary>
        public bool IsAutoSpliceLegacyProtocol(CoreModel.AutoSpliceManageInfo? info)
        {
            return AutoSpliceConfigHelper.IsLegacyProtocol(info);
        }

        public bool IsAutoSpliceSlaveDevice(CoreModel.AutoSpliceManageInfo? info)
        {
            return AutoSpliceConfigHelper.IsSlaveDevice(info);
        }

        /// <summary>
        /// A nullable mode goes in and an int always comes out; the mapping for null is left to
        /// AutoSpliceConfigHelper.
        /// </summary>
        public int NormalizeAutoSpliceMode(int? spliceMode)
        {
            return AutoSpliceConfigHelper.NormalizeSpliceMode(spliceMode);
        }

        public (int min, int max) ResolveAutoSpliceWidthLimits(CoreModel.AutoSpliceManageInfo? info)
        {
            return AutoSpliceConfigHelper.ResolveSpliceWidthLimits(info);
        }

        /// <summary>
        /// The baseline may be null; how a missing baseline compares with the UI state is decided
        /// by the helper.
        /// </summary>
        public bool IsAutoSpliceDirty(CoreModel.AutoSpliceManageInfo? baseline, AutoSpliceUiState ui)
        {
            return AutoSpliceConfigHelper.IsDirty(baseline, ui);
        }

        /// <summary>
        /// The returned AutoSpliceManageInfo is the type SetAutoSpliceInfo takes, so the built
        /// request can be sent with it.
        /// </summary>
        public CoreModel.AutoSpliceManageInfo BuildAutoSpliceSetRequest(CoreModel.AutoSpliceManageInfo? baseline, AutoSpliceUiState ui)
        {
            return AutoSpliceConfigHelper.BuildSetRequest(baseline, ui);
        }

        #endregion

        #region 设备运行信息

        public void GetDeviceInfo(Action<ResultData<CoreModel.DeviceJson>> onResult)
        {
            _playControlRepository?.GetDeviceInfo(onResult);
        }

        public void GetCPUUsage(Action<ResultData<CoreModel.CPUUsage>> onResult)
        {
            _playControlRepository?.GetCPUUsage(onResult);
        }

        public void GetMemoryInfo(Action<ResultData<CoreModel.MemoryJson>> onResult)
        {
            _playControlRepository?.GetMemoryInfo(onResult);
        }

        public void GetStorageInfo(Action<ResultData<CoreModel.StorageJson>> onResult)
        {
            _playControlRepository?.GetStorageInfo(onResult);
        }

        public void GetEnvironmentBrightness(Action<ResultData<CoreModel.EnvironmentBrightness>> onResult)
        {
            _playControlRepository?.GetEnvironmentBrightness(onResult);
        }

        #endregion

        #region 播放控制

        /// <summary>
        /// 从头播放
        /// </summary>
        public void StartPlay(Action<ResultData<object>> onResult)
        {
            // Without an identifier, playback restarts from the beginning through RestartPlayAll;
            // the ResumePlay and PausePlay overloads below likewise act on all playback.
            _playControlRepository?.RestartPlayAll(onResult);
        }

        public void ResumePlay(Action<ResultData<object>> onResult)
        {
            _playControlRepository?.ResumePlayAll(onResult);
        }

        public void PausePlay(Action<ResultData<object>> onResult)
        {
            _playControlRepository?.PausePlayAll(onResult);
        }

        /// <summary>
        /// 播放指定节目
        /// </summary>
        public void StartPlay(Action<ResultData<object>> onResult, string identifier)
        {
            // With an identifier, the three overloads share ControlPlay and differ only in the
            // command string "play", "resume" or "pause", passed with the identifier unchanged.
            _playControlRepository?.ControlPlay("play", identifier, onResult);
        }

        public void ResumePlay(Action<ResultData<object>> onResult, string identifier)
        {
            _playControlRepository?.ControlPlay("resume", identifier, onResult);
        }

        public void PausePlay(Action<ResultData<object>> onResult, string identifier)
        {
            // Pause takes the same path; an empty identifier is forwarded as is.
            _playControlRepository?.ControlPlay("pause", identifier, onResult);
        }

        #endregion
    }
}
