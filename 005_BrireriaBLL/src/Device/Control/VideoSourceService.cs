/*
 * Forwards video-source requests for the device selected in the tree to a repository from
 * DeviceControlRepositories. These cover input mode and switching, HDMI configuration, timed
 * source policy, the internal/external priority mode, resolution, custom receive resolution, EDID
 * and zoom. All methods except GetVideoSouthModeAsync simply pass through, and their callback is
 * not called while no device is chosen. GetVideoSouthModeAsync instead returns a completed null
 * task in that case, so callers can still await it. The single instance and its repository are
 * shared, and selecting a new device node swaps the repository for every caller.
 */
using Brireria.Bll.Model.Device;
using brireria.Core.Device;
using brireria.Core.Device.Control.VideoSource;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;

namespace Brireria.Bll.Device.Control
{
    /// <summary>
    /// 视频源服务的全局单例：输入源模式与切换、HDMI 配置、定时策略、分辨率、EDID、缩放与内外源优先模式
    /// </summary>
    public class VideoSourceService
    {
        private static readonly VideoSourceService _instance = new VideoSourceService();
        public static VideoSourceService Instance => _instance;

        /// <summary>
        /// 设备视频源存储库
        /// </summary>
        private IVideoSourceRepository _videoSourceRepository;

        private VideoSourceService()
        {
        }

        /// <summary>
        /// 更新设备模型
        /// </summary>
        public void SetDeviceModel(TreeItemModel treeItemModel)
        {
            // Group nodes and other non-device nodes leave the selection unchanged.
            if (treeItemModel is TreeDeviceItemModel model)
            {
                NLogHelper.LogInfo("设置视频源的设备：" + model.Name);
                DeviceControlRepositories deviceControlRepositories = new(model.DeviceModel);
                _videoSourceRepository = deviceControlRepositories.VideoSourceRepository;
            }
        }

        #region 输入源

        public void GetVideoMode(Action<ResultData<VideoMode>> onResult)
        {
            _videoSourceRepository?.GetVideoMode(onResult);
        }

        public void SetVideoMode(VideoMode videoMode, Action<ResultData<object>> onResult)
        {
            _videoSourceRepository?.SetVideoMode(videoMode, onResult);
        }

        public void GetALLVideoSourceInfo(Action<ResultData<AllVideoSourceInfo>> onResult)
        {
            _videoSourceRepository?.GetALLVideoSourceInfo(onResult);
        }

        /// <summary>
        /// 切换到指定序号的输入源
        /// </summary>
        public void SwitchSource(int sourceIndex, Action<ResultData<object>> onResult)
        {
            // sourceIndex is passed to the repository as given, with no range check here.
            _videoSourceRepository?.SwitchSource(sourceIndex, onResult);
        }

        public void GetHDMIConfig(Action<ResultData<VideoSourceConfigData>> onResult)
        {
            _videoSourceRepository?.GetHDMIConfig(onResult);
        }

        public void SetHDMIConfig(VideoSourceConfigData configData, Action<ResultData<object>> onResult)
        {
            _videoSourceRepository?.SetHDMIConfig(configData, onResult);
        }

        public void GetVideoPolicy(Action<ResultData<VideoConditions>> onResult)
        {
            _videoSourceRepository?.GetVideoPolicy(onResult);
        }

        public void SetVideoPolicy(VideoConditions conditions, Action<ResultData<VideoConditions>> onResult)
        {
            _videoSourceRepository?.SetVideoPolicy(conditions, onResult);
        }

        /// <summary>
        /// 读取内外源优先模式；未选择设备时返回 null
        /// </summary>
        public Task<ResultData<int>?> GetVideoSouthModeAsync()
        {
            if (_videoSourceRepository == null)
            {
                // Null tells "no device selected" apart from a device result that reports failure.
                return Task.FromResult<ResultData<int>?>(null);
            }

            var tcs = new TaskCompletionSource<ResultData<int>?>();
            // The task completes on the repository's first callback. TrySetResult ignores any
            // later callback.
            _videoSourceRepository.GetVideoSouthMode(result => tcs.TrySetResult(result));
            return tcs.Task;
        }

        public void SetVideoSouthMode(int mode, Action<ResultData<object>> onResult)
        {
            _videoSourceRepository?.SetVideoSouthMode(mode, onResult);
        }

        #endregion

        #region 分辨率

        /// <summary>
        /// 内源分辨率，如 "1920x1080p-60"
        /// </summary>
        public void GetResolution(Action<ResultData<string>> onResult)
        {
            _videoSourceRepository?.GetResolution(onResult);
        }

        public void SetResolution(ResulutionData resolution, Action<ResultData<object>> onResult)
        {
            _videoSourceRepository?.SetResolution(resolution, onResult);
        }

        public void GetSupportedResolution(Action<ResultData<List<string>>> onResult)
        {
            _videoSourceRepository?.GetSupportedResolution(onResult);
        }

        /// <summary>
        /// Unlike most setters here, the callback receives a RecCustomResolution result instead of
        /// an untyped one.
        /// </summary>
        public void SetRecCustomResolution(RecCustomResolution resolution, Action<ResultData<RecCustomResolution>> onResult)
        {
            _videoSourceRepository?.SetRecCustomResolution(resolution, onResult);
        }

        public void GetEDIDConfig(Action<ResultData<EDIDConfig>> onResult)
        {
            _videoSourceRepository?.GetEDIDConfig(onResult);
        }

        public void SetEDIDConfig(EDIDConfig config, Action<ResultData<object>> onResult)
        {
            _videoSourceRepository?.SetEDIDConfig(config, onResult);
        }

        #endregion

        #region 缩放

        /// <summary>
        /// 缩放状态：-1 为关闭
        /// </summary>
        public void GetVideoZoom(Action<ResultData<int>> onResult)
        {
            _videoSourceRepository?.GetVideoZoom(onResult);
        }

        public void SetVideoZoom(int zoom, Action<ResultData<object>> onResult)
        {
            _videoSourceRepository?.SetVideoZoom(zoom, onResult);
        }

        #endregion
    }
}
