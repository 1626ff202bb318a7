/*
 * Wraps a device's log, service-status and monitoring-history endpoints as callback-style calls on
 * the shared GatewayProtocol instance, each bound to the DeviceModel passed to the constructor.
 * Most methods only pick an HTTP verb, a gateway path and optional key/value data, then forward
 * the typed result to onResult through a lambda that uses a null-conditional invoke, so a null
 * callback is accepted. The 4G log methods reuse the running-log and log-clear endpoints with
 * type=1 added, and add null-device guards and NLog tracing. The record-list methods adapt
 * task-based queries to the same callback shape.
 */
using Brireria.Base.Network.Http.Interface;
using System.Text.Json;
using brireria.Core.Device.Control;
using Brireria.Core.Device.Log.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.Log.Mode;
using Brireria.Base.Log;

namespace Brireria.Core.Device.Log
{
    public class LogRepository : BaseRepository, ILogRepository
    {
        /// <summary>
        /// The device model is handed to BaseRepository, and every request below reads it back
        /// through DeviceModel.
        /// </summary>
        public LogRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }
        public void CheckRunningLogZip(Action<ResultData<LogStateMode>>? onResult)
        {

            // Sends no extra data; CheckFourGLogZip calls this same path with type=1.
            GatewayProtocol.Instance.PutAsync(new GatewayProtocolCallBack<LogStateMode>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/running/log/zip/check", null);
        }
        public void GetRunningLogFtpPath(Action<ResultData<LogPathMode>>? onResult)
        {
            var data = new Dictionary<string, string>();
            // async=True is the only parameter here; GetFourGLogZipPath sends the same key plus
            // type=1 to the same path.
            data.Add("async", "True");
            GatewayProtocol.Instance.PutAsync(new GatewayProtocolCallBack<LogPathMode>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/log/running/zip/get", null, data);
        }

        /// <summary>
        /// Downloads romatePath from the device into localPath through the tools file-download
        /// endpoint; unlike GetFile it forwards the cancellation token, and a null progress
        /// callback is replaced by the no-op one.
        /// </summary>
        public void DownloadLog(string localPath, string romatePath, Action<ResultData<GatewayFilePath>>? onResult, HttpProgressCallback httpProgressCallback = null, CancellationToken? cancellationToken = null)
        {
            GatewayProtocol.Instance.DownloadAsync(new GatewayProtocolCallBack<GatewayFilePath>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/tools/v1/file/download", localPath, romatePath, httpProgressCallback ?? defaultHttpProgressCallback, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Same endpoint and arguments as DownloadLog, but no cancellation token is passed.
        /// </summary>
        public void GetFile(string localPath, string romatePath, Action<ResultData<GatewayFilePath>>? onResult, HttpProgressCallback httpProgressCallback = null)
        {
            GatewayProtocol.Instance.DownloadAsync(new GatewayProtocolCallBack<GatewayFilePath>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/tools/v1/file/download", localPath, romatePath, httpProgressCallback ?? defaultHttpProgressCallback);
        }

        /// <summary>
        /// No-op progress sink used when a caller passes no callback, so DownloadAsync always
        /// receives a delegate.
        /// </summary>
        private void defaultHttpProgressCallback(long totalBytes, long bytesTransferred)
        {
        }

        public void GetSysLogFtpPath(Action<ResultData<LogPathMode>>? onResult)
        {
            var data = new Dictionary<string, string>();
            data.Add("async", "True");
            // Same async=True parameter as the running-log request, but aimed at the system-log
            // zip path.
            GatewayProtocol.Instance.PutAsync(new GatewayProtocolCallBack<LogPathMode>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/log/sys/running/zip/get", null, data);
        }
        public void CheckSysLogZip(Action<ResultData<LogStateMode>>? onResult)
        {

            GatewayProtocol.Instance.PutAsync(new GatewayProtocolCallBack<LogStateMode>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/sys/log/zip/check", null);
        }


        public void CleanSysLog(Action<ResultData<object>>? onResult)
        {

            // Sends no data; DeleteFourGLog calls this same clear endpoint with type=1.
            GatewayProtocol.Instance.PutAsync(new GatewayProtocolCallBack<object>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/sys/log/clear");
        }

        public void GetSysLogConfig(Action<ResultData<SysLogConfigPara>>? onResult)
        {

            GatewayProtocol.Instance.GetAsync(new GatewayProtocolCallBack<SysLogConfigPara>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/sys/log/properties");
        }
        public void SetSysLogConfig(SetSysLogConfigPara para, Action<ResultData<SysLogConfigPara>>? onResult)
        {

            // Posts to the same path GetSysLogConfig reads, with para as the payload argument, and
            // expects the config back typed as SysLogConfigPara.
            GatewayProtocol.Instance.PostAsync(new GatewayProtocolCallBack<SysLogConfigPara>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/sys/log/properties", null, para);
        }

        public void GetSshAndMonitorWeb(GetServiceStatusData getServiceStatusData, Action<ResultData<ServiceStatusObj>>? onResult)
        {
            // Status is read with PUT to a path ending in /get, carrying getServiceStatusData; the
            // setter below writes with POST to the path without /get.
            GatewayProtocol.Instance.PutAsync(new GatewayProtocolCallBack<ServiceStatusObj>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/ssh/service/status/get", null, getServiceStatusData);
        }
        public void SetSshAndMonitorWeb(ServiceStatusObj serviceStatusObj, Action<ResultData<ServiceStatusObj>>? onResult)
        {
            GatewayProtocol.Instance.PostAsync(new GatewayProtocolCallBack<ServiceStatusObj>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/ssh/service/status", null, serviceStatusObj);
        }

        public void SetSshAndMonitorWebSyssetting(ServiceStatusObj serviceStatusObj, Action<ResultData<ServiceStatusObj>>? onResult)
        {
            // Identical to SetSshAndMonitorWeb except that the path is under /terminal/emergency
            // instead of /terminal/core.
            GatewayProtocol.Instance.PostAsync(new GatewayProtocolCallBack<ServiceStatusObj>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/emergency/v1/ssh/service/status", null, serviceStatusObj);
        }
        public void SetLogcatSetting(object serviceStatusObj, Action<ResultData<ServiceStatusObj>>? onResult)
        {
            // Accepts any payload object, yet the reply is deserialized as ServiceStatusObj.
            GatewayProtocol.Instance.PostAsync(new GatewayProtocolCallBack<ServiceStatusObj>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/logcat/config", null, serviceStatusObj);
        }

        public void CheckFourGLogZip(Action<ResultData<LogStateMode>>? onResult)
        {
            var data = new Dictionary<string, string>();
            data.Add("type", "1");
            GatewayProtocol.Instance.PutAsync(new GatewayProtocolCallBack<LogStateMode>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/running/log/zip/check", null, data);
        }
        public void GetFourGLogZipPath(Action<ResultData<LogPathMode>>? onResult)
        {
            var data = new Dictionary<string, string>();
            data.Add("async", "True");
            data.Add("type", "1");
            GatewayProtocol.Instance.PutAsync(new GatewayProtocolCallBack<LogPathMode>(result => { onResult?.Invoke(result); }), DeviceModel, "/terminal/core/v1/log/running/zip/get", null, data);
        }
        public void GetRunRecordList(RunRecordQueryRequest request, Action<ResultData<RunRecordQueryResponse>>? onResult)
        {
            // Bridges the task-based query to a callback: on success the ResultData is passed
            // through, and a fault becomes Error(-1002) with the exception message or a fallback
            // text. A cancelled task matches neither branch, so onResult is not called in that
            // case.
            GetRunRecordListAsync(request).ContinueWith(task =>
            {
                if (task.IsCompletedSuccessfully)
                    onResult?.Invoke(task.Result);
                else if (task.IsFaulted)
                    onResult?.Invoke(ResultData<RunRecordQueryResponse>.Error(-1002, task.Exception?.Message ?? "请求失败"));
            });
        }

        public void FourGLogOperation(int operationType, int? recordTime, Action<ResultData<FourGLogOperationResponse>>? onResult)
        {
            // With no device the call is refused before anything is sent, and onResult receives
            // Create(-1002).
            if (DeviceModel == null)
            {
                NLogHelper.LogWarn("4G日志：FourGLogOperation 设备为空，拒绝调用");
                onResult?.Invoke(ResultData<FourGLogOperationResponse>.Create(-1002));
                return;
            }
            // Operation codes: 4 starts recording, 5 ends recording, 6 downloads; any other value
            // is still sent and is only labelled unknown in the log.
            var op = operationType == FourGLogOperationType.StartRecord ? "开始记录" : operationType == FourGLogOperationType.StopRecord ? "结束记录" : operationType == 6 ? "下载" : $"未知({operationType})";
            NLogHelper.LogInfo($"4G日志：调用FourGLogOperation，设备SN: {DeviceModel.Sn}，operationType: {operationType}({op})，recordTime: {recordTime}");
            // recordTime is nullable and is copied as-is into the request; the code does not check
            // it against operationType.
            var data = new FourGLogOperationRequest { OperationType = operationType, RecordTime = recordTime };
            GatewayProtocol.Instance.PostAsync<FourGLogOperationResponse>(new GatewayProtocolCallBack<FourGLogOperationResponse>(result =>
            {
                // A null or failed result is logged as a warning, but both still fall through to
                // the info log and reach onResult unchanged; the null-conditional accesses keep
                // that info log from throwing, e.g. a null result prints IsSuccess and Code as
                // empty and downloadPath as "null".
                if (result == null)
                {
                    NLogHelper.LogWarn($"4G日志：FourGLogOperation响应为空，设备SN: {DeviceModel?.Sn ?? "未知"}，operationType: {operationType}");
                }
                else if (!result.IsSuccess)
                {
                    NLogHelper.LogWarn($"4G日志：FourGLogOperation失败，设备SN: {DeviceModel?.Sn ?? "未知"}，operationType: {operationType}，Code: {result.Code}，Message: {result.Message}");
                }
                NLogHelper.LogInfo($"4G日志：FourGLogOperation响应，设备SN: {DeviceModel?.Sn ?? "未知"}，operationType: {operationType}，IsSuccess: {result?.IsSuccess}，Code: {result?.Code}，downloadPath: {result?.Data?.DownloadPath ?? "null"}");
                onResult?.Invoke(result);
            }), DeviceModel, "/terminal/core/v1/log/4g/operation", null, data);
        }

       
        public async Task<ResultData<RunRecordQueryResponse>> GetRunRecordListAsync(RunRecordQueryRequest request)
        {
            // A null request yields a null query dictionary, which is passed on to GetTask as it
            // is.
            var queryDict = request?.ToDictionary();
            // Awaits the gateway's task-based GET; any exception it throws faults the returned
            // task, which GetRunRecordList turns into Error(-1002).
            return await brireria.Core.Device.Protocol.GatewayProtocol.Instance.GetTask<RunRecordQueryResponse>(DeviceModel, "/terminal/core/v1/monitor/history/record", queryDict);
        }

        public void DeleteFourGLog(string path, Action<ResultData<object>>? onResult)
        {
            if (DeviceModel == null)
            {
                NLogHelper.LogWarn("4G日志：DeleteFourGLog 设备为空，拒绝调用");
                onResult?.Invoke(ResultData<object>.Create(-1002, "设备为空"));
                return;
            }
            // path appears only in these log lines; the request itself carries just type=1.
            NLogHelper.LogInfo("4G日志：调用DeleteFourGLog(共用清理系统日志接口 type=1)，设备SN: " + DeviceModel.Sn + "，path: " + path);
            var data = new Dictionary<string, string> { { "type", "1" } };
            // Unlike FourGLogOperation, success here gets its own info line, while null or failed
            // results are warned about and are still handed to onResult.
            GatewayProtocol.Instance.PutAsync(new GatewayProtocolCallBack<object>(result =>
            {
                if (result == null)
                {
                    NLogHelper.LogWarn("4G日志：DeleteFourGLog响应为空，设备SN: " + (DeviceModel?.Sn ?? "未知") + "，path: " + path);
                }
                else if (!result.IsSuccess)
                {
                    NLogHelper.LogWarn($"4G日志：DeleteFourGLog失败，设备SN: {DeviceModel?.Sn ?? "未知"}，path: {path}，Code: {result.Code}，Message: {result.Message}");
                }
                else
                {
                    NLogHelper.LogInfo("4G日志：DeleteFourGLog成功，设备SN: " + (DeviceModel?.Sn ?? "未知") + "，path: " + path);
                }
                onResult?.Invoke(result);
            }), DeviceModel, "/terminal/core/v1/sys/log/clear", null, data);
        }

        public void GetAlertRecordList(AlertRecordQueryRequest request, Action<ResultData<AlertRecordQueryResponse>>? onResult)
        {
            // Same task-to-callback bridge as GetRunRecordList, including no callback when the
            // task is cancelled.
            GetAlertRecordListAsync(request).ContinueWith(task =>
            {
                if (task.IsCompletedSuccessfully)
                    onResult?.Invoke(task.Result);
                else if (task.IsFaulted)
                    onResult?.Invoke(ResultData<AlertRecordQueryResponse>.Error(-1002, task.Exception?.Message ?? "请求失败"));
            });
        }

        public async Task<ResultData<AlertRecordQueryResponse>> GetAlertRecordListAsync(AlertRecordQueryRequest request)
        {
            var queryDict = request?.ToDictionary();
            // Same pattern as GetRunRecordListAsync, against the monitor history alert route.
            return await brireria.Core.Device.Protocol.GatewayProtocol.Instance.GetTask<AlertRecordQueryResponse>(DeviceModel, "/terminal/core/v1/monitor/history/alter", queryDict);
        }
    }
}
