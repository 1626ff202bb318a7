/*
 * Connects screen configuration requests to the device gateway. The factory chooses the
 * implementation: virtual devices get the local demo repository, devices whose HTTPS entrance port
 * matches DeviceModel.TERMINALENTRANCEPORTHTTPS get this gateway class, and every other case gets
 * null. Each gateway method sends one request through the shared GatewayProtocol.Instance, using a
 * fixed route, an optional body and sometimes a longer timeout. The gateway's result is passed
 * straight to onResult without going through ToUiThread. Callers must therefore be ready for
 * callbacks on whichever thread GatewayProtocol uses, and for a null repository from the factory.
 */
using Brireria.Base.Network.Http.Interface;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System;
using System.Collections.Generic;

namespace Brireria.Core.Device.Control.ScreenConfig;

internal class ScreenControlRepositoryFactory
{
    /// <summary>
    /// Returns null for any model that is not a DeviceModel, and for a DeviceModel whose port does
    /// not match. Only the port mismatch is logged.
    /// </summary>
    public static IScreenControlRepository? Create(BaseDeviceModel baseDeviceModel)
    {
        if (baseDeviceModel is DeviceModel deviceModel)
        {
            // 虚拟设备须优先于端口 16674，否则会误走 ScreenControlRepository（真实屏参/链路网关）
            if (deviceModel.DeviceType == DeviceType.VirtualDevice)
            {
                return new DemoScreenControlRepository(deviceModel);
            }

            //添加过滤，过滤掉非16674所有其他端口
            if (deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
            {
                return new ScreenControlRepository(deviceModel);
            }
            else
            {
                // Logs the rejected port value before falling through to return null.
                Base.Log.NLogHelper.LogError("网关端口不等于16674：" + deviceModel.TerminalEntrancePortHttps);
            }
        }

        return null;
    }
}

public class ScreenControlRepository : BaseRepository, IScreenControlRepository
{
  public   ScreenControlRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    /// <summary>
    /// Sends the MappingInfo as the POST body. The null argument leaves the query parameters empty.
    /// </summary>
    public void SetMappingStatus(MappingInfo state, Action<ResultData<dynamic>> onResult)
    {
        GatewayProtocol.Instance.PostAsync<dynamic>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/display/mapping/status", null, state);
    }

    public void GetLinkStates(Action<ResultData<List<PortLinkInfo>>> onResult)
    {
        // Reads the link state with a PUT whose body is the literal 0.
        GatewayProtocol.Instance.PutAsync<List<PortLinkInfo>>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/monitor/ledport/state/get", null, 0);

    }

    public void GetScreenConfigInfo(Action<ResultData<ScreenConfigInfo>> onResult)
    {
         // Sends value=1 as a query parameter on the GET.
         var dic = new Dictionary<string, string>() { { "value", "1" } };
        GatewayProtocol.Instance.GetAsync<ScreenConfigInfo>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/screen/config", dic);

    }

    public void SetScreenConfigInfo(ScreenConfigInfo screenConfgInfo, Action<ResultData<OverLoadInfo>> onResult)
    {
        // Named arguments set a 30-second timeout and send the whole configuration as the body.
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
        // A plain GET with no parameters. The size comes entirely from the gateway.
        GatewayProtocol.Instance.GetAsync<ScanBoardSize>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/first/link/info");
    }

    public void SetBackupPortsInfo(BackupPortsInfo portsInfo, Action<ResultData<dynamic>> onResult)
    {
        // Posts the redundancy port configuration as given.
        GatewayProtocol.Instance.PostAsync<dynamic>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/redundancy/ports/config", null, portsInfo);
    }

    public void SetPortConfigInfo(ScreenConfigInfo screenConfgInfo, Action<ResultData<dynamic>> onResult)
    {
        // Sends the full screen configuration, and the gateway returns the port loads. The demo
        // class computes these locally instead.
        GatewayProtocol.Instance.PostAsync<dynamic>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/monitor/ports/load/info", null, screenConfgInfo);
    }

    public void UploadFile(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult, HttpProgressCallback httpProgressCallback = null)
    {
        // When no progress callback is supplied, an empty default is used, so UploadAsync always
        // receives a delegate.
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
        // Posts the scan board configuration to the receiverCard/config route, which
        // RestoreReceiveCardConfig also uses.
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
        // The anonymous body produces the fields width, height and screenInfo. A 10-second timeout
        // applies.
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
        // Fire-and-forget: the result is discarded, and the caller gets no callback.
        GatewayProtocol.Instance.PostAsync<dynamic>((obj) =>
        {
        }, DeviceModel, "/terminal/core/v1/screen/config/notify");
    }

    public void SetRealScreenResolution(int width, int height, Action<ResultData<dynamic>> onResult)
    {
        // The width and height are posted as an anonymous object with lowercase field names.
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
        // The POST has no body and allows 60 seconds, longer than any other request here.
        GatewayProtocol.Instance.PostAsync<ReceiveCardBackupFileBean>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/backup_first", requestTimeout: TimeSpan.FromSeconds(60));
    }
    public void RestoreReceiveCardConfig(ReceiveCardConfigRequest configRequest, Action<ResultData<dynamic>> onResult)
    {
        // Same route as SetConfigFileInfo, but the body is a ReceiveCardConfigRequest.
        GatewayProtocol.Instance.PostAsync<dynamic>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/config", null, configRequest);
    }

    public void GetRecoverProgress(Action<ResultData<ReceiveCardRecoverProgressResponse>> onResult)
    {
        // A default request is built, holding a new empty ReceiveCardConfig, and passed to
        // GetAsync as its data argument.
        var request = new ReceiveCardRecoverProgressRequest();
        GatewayProtocol.Instance.GetAsync<ReceiveCardRecoverProgressResponse>((result) =>
        {
            onResult?.Invoke(result);
        }, DeviceModel, "/terminal/core/v1/receiverCard/recover_progress", null, request);
    }
}
