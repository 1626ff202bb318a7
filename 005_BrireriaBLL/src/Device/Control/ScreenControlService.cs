/*
 * Forwards screen-configuration requests for the selected device to a repository from
 * DeviceControlRepositories. These cover port link states, the first linked receiving card,
 * reading and writing the cabinet layout, backup ports, the mapping switch, the resolution check
 * and the finish report. Layout writes and the resolution check first turn the cabinet list into a
 * one-screen ScreenConfigInfo through BuildScreenConfigInfo, which drops cabinets with no port.
 * The instance and its repository are shared, so changing the device affects every caller. Calls
 * made before a device is set do nothing.
 */
using Brireria.Base.Log;
using Brireria.Bll.Model.ScreenConfig;
using brireria.Core.Device;
using Brireria.Core.Device.Control.ScreenConfig;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace Brireria.Bll.Device.Control
{
    /// <summary>
    /// 配屏服务的全局单例：网口连接状态、接收卡信息、配屏下发与读取、备份网口、映射开关
    /// </summary>
    public class ScreenControlService
    {
        /// <summary>
        /// 未分配网口的箱体
        /// </summary>
        private const byte UnassignedPortIndex = 0xFE;

        private static readonly ScreenControlService _instance = new ScreenControlService();
        public static ScreenControlService Instance => _instance;

        private IScreenControlRepository _screenControlRepository;

        private ScreenControlService()
        {
        }

        /// <summary>
        /// 更新设备；这是共享实例，切换后所有调用方都作用于新设备
        /// </summary>
        public void SetDeviceModel(DeviceModel deviceModel)
        {
            // A null device is ignored, so the previously selected repository stays in effect.
            if (deviceModel == null)
            {
                return;
            }

            NLogHelper.LogInfo("配屏的设备：" + deviceModel.Sn);
            DeviceControlRepositories deviceControlRepositories = new(deviceModel);
            _screenControlRepository = deviceControlRepositories.ScreenControlRepository;
        }

        public void GetLinkStates(Action<ResultData<List<PortLinkInfo>>> onResult)
        {
            _screenControlRepository?.GetLinkStates(onResult);
        }

        public void GetFirstLinkScanBoardCardInfo(Action<ResultData<ScanBoardSize>> onResult)
        {
            _screenControlRepository?.GetFirstLinkScanBoardCardInfo(onResult);
        }

        public void GetScreenConfigInfo(Action<ResultData<ScreenConfigInfo>> onResult)
        {
            _screenControlRepository?.GetScreenConfigInfo(onResult);
        }

        public void SetMappingStatus(bool state, Action<ResultData<object>> onResult)
        {
            // The repository takes the flag wrapped in a MappingInfo.
            _screenControlRepository?.SetMappingStatus(new MappingInfo { State = state }, onResult);
        }

        public void SetBackupPortsInfo(BackupPortsInfo portsInfo, Action<ResultData<object>> onResult)
        {
            _screenControlRepository?.SetBackupPortsInfo(portsInfo, onResult);
        }

        /// <summary>
        /// 下发箱体布局（配屏）；isCheckPortLoad 为 false 时终端不做网口带载检查（用户已确认继续下发）
        /// </summary>
        public void SetScreenConfigInfo(List<CabnietData> cabinets, Action<ResultData<OverLoadInfo>> onResult, bool isCheckPortLoad = true)
        {
            // The layout is built even when no device is selected; only the send is skipped.
            ScreenConfigInfo screenConfigInfo = BuildScreenConfigInfo(cabinets);
            screenConfigInfo.IsCheckPortLoad = isCheckPortLoad;
            _screenControlRepository?.SetScreenConfigInfo(screenConfigInfo, onResult);
        }

        /// <summary>
        /// 下发各网口带载的箱体，由终端计算网口带载
        /// </summary>
        public void SetPortConfigInfo(List<CabnietData> cabinets, Action<ResultData<object>> onResult)
        {
            // Sends the same one-screen layout as SetScreenConfigInfo without touching
            // IsCheckPortLoad. The terminal works out the port loads from it.
            _screenControlRepository?.SetPortConfigInfo(BuildScreenConfigInfo(cabinets), onResult);
        }

        /// <summary>
        /// 检查分辨率与箱体布局是否适配；未选择设备时返回 null
        /// </summary>
        public Task<ResultData<ResolutionCheckStatus>?> CheckResolutionStatus(int width, int height, List<CabnietData> cabinets)
        {
            if (_screenControlRepository == null)
            {
                return Task.FromResult<ResultData<ResolutionCheckStatus>?>(null);
            }

            var tcs = new TaskCompletionSource<ResultData<ResolutionCheckStatus>?>();
            // Width and height go to the terminal with the layout built from the cabinets. The
            // task completes on the repository's first callback.
            _screenControlRepository.CheckResolutionStatus(width, height, BuildScreenConfigInfo(cabinets), result => tcs.TrySetResult(result));
            return tcs.Task;
        }

        public void ReportScreenConfigFinished()
        {
            _screenControlRepository?.ReportScreenConfigFinished();
        }

        /// <summary>
        /// 已分配网口的箱体组成一块屏：行列数取自箱体行列号，网口按编号排序
        /// </summary>
        private static ScreenConfigInfo BuildScreenConfigInfo(List<CabnietData> cabinets)
        {
            // A null list is treated as empty. Null cabinets and cabinets at UnassignedPortIndex
            // are left out of every count below.
            var assigned = (cabinets ?? new List<CabnietData>())
                .Where(c => c != null && c.PortIndex != UnassignedPortIndex)
                .ToList();
            // The distinct port numbers, in ascending order, become both Orders and the port
            // count. For example, cabinets on ports 2, 0 and 2 give Orders [0, 2] and PortNumber
            // 2.
            var ports = assigned.Select(c => (int)c.PortIndex).Distinct().OrderBy(p => p).ToArray();
            // XCount and YCount are the largest column and row index plus one, so the indexes are
            // zero-based. For example, a max ColIndex of 3 and a max RowIndex of 1 give a 4 x 2
            // grid. With no assigned cabinets both are 0 and ScanInfos is empty. ID is fixed at 1
            // because only one screen is produced.
            var screenInfo = new ScreenInfo
            {
                ID = 1,
                XCount = assigned.Count == 0 ? 0 : assigned.Max(c => c.ColIndex) + 1,
                YCount = assigned.Count == 0 ? 0 : assigned.Max(c => c.RowIndex) + 1,
                PortNumber = ports.Length,
                Orders = ports,
                ScanInfos = assigned.Select(c => new ScanBoardInfo
                {
                    Width = c.Width,
                    Height = c.Height,
                    X = c.X,
                    Y = c.Y,
                    XInPort = c.XInPort,
                    YInPort = c.YInPort,
                    ColIndex = c.ColIndex,
                    RowIndex = c.RowIndex,
                    PortIndex = c.PortIndex,
                    ConnectIndex = c.ConnectIndex
                }).ToList()
            };

            return new ScreenConfigInfo { ScreenAttributes = new List<ScreenInfo> { screenInfo } };
        }
    }
}
