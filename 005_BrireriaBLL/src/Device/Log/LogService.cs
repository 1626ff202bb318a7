/*
 * Gives every caller one shared entry point for device log work: running, system and 4G log
 * packaging, downloads, syslog settings, and the SSH, web and logcat service switches. A device
 * has to be set first, either from a tree item or directly, which keeps the device and its log
 * repository. Most methods forward a callback to that repository and do nothing while no device is
 * set. DownLoad wraps the asynchronous download in a blocking call that returns a
 * LogDownLoadResult.
 */
using Brireria.Bll.Model.Device;
using brireria.Core.Device;
using Brireria.Core.Device.Log;
using Brireria.Core.Device.Log.Model;
using Brireria.Core.Device.Log.Mode;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Log;
using Brireria.Base.Network.Ftp;

namespace Brireria.Bll.Device.Log
{
    /// <summary>
    /// 日志服务的全局单例，又是进行所有日志子业务模块业务的总入口
    /// </summary>
    public class LogService
    {
        /// <summary>
        /// 控制命令-设备日志
        /// </summary>
        private ILogRepository _logRepository;
        /// <summary>
        /// 控制设备
        /// </summary>
        public DeviceModel DeviceModel { get; private set; }

        /// <summary>
        /// Created once when the class is first used; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly LogService _instance = new LogService();
        public static LogService Instance => _instance;

        private LogService()
        {
            // DeviceModel starts as an empty model so the public property is never null, while the
            // repository stays null until a device is set.
            DeviceModel = new DeviceModel();
        }

        /// <summary>
        /// Only device tree items replace the device and repository; other item types leave both
        /// unchanged.
        /// </summary>
        public void SetDeviceModel(Bll.Model.Device.TreeItemModel treeItemModel)
        {
            // 更新设备
            if (treeItemModel is TreeDeviceItemModel model)
            {
                NLogHelper.LogInfo("设置设备的播放控制相关参数：" + model.Name);
                //存储设备
                this.DeviceModel = model.DeviceModel;

                //获取设备初始化控制的参数
                DeviceControlRepositories deviceControlRepositories = new(DeviceModel);
                    _logRepository = deviceControlRepositories.LogRepository;
            }

        }
        /// <summary>
        /// Takes the device directly, with no type check and no log line, and rebuilds the
        /// repository.
        /// </summary>
        public void SetDeviceModel(DeviceModel deviceModel)
        {
            //存储设备
            this.DeviceModel = deviceModel;

            //获取设备初始化控制的参数
            DeviceControlRepositories deviceControlRepositories = new(DeviceModel);
            _logRepository = deviceControlRepositories.LogRepository;
        }

        /// <summary>
        /// 获取运行日志FTP路径
        /// </summary>
        public void GetRunningLogFtpPath(Action<ResultData<LogPathMode>> onResult)
        {
            _logRepository?.GetRunningLogFtpPath(onResult);
        }

        /// <summary>
        /// 检查运行日志压缩包
        /// </summary>
        public void CheckRunningLogZip(Action<ResultData<LogStateMode>> onResult)
        {
            _logRepository?.CheckRunningLogZip(onResult);
        }

        /// <summary>
        /// 获取系统日志FTP路径
        /// </summary>
        public void GetSysLogFtpPath(Action<ResultData<LogPathMode>> onResult)
        {
            _logRepository?.GetSysLogFtpPath(onResult);
        }

        /// <summary>
        /// 检查系统日志压缩包
        /// </summary>
        public void CheckSysLogZip(Action<ResultData<LogStateMode>> onResult)
        {
            _logRepository?.CheckSysLogZip(onResult);
        }

        /// <summary>
        /// 下载日志
        /// </summary>
        public void DownloadLog(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback? httpProgressCallback = null, CancellationToken? cancellationToken = null)
        {
            // Progress and cancellation are optional and passed through unchanged to the
            // repository.
            _logRepository?.DownloadLog(localPath, romatePath, onResult, httpProgressCallback, cancellationToken);
        }

        /// <summary>
        /// 同步下载日志文件到本地，下载进度以百分比事件回报；返回是否成功、消息与本地文件路径
        /// </summary>
        public LogDownLoadResult DownLoad(string localPath, string romatePath, Action<FtpTransferProgressEventArgs>? progressAction)
        {
            // Path starts as the local path, and it is replaced only when the download succeeds
            // and returns a non-empty path. With no device set, the method returns at once with
            // Result false and a message.
            var result = new LogDownLoadResult { Path = localPath };
            if (_logRepository == null)
            {
                result.Message = "device not set";
                return result;
            }
            // The event blocks the calling thread until the repository's callback fires, and using
            // disposes it once the method returns.
            using var done = new ManualResetEventSlim(false);
            _logRepository.DownloadLog(localPath, romatePath, res =>
            {
                result.Result = res.IsSuccess;
                result.Message = res.Message;
                if (res.IsSuccess && !string.IsNullOrEmpty(res.Data?.Path))
                {
                    result.Path = res.Data.Path;
                }
                done.Set();
            }, (transferred, total) => progressAction?.Invoke(new FtpTransferProgressEventArgs(transferred, total)), null);
            // Wait has no timeout, so the method returns only after the callback has run.
            done.Wait();
            return result;
        }

        /// <summary>
        /// 清空系统日志
        /// </summary>
        public void CleanSysLog(Action<ResultData<object>> onResult)
        {
            _logRepository?.CleanSysLog(onResult);
        }

        /// <summary>
        /// 获取系统日志配置参数
        /// </summary>
        public void GetSysLogConfig(Action<ResultData<SysLogConfigPara>> onResult)
        {
            _logRepository?.GetSysLogConfig(onResult);
        }

        /// <summary>
        /// 设置系统日志配置参数
        /// </summary>
        public void SetSysLogConfig(SetSysLogConfigPara para, Action<ResultData<SysLogConfigPara>> onResult)
        {
            _logRepository?.SetSysLogConfig(para, onResult);
        }

        /// <summary>
        /// 获取SSH服务状态, Web服务状态，Logcat服务状态
        /// </summary>
        public void GetSshAndMonitorWeb(GetServiceStatusData getServiceStatusData, Action<ResultData<ServiceStatusObj>> onResult)
        {
            _logRepository?.GetSshAndMonitorWeb(getServiceStatusData, onResult);
        }

        /// <summary>
        /// 设置SSH服务状态, Web服务状态，Logcat服务状态
        /// </summary>
        public void SetSshAndMonitorWeb(ServiceStatusObj serviceStatusObj, Action<ResultData<ServiceStatusObj>> onResult)
        {
            _logRepository?.SetSshAndMonitorWeb(serviceStatusObj, onResult);
        }

        /// <summary>
        /// 设置SSH服务状态, Web服务状态
        /// </summary>
        public void SetSshAndMonitorWebSyssetting(ServiceStatusObj serviceStatusObj, Action<ResultData<ServiceStatusObj>> onResult)
        {
            _logRepository?.SetSshAndMonitorWebSyssetting(serviceStatusObj, onResult);
        }

        /// <summary>
        /// 设置Logcat服务状态（兼容老设备Logcat判断bug，与Ssh、Web服务共用接口，请求数据格式不同）
        /// </summary>
        public void SetLogcatSetting(object value, Action<ResultData<ServiceStatusObj>> onResult)
        {
            // The value is sent in whatever form the caller gives, because this device call uses a
            // different request format from the SSH and web switches.
            _logRepository?.SetLogcatSetting(value, onResult);
        }

        /// <summary>
        /// 响应4g日志的开启停止
        /// </summary>
        public void FourGLogOperation(int operationType, int? recordTime, Action<ResultData<FourGLogOperationResponse>> onResult)
        {
            // The operation type and the optional record time are passed through without any
            // checks in this layer.
            _logRepository?.FourGLogOperation(operationType, recordTime, onResult);
        }

        /// <summary>
        /// 获取4g日志的zip包
        /// </summary>
        public void GetFourGLogZipPath(Action<ResultData<LogPathMode>> onResult)
        {
            _logRepository?.GetFourGLogZipPath(onResult);
        }

        /// <summary>
        /// 获取4g日志的zip包状态
        /// </summary>
        public void CheckFourGLogZip(Action<ResultData<LogStateMode>> onResult)
        {
            _logRepository?.CheckFourGLogZip(onResult);
        }

        /// <summary>
        /// 删除2g/4g日志
        /// </summary>
        public void DeleteFourGLog(string path, Action<ResultData<object>> onResult)
        {
            // The path is given to the repository unchanged, and the repository decides which log
            // to delete.
            _logRepository?.DeleteFourGLog(path, onResult);
        }
    }
}
