/*
 * Stands in for the gateway-backed screen-configuration repository on demo devices, answering
 * every call locally with a success result that is delivered through ToUiThread, and making no
 * network request. Most methods ignore their input and return fixed values, such as one 128x64
 * scan board on port 0 or an empty OverLoadInfo. Two methods compute something. GetLinkStates
 * picks a port count from the device family and product name, and SetPortConfigInfo derives port
 * loads from the supplied configuration. The scan board size from GetFirstLinkScanBoardCardInfo
 * matches the board in GetScreenConfigInfo, so the two answers agree.
 */
using Brireria.Base.Network.Http.Interface;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using Brireria.Core.Device.Control.ScreenConfig;
using System.Collections.Generic;
using System.IO;
using System;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using Brireria.Core.Device.Control.ScreenConfig;
using brireria.Core.Device.Control;

namespace Brireria.Core.Device.Control.ScreenConfig;

/// <summary>
/// 演示设备专用
/// </summary>
public class DemoScreenControlRepository : BaseRepository, IScreenControlRepository
{
    /// <summary>
    /// The constructor is protected internal, so ScreenControlRepositoryFactory in the same
    /// assembly can create this class for virtual devices. The model is handed to BaseRepository,
    /// which supplies the DeviceModel used below for the product name and Sn.
    /// </summary>
    protected internal DemoScreenControlRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    /// <summary>
    /// The mapping state is accepted but not stored, so a later call cannot read it back.
    /// </summary>
    public void SetMappingStatus(MappingInfo state, Action<ResultData<dynamic>> onResult)
    {
        ToUiThread(onResult, ResultData<dynamic>.Success());
    }

    /// <summary>
    /// The order of the checks matters. Each specific product-prefix test comes before the general
    /// family test, because the general test would otherwise catch it first. Examples: a TU device
    /// named "TU 4xx" gets 20 ports, any other TU device gets 6, a TB device named "TB60..." or
    /// "T60..." gets 4, any other TB device gets 2, a JT200 gets 2, and everything else gets 1.
    /// </summary>
    public void GetLinkStates(Action<ResultData<List<PortLinkInfo>>> onResult)
    {
        // Spaces are stripped before the case-sensitive prefix match, so "TV 4" matches "TV4".
        if (DeviceModel.IsTuDevice() && (DeviceModel.ProductName.Replace(" ", "").StartsWith("TU4") ||
                                         DeviceModel.ProductName.Replace(" ", "").StartsWith("TV4")))
        {
            GetPorts(onResult, 20);
            return;
        }

        if (DeviceModel.IsTuDevice())
        {
            GetPorts(onResult, 6);
            return;
        }

        if (DeviceModel.IsTbDevice() && (DeviceModel.ProductName.Replace(" ", "").StartsWith("T60") ||
                                         DeviceModel.ProductName.Replace(" ", "").StartsWith("TB60")))
        {
            GetPorts(onResult, 4);
            return;
        }

        if (DeviceModel.IsTbDevice())
        {
            GetPorts(onResult, 2);
            return;
        }

        // JT200 is tested only after both the TU and TB branches have failed.
        if (IsDemoJt200Device())
        {
            GetPorts(onResult, 2);
            return;
        }

        GetPorts(onResult, 1);
    }

    /// <summary>
    /// The whole name is compared, ignoring spaces and case, so "jt 200" matches. A null
    /// ProductName gives null, and the comparison is then false.
    /// </summary>
    private bool IsDemoJt200Device()
    {
        return string.Equals(DeviceModel.ProductName?.Replace(" ", string.Empty), "JT200", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds portCount entries indexed from 0 to portCount minus 1. Each one is a connected master
    /// port with a load rate of 0. A portCount of 0 produces an empty list that is still reported
    /// as success.
    /// </summary>
    private void GetPorts(Action<ResultData<List<PortLinkInfo>>> onResult, int portCount)
    {
        var ports = new List<PortLinkInfo>();
        for (int i = 0; i < portCount; i++)
        {
            ports.Add(new PortLinkInfo()
            {
                PortIndex = i,
                Status = 1,
                IsMasterPort = true,
                BelongPort = 0,
                LoadRate = 0,
                Type = 0
            });
        }

        // The device serial number is attached to the result, as it is in SetPortConfigInfo.
        ToUiThread(onResult, ResultData<List<PortLinkInfo>>.Success(ports, sn: DeviceModel.Sn));
    }

    /// <summary>
    /// Returns a one-by-one screen whose only scan board sits on port 0, connection 0, and is 128
    /// wide by 64 high.
    /// </summary>
    public void GetScreenConfigInfo(Action<ResultData<ScreenConfigInfo>> onResult)
    {
        ToUiThread(onResult, ResultData<ScreenConfigInfo>.Success(new ScreenConfigInfo()
        {
            ScreenAttributes = new List<ScreenInfo>()
            {
                new ScreenInfo()
                {
                    ID = 1,
                    ScreenSource = 2,
                    ScreenType = 1,
                    XCount = 1,
                    YCount = 1,
                    XOffset = 0,
                    YOffset = 0,
                    PortNumber = 0,
                    Orders = new int[] { 0 },
                    ScanInfos = new List<ScanBoardInfo>()
                    {
                        new ScanBoardInfo()
                        {
                            PortIndex = 0,
                            ConnectIndex = 0,
                            ColIndex = 0,
                            RowIndex = 0,
                            Height = 64,
                            Width = 128,
                            X = 1,
                            Y = 1,
                            XInPort = 0,
                        }
                    },
                }
            },
        }));
    }

    /// <summary>
    /// The submitted configuration is ignored, and an empty OverLoadInfo is returned.
    /// </summary>
    public void SetScreenConfigInfo(ScreenConfigInfo screenConfgInfo, Action<ResultData<OverLoadInfo>> onResult)
    {
        ToUiThread(onResult, ResultData<OverLoadInfo>.Success(new OverLoadInfo()));
    }

    /// <summary>
    /// Uses the same 128x64 size as the scan board in GetScreenConfigInfo.
    /// </summary>
    public void GetFirstLinkScanBoardCardInfo(Action<ResultData<ScanBoardSize>> onResult)
    {
        ToUiThread(onResult, ResultData<ScanBoardSize>.Success(new ScanBoardSize()
        {
            Width = 128,
            Height = 64
        }));
    }

    public void SetBackupPortsInfo(BackupPortsInfo portsInfo, Action<ResultData<dynamic>> onResult)
    {
        ToUiThread(onResult, ResultData<dynamic>.Success());
    }

    /// <summary>
    /// Port loads are computed locally by DemoPortLoadCalculator from the given configuration. The
    /// result is wrapped in PortsLoad and returned twice: as the data object, and as JSON
    /// serialized by iJsonConvert, together with the device Sn.
    /// </summary>
    public void SetPortConfigInfo(ScreenConfigInfo screenConfgInfo, Action<ResultData<dynamic>> onResult)
    {
        var portsInfo = new PortsLoad()
        {
            portsLoadInfo = DemoPortLoadCalculator.CalculateFromScreenConfig(screenConfgInfo)
        };
        var json = Base.Utils.Helper.iJsonConvert.SerializeObject(portsInfo);
        ToUiThread(onResult, ResultData<dynamic>.Success(portsInfo, null, json, DeviceModel.Sn));
    }

    /// <summary>
    /// Nothing is transferred. The progress callback is never called, and the returned
    /// GatewayFilePath is empty.
    /// </summary>
    public void UploadFile(string localPath, string romatePath, Action<ResultData<GatewayFilePath>> onResult,
        HttpProgressCallback httpProgressCallback = null)
    {
        ToUiThread(onResult, ResultData<GatewayFilePath>.Success(new GatewayFilePath()));
    }

    private void defaultHttpProgressCallback(long totalBytes, long bytesTransferred)
    {
    }

    public void SetConfigFileInfo(ScanBoardConfig configInfo, Action<ResultData<dynamic>> onResult)
    {
        ToUiThread(onResult, ResultData<dynamic>.Success());
    }

    /// <summary>
    /// The width, height and configuration are not examined, so the status is 1 for any input.
    /// </summary>
    public void CheckResolutionStatus(int width, int height, ScreenConfigInfo screenConfgInfo,
        Action<ResultData<ResolutionCheckStatus>> onResult)
    {
        ToUiThread(onResult, ResultData<ResolutionCheckStatus>.Success(new ResolutionCheckStatus()
        {
            status = 1, // 1 无变化  2 是一致   3 不一致
        }));
    }

    /// <summary>
    /// A no-op, because there is no gateway to notify.
    /// </summary>
    public void ReportScreenConfigFinished()
    {
    }

    public void SetRealScreenResolution(int width, int height, Action<ResultData<dynamic>> onResult)
    {
        ToUiThread<dynamic>(onResult, ResultData<dynamic>.Success());
    }

    public void GetRealScreenResolution(Action<ResultData<ScreenSize>> onResult)
    {
        // Success is reported without a ScreenSize argument.
        ToUiThread(onResult, ResultData<ScreenSize>.Success());
    }

    /// <summary>
    /// Only builds a path under the local application data folder. No backup file is written here.
    /// </summary>
    public void BackupFirstReceiveCardInfo(Action<ResultData<ReceiveCardBackupFileBean>> onResult)
    {
        ToUiThread(onResult, ResultData<ReceiveCardBackupFileBean>.Success(new ReceiveCardBackupFileBean
        {
            IsSuccess = true,
            BackupFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "TalleDex",
                "receiver_card_backup.bin")
        }));
    }

    public void RestoreReceiveCardConfig(ReceiveCardConfigRequest configRequest, Action<ResultData<dynamic>> onResult)
    {
        ToUiThread(onResult, ResultData<dynamic>.Success());
    }

    /// <summary>
    /// Reports 1 of 1 receive cards completed, with Status 2, whatever restore was requested
    /// before.
    /// </summary>
    public void GetRecoverProgress(Action<ResultData<ReceiveCardRecoverProgressResponse>> onResult)
    {
        ToUiThread(onResult, ResultData<ReceiveCardRecoverProgressResponse>.Success(new ReceiveCardRecoverProgressResponse
        {
            RcTotal = 1,
            RcCompleted = 1,
            Status = 2
        }));
    }
}
