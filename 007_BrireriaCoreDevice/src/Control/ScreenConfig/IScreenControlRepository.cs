using Brireria.Base.Network.Http.Interface;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System;
using System.Collections.Generic;

namespace Brireria.Core.Device.Control.ScreenConfig;

/// <summary>
/// 屏体配置仓库接口
/// </summary>
public interface IScreenControlRepository
{
    /// <summary>
    /// 设置映射状态
    /// </summary>
    /// <param name="state"></param>
    /// <param name="onResult"></param>
    void SetMappingStatus(MappingInfo state, Action<ResultData<object>> onResult);

    /// <summary>
    /// 获取物理连接状态
    /// </summary>
    /// <param name="onResult"></param>
    void GetLinkStates(Action<ResultData<List<PortLinkInfo>>> onResult);

    /// <summary>
    /// 获取屏体配置信息
    /// </summary>
    /// <param name="onResult"></param>
    void GetScreenConfigInfo(Action<ResultData<ScreenConfigInfo>> onResult);

    /// <summary>
    /// 设置屏体配置信息
    /// </summary>
    /// <param name="screenConfgInfo"></param>
    /// <param name="onResult"></param>
    void SetScreenConfigInfo(ScreenConfigInfo screenConfgInfo, Action<ResultData<OverLoadInfo>> onResult);

    /// <summary>
    /// 获取一联第一只接收卡数据
    /// </summary>
    /// <param name="onResult"></param>
    void GetFirstLinkScanBoardCardInfo(Action<ResultData<ScanBoardSize>> onResult);

    /// <summary>
    /// 设置屏体备份数据
    /// </summary>
    void SetBackupPortsInfo(BackupPortsInfo portsInfo, Action<ResultData<object>> onResult);

    /// <summary>
    /// 设置物理连接信息并映射
    /// </summary>
    /// <param name="screenConfgInfo"></param>
    /// <param name="onResult"></param>
    void SetPortConfigInfo(ScreenConfigInfo screenConfgInfo, Action<ResultData<object>> onResult);
    /// <summary>
    /// 上传文件接口
    /// </summary>
    /// <param name="localPath"></param>
    /// <param name="romatePath"></param>
    /// <param name="onResult"></param>
    /// <param name="httpProgressCallback"></param>
    void UploadFile(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback httpProgressCallback = null);

    /// <summary>
    /// 设置T1板通讯数据
    /// </summary>
    /// <param name="configInfo"></param>
    /// <param name="onResult"></param>
    void SetConfigFileInfo(ScanBoardConfig configInfo, Action<ResultData<object>> onResult);

    /// <summary>
    /// 是否适应最新屏体分辨率,对比TVOC最佳适配的分辨率和自身分辨，用于弹确认框
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="screenConfgInfo"></param>
    /// <param name="onResult"></param>
    void CheckResolutionStatus(int width, int height, ScreenConfigInfo screenConfgInfo, Action<ResultData<ResolutionCheckStatus>> onResult);
    /// <summary>
    /// 客户端屏体配置完成
    /// </summary>
    void ReportScreenConfigFinished();

    /// <summary>
    /// 设置实际屏体分辨率
    /// </summary>
    /// <returns></returns>
    void SetRealScreenResolution(int width, int height, Action<ResultData<object>> onResult);

    /// <summary>
    /// 获取实际屏体分辨率
    /// </summary>
    /// <returns></returns>
    void GetRealScreenResolution(Action<ResultData<ScreenSize>> onResult);
    /// <summary>
    /// 指定接收卡配置备份
    /// </summary>
    /// <param name="onResult"></param>
    void BackupFirstReceiveCardInfo(Action<ResultData<ReceiveCardBackupFileBean>> onResult);
    /// <summary>
    /// 指定接收卡配置恢复
    /// </summary>
    /// <param name="onResult"></param>
    void RestoreReceiveCardConfig(ReceiveCardConfigRequest configRequest, Action<ResultData<object>> onResult);
    /// <summary>
    /// 获取接收卡配置恢复进度
    /// </summary>
    /// <param name="onResult"></param>
    void GetRecoverProgress(Action<ResultData<ReceiveCardRecoverProgressResponse>> onResult);
}

internal class ScreenControlRepositoryFactory
{
    /// <summary>
    /// Returns null for models that are not DeviceModel, and for real devices whose HTTPS gateway
    /// port is not 16674; callers must handle null.
    /// </summary>
    public static IScreenControlRepository? Create(BaseDeviceModel baseDeviceModel)
    {
        if (baseDeviceModel is DeviceModel deviceModel)
        {
            // 虚拟设备须优先于端口 16674，否则会误走 ScreenControlRepository（真实屏参/链路网关）
            if (deviceModel.DeviceType == DeviceType.VirtualDevice)
            {
                // Virtual devices are checked first so they never reach the port check and the
                // real gateway repository.
                return new DemoScreenControlRepository(deviceModel);
            }

            //添加过滤，过滤掉非16674所有其他端口
            if (deviceModel.TerminalEntrancePortHttps == 16674)
            {
                return new ScreenControlRepository(deviceModel);
            }
            else
            {
                Base.Log.NLogHelper.LogError("网关端口不等于16674：" + deviceModel.TerminalEntrancePortHttps);
            }
        }

        return null;
    }
}

/// <summary>
/// Each method forwards a single gateway request and passes the result to onResult without changes;
/// a null onResult is allowed and skipped.
/// </summary>
public class ScreenControlRepository : BaseRepository, IScreenControlRepository
{
  public   ScreenControlRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    public void SetMappingStatus(MappingInfo state, Action<ResultData<dynamic>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<dynamic>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/display/mapping/status", null, state);
    }

    public void GetLinkStates(Action<ResultData<List<PortLinkInfo>>> onResult)
    {
        // This read is sent as a PUT with a body of 0, which is the form the gateway route expects
        // for this call.
        GatewayProtocol.Instance.PutAsync<List<PortLinkInfo>>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/monitor/ledport/state/get", null, 0);

    }

    public void GetScreenConfigInfo(Action<ResultData<ScreenConfigInfo>> onResult)
    {
         // Sends value=1 as a query parameter on the screen config read.
         var dic = new Dictionary<string, string>() { { "value", "1" } };
        GatewayProtocol.Instance.GetAsync<ScreenConfigInfo>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/screen/config", dic);

    }

    public void SetScreenConfigInfo(ScreenConfigInfo screenConfgInfo, Action<ResultData<OverLoadInfo>> onResult)
    {
        // Writing the layout can run long, so the timeout is raised to 30 seconds.
        GatewayProtocol.Instance.PutAsync<OverLoadInfo>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/screen/config", requestTimeout: TimeSpan.FromSeconds(30), data: screenConfgInfo);

    }

    /// <summary>
    /// 获取端口1所连接的第一块接收卡的尺寸
    /// </summary>
    /// <param name="onResult"></param>
    public void GetFirstLinkScanBoardCardInfo(Action<ResultData<ScanBoardSize>> onResult)
    {
        GatewayProtocol.Instance.GetAsync<ScanBoardSize>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/first/link/info");
    }

    public void SetBackupPortsInfo(BackupPortsInfo portsInfo, Action<ResultData<dynamic>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<dynamic>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/redundancy/ports/config", null, portsInfo);
    }

    public void SetPortConfigInfo(ScreenConfigInfo screenConfgInfo, Action<ResultData<dynamic>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<dynamic>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/monitor/ports/load/info", null, screenConfgInfo);
    }

    public void UploadFile(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback httpProgressCallback = null)
    {
        // When the caller gives no progress callback, an empty one is passed so the upload always
        // has a non-null callback.
        GatewayProtocol.Instance.UploadAsync((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/tools/v2/file/upload", localPath, romatePath, httpProgressCallback ?? defaultHttpProgressCallback);
    }

    private void defaultHttpProgressCallback(long totalBytes, long bytesTransferred)
    {

    }

    public void SetConfigFileInfo(ScanBoardConfig configInfo, Action<ResultData<dynamic>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<dynamic>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/config", null, configInfo);
    }

    public void CheckResolutionStatus(int width, int height, ScreenConfigInfo screenConfgInfo, Action<ResultData<ResolutionCheckStatus>> onResult)
    {
        /*
       height  当前屏幕分辨率的高度
       width   当前屏幕分辨率的宽度
       screenInfo  当前的屏幕信息配置
       */
        var body = new { width = width, height = height, screenInfo = screenConfgInfo };
        // The match check is given 10 seconds before it times out.
        GatewayProtocol.Instance.PostAsync<ResolutionCheckStatus>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/screen/config/match-resolution", null, body, TimeSpan.FromMilliseconds(10000));
    }

    /// <summary>
    /// 客户端上送设置屏幕配置完成的处理结果（用于网关取消正在执行的任务，并记录任务日志）
    /// </summary>
    public void ReportScreenConfigFinished()
    {
        // Fire-and-forget: the result is discarded, so a failed notify is never reported to the
        // caller.
        GatewayProtocol.Instance.PostAsync<dynamic>((obj) =>
        {
        }, DeviceModel, "/terminal/core/v1/screen/config/notify");
    }

    public void SetRealScreenResolution(int width, int height, Action<ResultData<dynamic>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<dynamic>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/screen/config/real-resolution", null, new { width = width, height = height });
    }

    public void GetRealScreenResolution(Action<ResultData<ScreenSize>> onResult)
    {
        GatewayProtocol.Instance.GetAsync<ScreenSize>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/screen/config/real-resolution");
    }

    public void BackupFirstReceiveCardInfo(Action<ResultData<ReceiveCardBackupFileBean>> onResult)
    {
        // Reading back the first receiver card can take a while, so the timeout is 60 seconds.
        GatewayProtocol.Instance.PostAsync<ReceiveCardBackupFileBean>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/backup_first", requestTimeout: TimeSpan.FromSeconds(60));
    }
    /// <summary>
    /// Uses the same route as SetConfigFileInfo, only with a ReceiveCardConfigRequest body.
    /// </summary>
    public void RestoreReceiveCardConfig(ReceiveCardConfigRequest configRequest, Action<ResultData<dynamic>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<dynamic>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/config", null, configRequest);
    }

    public void GetRecoverProgress(Action<ResultData<ReceiveCardRecoverProgressResponse>> onResult)
    {
        // A default request with an empty ReceiveCard config is sent along with the GET.
        var request = new ReceiveCardRecoverProgressRequest();
        GatewayProtocol.Instance.GetAsync<ReceiveCardRecoverProgressResponse>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/recover_progress", null, request);
    }
}
