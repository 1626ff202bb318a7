/*
 * Answers log, system-log, service-status, run-record, alert-record and 4G-log requests with
 * canned results instead of contacting a device. Each method builds a successful ResultData right
 * away and hands it, with the caller's callback, to the base class's ToUiThread. The one exception
 * is DeleteFourGLog given a blank path, which returns an error instead. Paths come either from
 * CommonFolderHelper's local log folder or from fixed strings. The demo files named in them are
 * not created here.
 */
using System;
using System.Threading;
using Config;
using Brireria.Base.Network.Http.Interface;
using brireria.Core.Device.Control;
using Brireria.Core.Device.Log.Mode;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.Log.Model;
using Brireria.Base.Log;

namespace Brireria.Core.Device.Log
{
    /// <summary>
    /// LogRepositoryFactory picks this class for virtual devices. The 4G-log messages read Sn from
    /// the DeviceModel given to the base constructor and print a placeholder when either is null.
    /// </summary>
    public class DemoLogRepository : BaseRepository, ILogRepository
    {
        public DemoLogRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        /// <summary>
        /// Reports the run-log zip as ready: Result is true, ZipUrl is test.zip inside the local
        /// log folder, and GeneralUrl is that folder.
        /// </summary>
        public void CheckRunningLogZip(Action<ResultData<LogStateMode>> onResult)
        {
            ToUiThread(onResult, ResultData<LogStateMode>.Success(new()
            {
                GeneralUrl = CommonFolderHelper.LogFilesFolder,
                ZipUrl = CommonFolderHelper.GetLogFilesPath("test.zip"),
                Result = true,
            }));
        }
        /// <summary>
        /// Uses the same folder and zip path as CheckRunningLogZip, so both calls agree on where
        /// the demo zip lives, but carries no ready flag.
        /// </summary>
        public void GetRunningLogFtpPath(Action<ResultData<LogPathMode>> onResult)
        {
            ToUiThread(onResult, ResultData<LogPathMode>.Success(new()
            {
                GeneralUrl = CommonFolderHelper.LogFilesFolder,
                ZipUrl = CommonFolderHelper.GetLogFilesPath("test.zip"),
            }));
        }

        
        /// <summary>
        /// Completes at once with Path set to romatePath; nothing is copied to localPath and the
        /// progress callback is not called.
        /// </summary>
        public void DownloadLog(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback httpProgressCallback = null, CancellationToken? cancellationToken = null)
        {
            ToUiThread(onResult, ResultData<GatewayFilePath>.Success(new()
            {
                Path = romatePath

            }));
        }

        /// <summary>
        /// Behaves like DownloadLog: an immediate success that echoes romatePath as Path.
        /// </summary>
        public void GetFile(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback httpProgressCallback = null)
        {
            ToUiThread(onResult, ResultData<GatewayFilePath>.Success(new()
            {
                Path = romatePath

            }));
        }

        /// <summary>
        /// Unlike the run-log methods, the system-log paths are fixed strings, not paths built from
        /// the local log folder.
        /// </summary>
        public void GetSysLogFtpPath(Action<ResultData<LogPathMode>> onResult)
        {
            ToUiThread(onResult, ResultData<LogPathMode>.Success(new()
            {
                GeneralUrl = "/syslog/logs",
                ZipUrl = "/syslog/logs/test.zip",
            }));
        }

        /// <summary>
        /// Zipping false together with Result true marks the syslog zip as finished, at the same
        /// fixed path that GetSysLogFtpPath returns.
        /// </summary>
        public void CheckSysLogZip(Action<ResultData<LogStateMode>> onResult)
        {
            ToUiThread(onResult, ResultData<LogStateMode>.Success(new()
            {
                GeneralUrl = "/syslog/logs",
                ZipUrl = "/syslog/logs/test.zip",
                Zipping = false,
                Result = true
            }));
        }

        /// <summary>
        /// Succeeds with a bare object; nothing is deleted.
        /// </summary>
        public void CleanSysLog(Action<ResultData<object>> onResult)
        {
            ToUiThread(onResult, ResultData<object>.Success(new()
            {
                
            }));
        }

        /// <summary>
        /// Returns a fixed sample configuration in which the total size limit is ten times the
        /// single-file limit.
        /// </summary>
        public void GetSysLogConfig(Action<ResultData<SysLogConfigPara>> onResult)
        {
            ToUiThread(onResult, ResultData<SysLogConfigPara>.Success(new()
            {
                BasePath = "/sdcard/nova/logs",
                Mode = "Android",
                Level = "Info",
                TotalLimitSize = 10240,
                SingleLimitSize = 1024
            }));
        }

        /// <summary>
        /// Answers with a default-constructed SysLogConfigPara and stores nothing from para, so a
        /// later GetSysLogConfig still returns the fixed sample values.
        /// </summary>
        public void SetSysLogConfig(SetSysLogConfigPara para, Action<ResultData<SysLogConfigPara>> onResult)
        {
            ToUiThread(onResult, ResultData<SysLogConfigPara>.Success(new()
            {

            }));
        }

        /// <summary>
        /// 获取SSH状态和MonitorWeb状态
        /// </summary>
        /// <param name="getServiceStatusData"></param>
        /// <param name="onResult"></param>
        public void GetSshAndMonitorWeb(GetServiceStatusData getServiceStatusData, Action<ResultData<ServiceStatusObj>> onResult)
        {
            // Returns an empty status object. The three setters below return the same kind of
            // default result, so nothing set through them is kept.
            ToUiThread(onResult, ResultData<ServiceStatusObj>.Success(new()
            {
                
            }));
        }

        /// <summary>
        /// 设置SSH和MonitorWeb状态
        /// </summary>
        /// <param name="serviceStatusObj"></param>
        /// <param name="onResult"></param>
        public void SetSshAndMonitorWeb(ServiceStatusObj serviceStatusObj, Action<ResultData<ServiceStatusObj>> onResult)
        {
            ToUiThread(onResult, ResultData<ServiceStatusObj>.Success(new()
            {

            }));
        }

        /// <summary>
        /// 设置SSH和MonitorWeb状态—algc系统设置
        /// </summary>
        /// <param name="serviceStatusObj"></param>
        /// <param name="onResult"></param>
        public void SetSshAndMonitorWebSyssetting(ServiceStatusObj serviceStatusObj, Action<ResultData<ServiceStatusObj>> onResult)
        {
            ToUiThread(onResult, ResultData<ServiceStatusObj>.Success(new()
            {

            }));
        }

        /// <summary>
        /// 控制logcat开关
        /// </summary>
        /// <param name="value"></param>
        /// <param name="onResult"></param>
        public void SetLogcatSetting(object value, Action<ResultData<ServiceStatusObj>> onResult)
        {
            ToUiThread(onResult, ResultData<ServiceStatusObj>.Success(new()
            {

            }));
        }

        /// <summary>
        /// 获取运行记录列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="onResult"></param>
        public void GetRunRecordList(RunRecordQueryRequest request, Action<ResultData<RunRecordQueryResponse>> onResult)
        {
            ToUiThread(onResult, ResultData<RunRecordQueryResponse>.Success(new()
            {

            }));
        }

        /// <summary>
        /// Logs the request and, for start and stop, writes one debug line. Every operation type,
        /// unknown ones included, ends in a success with ReportTopic cellular_log_progress.
        /// </summary>
        public void FourGLogOperation(int operationType, int? recordTime, Action<ResultData<FourGLogOperationResponse>> onResult)
        {
            // This label appears only in log text. Value 6 has its own label beside the two named
            // constants, and any other value is shown as unknown together with its number.
            var operationTypeText = operationType switch
            {
                FourGLogOperationType.StartRecord => "开始记录",
                FourGLogOperationType.StopRecord => "结束记录",
                6 => "下载",
                _ => $"未知({operationType})"
            };
            NLogHelper.LogInfo($"4G日志：DemoLogRepository FourGLogOperation，设备SN: {DeviceModel?.Sn ?? "未知"}，operationType: {operationType}({operationTypeText})，recordTime: {recordTime}");

            // Nothing in this method assigns it, so DownloadPath in the response is always null.
            string? downloadPath = null;

            if (operationType == FourGLogOperationType.StartRecord) // 开始记录
            {
                NLogHelper.LogDebug($"4G日志：DemoLogRepository 模拟开始记录成功，recordTime: {recordTime}秒，设备SN: {DeviceModel?.Sn ?? "未知"}");
            }
            else if (operationType == FourGLogOperationType.StopRecord) // 结束记录
            {
                NLogHelper.LogDebug($"4G日志：DemoLogRepository 模拟结束记录成功，设备SN: {DeviceModel?.Sn ?? "未知"}");
            }

            // recordTime shows up only in the log messages; the response is the same for every
            // call.
            ToUiThread(onResult, ResultData<FourGLogOperationResponse>.Success(new()
            {
                ReportTopic = "cellular_log_progress",
                DownloadPath = downloadPath
            }));
        }

        /// <summary>
        /// The 4G-log zip sits in the same local log folder as the run-log zip, under its own file
        /// name.
        /// </summary>
        public void GetFourGLogZipPath(Action<ResultData<LogPathMode>> onResult)
        {
            ToUiThread(onResult, ResultData<LogPathMode>.Success(new()
            {
                GeneralUrl = CommonFolderHelper.LogFilesFolder,
                ZipUrl = CommonFolderHelper.GetLogFilesPath("4G日志test.zip"),
            }));
        }

        /// <summary>
        /// Returns the same path as GetFourGLogZipPath, reported as finished zipping and
        /// successful.
        /// </summary>
        public void CheckFourGLogZip(Action<ResultData<LogStateMode>> onResult)
        {
            ToUiThread(onResult, ResultData<LogStateMode>.Success(new()
            {
                GeneralUrl = CommonFolderHelper.LogFilesFolder,
                ZipUrl = CommonFolderHelper.GetLogFilesPath("4G日志test.zip"),
                Zipping = false,
                Result = true,
            }));
        }

        public void DeleteFourGLog(string path, Action<ResultData<object>> onResult)
        {
            // Null, empty and whitespace-only paths are rejected before anything is logged at info
            // level.
            if (string.IsNullOrWhiteSpace(path))
            {
                NLogHelper.LogWarn($"4G日志：DemoLogRepository DeleteFourGLog 路径为空，设备SN: {DeviceModel?.Sn ?? "未知"}，拒绝调用");
                // Sends an error result with code -1002. The return stops the success callback
                // below from firing as well, so onResult runs exactly once.
                ToUiThread(onResult, ResultData<object>.Create(-1002, "路径为空"));
                return;
            }

            NLogHelper.LogInfo($"4G日志：DemoLogRepository DeleteFourGLog 入参，设备SN: {DeviceModel?.Sn ?? "未知"}，path: {path}");
            NLogHelper.LogDebug($"4G日志：DemoLogRepository 模拟删除成功，path: {path}");
            ToUiThread(onResult, ResultData<object>.Success(new()
            {
            }));
        }

        /// <summary>
        /// Returns a default-constructed response for any query.
        /// </summary>
        public void GetAlertRecordList(AlertRecordQueryRequest request, Action<ResultData<AlertRecordQueryResponse>> onResult)
        {
            ToUiThread(onResult, ResultData<AlertRecordQueryResponse>.Success(new()
            {
                
            }));
        }
    }
}
