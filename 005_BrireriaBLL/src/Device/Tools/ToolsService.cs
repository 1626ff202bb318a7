/*
 * A single shared instance forwards debugging-tool requests for ADB, RS-485 serial, play services,
 * installed and running software and running-log packaging. The requests go to repositories
 * created for the device passed to SetDeviceModel. Tool calls go to one repository and log calls
 * to another, and both come from the same device. Results arrive only through each method's
 * onResult.
 */
using Brireria.Base.Log;
using brireria.Core.Device;
using Brireria.Core.Device.Control.Tools;
using Brireria.Core.Device.Control.Tools.Model;
using Brireria.Core.Device.Log;
using Brireria.Core.Device.Log.Mode;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace Brireria.Bll.Device
{
    /// <summary>
    /// 调试工具服务的全局单例：ADB、485 串口、播放服务、终端软件管理与运行日志打包
    /// </summary>
    public class ToolsService
    {
        private static readonly ToolsService _instance = new ToolsService();
        public static ToolsService Instance => _instance;

        private IToolsRepository _toolsRepository;
        private ILogRepository _logRepository;

        /// <summary>
        /// The private constructor leaves Instance as the only object, so the repositories set here
        /// are shared by all callers.
        /// </summary>
        private ToolsService()
        {
        }

        /// <summary>
        /// 更新设备；这是共享实例，切换后所有调用方都作用于新设备
        /// </summary>
        public void SetDeviceModel(DeviceModel deviceModel)
        {
            // A null device is ignored, and the repositories of the previously set device stay in
            // place.
            if (deviceModel == null)
            {
                return;
            }

            NLogHelper.LogInfo("调试工具的设备：" + deviceModel.Sn);
            // Both repositories come from one fresh DeviceControlRepositories, so tool calls and
            // log calls always target the same device. A new set is built on every call, and
            // unlike NetWorkService the device itself is not stored.
            DeviceControlRepositories deviceControlRepositories = new(deviceModel);
            _toolsRepository = deviceControlRepositories.ToolsRepository;
            _logRepository = deviceControlRepositories.LogRepository;
        }

        #region ADB 与 485

        public void GetADBStateInfo(Action<ResultData<ADBModel>> onResult)
        {
            // If no device has been set, the null-conditional call does nothing and onResult is
            // never invoked. This applies to every method in this class.
            _toolsRepository?.GetADBStateInfo(onResult);
        }

        public void SetADBStateInfo(ADBModel adbModel, Action<ResultData<object>> onResult)
        {
            _toolsRepository?.SetADBStateInfo(adbModel, onResult);
        }

        public void GetSerial485StateInfo(Action<ResultData<Serial485Model>> onResult)
        {
            _toolsRepository?.GetSerial485StateInfo(onResult);
        }

        public void SetSerial485StateInfo(Serial485Model serial485Model, Action<ResultData<object>> onResult)
        {
            _toolsRepository?.SetSerial485StateInfo(serial485Model, onResult);
        }

        #endregion

        #region 播放服务

        public void GetPlayServiceStateInfo(Action<ResultData<PlayServiceListModel>> onResult)
        {
            _toolsRepository?.GetPlayServiceStateInfo(onResult);
        }

        public void StartPlayServiceStateInfo(PlayServiceSetModel playService, Action<ResultData<object>> onResult)
        {
            _toolsRepository?.StartPlayServiceStateInfo(playService, onResult);
        }

        public void StopPlayServiceStateInfo(PlayServiceSetModel playService, Action<ResultData<object>> onResult)
        {
            _toolsRepository?.StopPlayServiceStateInfo(playService, onResult);
        }

        #endregion

        #region 终端软件

        public void GetInstalledSoftwareInfo(Action<ResultData<InstalledAppInfoList>> onResult)
        {
            _toolsRepository?.GetInstalledSoftwareInfo(onResult);
        }

        public void GetRunningSoftwareInfo(Action<ResultData<InstalledAppInfoList>> onResult)
        {
            _toolsRepository?.GetRunningSoftwareInfo(onResult);
        }

        public void RunSoftware(RunSoftwareRequest request, Action<ResultData<object>> onResult)
        {
            _toolsRepository?.RunSoftware(request, onResult);
        }

        public void StopSoftware(RunSoftwareRequest request, Action<ResultData<object>> onResult)
        {
            _toolsRepository?.StopSoftware(request, onResult);
        }

        public void UninstallSoftware(RunSoftwareRequest request, Action<ResultData<object>> onResult)
        {
            _toolsRepository?.UninstallSoftware(request, onResult);
        }

        #endregion

        #region 运行日志

        /// <summary>
        /// 打包运行日志并获取压缩包路径
        /// </summary>
        public void GetSoftLogPath(Action<ResultData<LogPathMode>> onResult)
        {
            // The request goes to the log repository's running-log FTP path call. The LogPathMode
            // in the result carries the package path.
            _logRepository?.GetRunningLogFtpPath(onResult);
        }

        /// <summary>
        /// 查询运行日志压缩状态
        /// </summary>
        public void CheckRunningLogZip(Action<ResultData<LogStateMode>> onResult)
        {
            // The result's LogStateMode reports the compression state for the running-log package.
            _logRepository?.CheckRunningLogZip(onResult);
        }

        #endregion
    }
}
