using Brireria.Core.Device.Log.Mode;
using Brireria.Core.Device.Log.Model;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System;
using System.Threading;

namespace Brireria.Core.Device.Log
{
    /// <summary>
    /// 日志服务接口
    /// </summary>
    public interface ILogRepository
    {
        /// <summary>
        /// 获取运行日志, 如果请求成功返回: Brireria.Core.Device.Log.Mode.LogPathMode
        /// </summary>
        void GetRunningLogFtpPath(Action<ResultData<LogPathMode>> onResult);

        /// <summary>
        /// 查询运行日志压缩状态, 如果请求成功返回: Brireria.Core.Device.Log.Mode.LogStateMode
        /// </summary>
        void CheckRunningLogZip(Action<ResultData<LogStateMode>> onResult);

        /// <summary>
        /// 下载日志
        /// </summary>
        /// <param name="localPath">存放路径(如果路径为空则存放在:桌面\Log_sn_运行日志\文件名.zip)</param>
        /// <param name="romatePath">日志路径</param>
        /// <param name="onResult"></param>
        void DownloadLog(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, Brireria.Base.Network.Http.Interface.HttpProgressCallback httpProgressCallback = null, CancellationToken? cancellationToken = null);

        /// <summary>
        /// 获取系统日志, 如果请求成功返回: Brireria.Core.Device.Log.Mode.LogPathMode
        /// </summary>
        void GetSysLogFtpPath(Action<ResultData<LogPathMode>> onResult);

        /// <summary>
        /// 查询系统日志压缩状态, 如果请求成功返回: Brireria.Core.Device.Log.Mode.LogStateMode
        /// </summary>
        void CheckSysLogZip(Action<ResultData<LogStateMode>> onResult);

        /// <summary>
        /// 清理系统日志
        /// </summary>
        void CleanSysLog(Action<ResultData<object>> onResult);

        /// <summary>
        /// 获取日志配置信息
        /// </summary>
        /// <returns></returns>
        void GetSysLogConfig(Action<ResultData<SysLogConfigPara>> onResult);
        /// <summary>
        /// 设置日志配置信息
        /// </summary>
        /// <param name="para"></param>
        void SetSysLogConfig(SetSysLogConfigPara para, Action<ResultData<SysLogConfigPara>> onResult);
        /// <summary>
        /// 手动获取SSH，SNMP信息
        /// </summary>
        /// <param name="getServiceStatusData"></param>
        void GetSshAndMonitorWeb(GetServiceStatusData getServiceStatusData,Action<ResultData<ServiceStatusObj>> onResult);
        /// <summary>
        /// ssh和snmp开关
        /// </summary>
        /// <param name="serviceStatusObj"></param>
        /// <param name="onResult"></param>
        void SetSshAndMonitorWeb(ServiceStatusObj serviceStatusObj, Action<ResultData<ServiceStatusObj>> onResult);
        /// <summary>
        /// ssh和snmp开关
        /// </summary>
        /// <param name="serviceStatusObj"></param>
        /// <param name="onResult"></param>
        void SetSshAndMonitorWebSyssetting(ServiceStatusObj serviceStatusObj, Action<ResultData<ServiceStatusObj>> onResult);
        /// <summary>
        /// 日志开关、设置、保存路径
        /// </summary>
        /// <param name="value"></param>
        /// <param name="onResult"></param>
        void SetLogcatSetting(object value, Action<ResultData<ServiceStatusObj>> onResult);
        /// <summary>
        /// 查询运行记录
        /// </summary>
        /// <param name="request"></param>
        /// <param name="onResult"></param>
        void GetRunRecordList(RunRecordQueryRequest request, Action<ResultData<RunRecordQueryResponse>> onResult);

        /// <summary>
        /// 4G日志操作控制接口(开始记录/停止记录)
        /// </summary>
        /// <param name="operationType">操作类型: 0-开始记录; 1-停止记录</param>
        /// <param name="recordTime">仅开始记录时有效, 记录时长(分钟), 取值范围10-100000, 默认15</param>
        /// <param name="onResult">响应回调</param>
        void FourGLogOperation(int operationType, int? recordTime, Action<ResultData<FourGLogOperationResponse>> onResult);

        /// <summary>
        /// 获取4G日志压缩包路径
        /// </summary>
        /// <param name="onResult">响应回调,返回压缩包路径</param>
        void GetFourGLogZipPath(Action<ResultData<LogPathMode>> onResult);

        /// <summary>
        /// 轮询或者查询压缩结果
        /// </summary>
        /// <param name="onResult">响应回调,返回压缩包状态</param>
        void CheckFourGLogZip(Action<ResultData<LogStateMode>> onResult);

        /// <summary>
        /// 删除4G日志
        /// 根据检查结果路径删除(压缩包中文件CheckFourGLogZip, 或4G日志文件路径LocalRTUserLog)
        /// </summary>
        /// <param name="path">要删除的文件路径</param>
        /// <param name="onResult">响应回调</param>
        void DeleteFourGLog(string path, Action<ResultData<object>> onResult);

        /// <summary>
        /// 获取远程请求告警记录
        /// </summary>
        /// <param name="request"></param>
        /// <param name="onResult"></param>
        void GetAlertRecordList(AlertRecordQueryRequest request, Action<ResultData<AlertRecordQueryResponse>> onResult);

    }
}
