/*
 * Wraps the two TCP session managers, the settings ("Sysset") session and the main business
 * ("Screen") session, behind one singleton. It turns their connect, disconnect and error callbacks
 * into a single CompleteEvent tagged with the session's LoginType. Connect only starts an
 * asynchronous connection; the outcome arrives later through those callbacks. Successful connects
 * and connection errors also send a connect-terminal tracking point built from the device record,
 * while disconnects only log and raise the event.
 */
using Brireria.Base.Network.Tcp;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using System;
using BaseComponent.Services.NetworkServices;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;

namespace Brireria.Core.Device.Util
{
    /// <summary>
    /// tcp连接管理
    /// </summary>
    public class TcpConnectManager
    {
        /// <summary>
        /// Created on first access to Instance, which is also when the session callbacks get bound.
        /// </summary>
        private static TcpConnectManager _instance;

        /// <summary>
        /// Used only for Screen connections when the caller asks for the default port; otherwise
        /// the device's own TcpPort is used.
        /// </summary>
        private const int DEFAULT_TCP_PORT = 16606;
        public static TcpConnectManager Instance => _instance ?? (_instance = new TcpConnectManager());
        public delegate void ConnectCallback(string sn, TcpConnectErrorCode tcpConnectError, LoginType loginType);
        /// <summary>
        /// Raised once per connect, disconnect or error callback of either session, with the serial
        /// number and LoginType identifying which one.
        /// </summary>
        public event ConnectCallback CompleteEvent;
        private TcpConnectManager()
        {
            // Callbacks are assigned rather than added, so this instance replaces any handler
            // previously set on these session managers.
            TcpManager.Instance.SyssetSessionManager.DidConnected = OnSysConnected;
            TcpManager.Instance.SyssetSessionManager.DidDisconnected = OnSysDisconnected;
            TcpManager.Instance.SyssetSessionManager.DidError = OnSysConnectError;
            TcpManager.Instance.MainBusinessSessionManager.DidConnected = OnConnected;
            TcpManager.Instance.MainBusinessSessionManager.DidDisconnected = OnDisconnected;
            TcpManager.Instance.MainBusinessSessionManager.DidError = OnConnectError;
        }

        /// <summary>
        /// sn is the device serial number, the same value passed to ConnectAsync.
        /// </summary>
        private void OnSysConnectError(string sn, ConnectionInfo info, DetailDescription description)
        {
            NLogHelper.LogInfo(LogModuleType.Network, $"{sn} setting：tcp连接失败");
            CompleteEvent?.Invoke(sn, TcpConnectErrorCode.Failed, LoginType.Setting);
            // Falls back to a fixed message when the session gives no description, so the tracking
            // point always carries a reason.
            var reason = description?.Message ?? "TCP连接失败";
            SendConnectTerminalTrackingPoint(sn, false, reason);

        }

        private void OnSysDisconnected(string sn, ConnectionInfo info)
        {
            NLogHelper.LogInfo(LogModuleType.Network, $"{sn} setting：tcp断开连接");
            // Disconnects send no tracking point, only the log entry and the event.
            CompleteEvent?.Invoke(sn, TcpConnectErrorCode.Disconnect, LoginType.Setting);
        }

        private void OnSysConnected(string sn, ConnectionInfo info)
        {
            NLogHelper.LogInfo(LogModuleType.Network, $"{sn} setting：tcp连接成功");
            CompleteEvent?.Invoke(sn, TcpConnectErrorCode.Success, LoginType.Setting);
            SendConnectTerminalTrackingPoint(sn, true, string.Empty);
        }

        private void OnConnectError(string sn, ConnectionInfo info, DetailDescription description)
        {
            NLogHelper.LogInfo(LogModuleType.Network, $"{sn} Screen：tcp连接失败");
            // Same flow as the settings error, but tagged LoginType.Screen for the main business
            // session.
            CompleteEvent?.Invoke(sn, TcpConnectErrorCode.Failed, LoginType.Screen);
            var reason = description?.Message ?? "TCP连接失败";
            SendConnectTerminalTrackingPoint(sn, false, reason);
        }

        private void OnDisconnected(string sn, ConnectionInfo info)
        {
            NLogHelper.LogInfo(LogModuleType.Network, $"{sn} Screen：tcp断开连接");
            CompleteEvent?.Invoke(sn, TcpConnectErrorCode.Disconnect, LoginType.Screen);
        }

        private void OnConnected(string sn, ConnectionInfo info)
        {
            NLogHelper.LogInfo(LogModuleType.Network, $"{sn} Screen：tcp连接成功");
            CompleteEvent?.Invoke(sn, TcpConnectErrorCode.Success, LoginType.Screen);
            SendConnectTerminalTrackingPoint(sn, true, string.Empty);
        }

        /// <summary>
        /// Setting connects to the SyssetTcpPort; any other LoginType goes to the main business
        /// session on TcpPort, or on 16606 when isUseDeaultPort is true.
        /// </summary>
        public void Connect(DeviceModel deviceModel, LoginType loginType = LoginType.Setting, bool isUseDeaultPort = false)
        {
            if (loginType == LoginType.Setting)
                TcpManager.Instance.SyssetSessionManager.ConnectAsync(deviceModel.Sn,
                    new ConnectionInfo(deviceModel.IpAddress, deviceModel.SyssetTcpPort, null), deviceModel.Privacy);
            else
                TcpManager.Instance.MainBusinessSessionManager.ConnectAsync(deviceModel.Sn,
                    new ConnectionInfo(deviceModel.IpAddress, isUseDeaultPort ? DEFAULT_TCP_PORT : deviceModel.TcpPort, null),
                    deviceModel.Privacy);
        }

        public bool IsConnected(string sn, LoginType loginType = LoginType.Setting)
        {
            // A session counts as connected when its manager holds a request queue for that serial
            // number.
            return (loginType == LoginType.Setting ? TcpManager.Instance.SyssetSessionManager.GetRequestQueue(sn) : TcpManager.Instance.MainBusinessSessionManager.GetRequestQueue(sn)) != null;
        }

        private void SendConnectTerminalTrackingPoint(string sn, bool success, string reason)
        {
            try
            {
                DeviceModel deviceModel = null;
                DeviceManager.Instance.QueryDeviceModelsBySn(sn, out deviceModel);
                // Devices unknown to DeviceManager are skipped silently, so no tracking point is
                // sent for them.
                if (deviceModel == null) return;

                var osVersionVar = string.Empty;
                var appVersionVar = string.Empty;
                var terminalFpgaVersionVar = string.Empty;
                var recieveCardMcuVersionVar = string.Empty;
                var recieveCardFpgaVersionVar = string.Empty;

                // Version fields are filled only on success; failed connects report empty version
                // strings.
                if (success && deviceModel.Version != null)
                {
                    osVersionVar = deviceModel.Version.OsVersion ?? string.Empty;
                    appVersionVar = deviceModel.Version.SystemVersionName ?? string.Empty;
                    terminalFpgaVersionVar = deviceModel.Version.FpgaVersion ?? string.Empty;
                    recieveCardMcuVersionVar = deviceModel.Version.McuVersion ?? string.Empty;
                    recieveCardFpgaVersionVar = deviceModel.Version.FpgaVersion ?? string.Empty;
                }

                // Properties are passed as a lambda, so they are built inside
                // TryTrackConnectTerminal rather than here.
                TrackingPointManager.Instance.TryTrackConnectTerminal(
                    ConnectTerminalOperationType.ConnectTerminal,
                    () => TrackingPointBuilder.BuildConnectTerminalProperties(
                        string.Empty,
                        deviceModel.AliasName ?? string.Empty,
                        deviceModel.DeviceType == DeviceType.VirtualDevice ? OperationTypeConverter.ToTerminalTypeString(TerminalType.VirtualPlayer) : OperationTypeConverter.ToTerminalTypeString(TerminalType.Tplayer),
                        deviceModel.IpAddress ?? string.Empty,
                        sn,
                        success,
                        reason,
                        deviceModel.ModelId.ToString() ?? string.Empty,
                        deviceModel.ProductName ?? string.Empty,
                        deviceModel.Height.ToString() ?? string.Empty,
                        deviceModel.Width.ToString() ?? string.Empty,
                        osVersionVar ?? string.Empty,
                        appVersionVar ?? string.Empty,
                        terminalFpgaVersionVar ?? string.Empty,
                        recieveCardMcuVersionVar ?? string.Empty,
                        recieveCardFpgaVersionVar ?? string.Empty,
                        deviceModel.Height.ToString() ?? string.Empty,
                        deviceModel.Width.ToString() ?? string.Empty
                    ));
            }
            catch (Exception ex)
            {
                // Tracking failures are logged and never propagate back into the connection
                // callback.
                NLogHelper.LogError(LogModuleType.DeviceManager, $"发送连接终端埋点失败: Sn={sn}", ex);
            }
        }

    }
}
