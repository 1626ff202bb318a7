/*
 * Handles one device search response received over ARP. It first refreshes the device's ARP time.
 * An unknown serial number is added through the model-change callback and gets a device-info ARP
 * request at once. For a known device, its IP is refreshed and the per-serial request state
 * decides whether a device-info request is sent again. The dictionaries _treeDeviceDic,
 * _deviceInfoRequestStates, _snToMacMapping and _macToIpMapping are shared, keyed by serial number
 * or MAC. Status changes that can race with the network-setting flow happen under a lock on the
 * state object. Known devices then pass through a common tail that refines conflict and IP-not-set
 * status, rechecks the state under the lock before sending, and applies the invalid-IP refinement.
 */
#pragma warning disable CS8618, CS8600, CS8603, CS8622, CS8625
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Bll.Model.ArpData;
using Brireria.Bll.Model.Device;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using SharpPcap;
using PacketDotNet;
using System.Net.Sockets;

namespace Brireria.Bll.Device
{
    /// <summary>
    /// Mac设备服务 - 实现新的发现功能
    /// 发现规则：
    /// 1. 收到搜索响应后，根据SN查找设备
    /// 2. 如果不存在，添加设备并发送设备信息请求
    /// 3. 如果存在，检查是否已发送过设备信息请求
    /// </summary>
    public partial class MacDeviceService
    {
        /// <summary>
        /// Progress of the device-info request exchange for one serial number, stored in
        /// DeviceInfoRequestState.Status and read by the branches below.
        /// </summary>
        private enum DeviceInfoRequestStatus
        {
            /// <summary>
            /// The branch for this value sends a request, and the Success branch resets a state to
            /// this value when it decides a request must be sent again.
            /// </summary>
            NotSent = 0,
            /// <summary>
            /// Written just before a request goes out; while it holds, later search responses skip
            /// sending.
            /// </summary>
            WaitingResponse = 1,
            Success = 2,
            /// <summary>
            /// Retried only while TimeoutCount is below DeviceInfoRequestRetryLimit.
            /// </summary>
            Failed = 3,
            /// <summary>
            /// In this method, this status and the two queued statuses below only produce a log
            /// line and never trigger a send.
            /// </summary>
            SettingNetworkInfo = 4,
            QueuedForProcessing = 5,
            QueuedForNetworkProcessing = 6,
        }

        /// <summary>
        /// Async only because the Success branch may await a ping of up to 2000 ms; the ARP
        /// packet's sender addresses are where any device-info request is sent.
        /// </summary>
        private async Task ProcessDeviceSearchResponseCore(
            DeviceSearchResponseData rspSearch,
            ILiveDevice liveDevice,
            ArpPacket arpPacket,
            string senderMac,
            string senderIP)
        {
            // Runs before any branching, so every search response refreshes the ARP time,
            // including ones that end in a skip.
            DeviceManager.Instance.TouchDeviceArpTime(rspSearch.SN, "ArpSearchResponse");

            // 获取设备信息请求状态
            _deviceInfoRequestStates.TryGetValue(rspSearch.SN, out var existingRequestState);

            // 根据SN查找设备
            if (!_treeDeviceDic.TryGetValue(rspSearch.SN, out var existingDevice))
            {
                // 【场景1】设备不存在 - 添加设备并发送设备信息请求
                var newDeviceModel = new brireria.Core.Device.Model.Device.DeviceModel
                {
                    Sn = rspSearch.SN,
                    AliasName = rspSearch.DeviceName,
                    ModelId = rspSearch.ModelId,
                    Status = brireria.Core.Device.Model.Device.DeviceStatus.IpWaiting, // 设置为获取IP中
                    IsIpValid = true // 标记IP有效，广播响应包含设备当前IP
                };
                // The device IP is set only when the resolved value is non-blank; otherwise
                // IpAddress stays unset on the new model.
                var reportedIp = ResolveDeviceSearchReportedIp(rspSearch, senderIP);
                if (!string.IsNullOrWhiteSpace(reportedIp))
                {
                    newDeviceModel.IpAddress = reportedIp;
                }
                // 触发设备模型变更回调来添加设备到树
                _deviceModelChangeCallback?.Invoke(newDeviceModel);

                // 初始化设备信息请求状态
                if (existingRequestState == null)
                {
                    // GetOrAdd makes a concurrent creation for the same serial number end up with
                    // one shared state object.
                    existingRequestState = _deviceInfoRequestStates.GetOrAdd(rspSearch.SN, _ => new DeviceInfoRequestState());
                }
                // Set without the lock and recheck used on the existing-device path.
                existingRequestState.Status = DeviceInfoRequestStatus.WaitingResponse;
                existingRequestState.SendTime = DateTime.Now;

                NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 不存在，添加设备并发送设备信息请求");
                // This first request passes null as the serial number, while the retry path in the
                // tail passes rspSearch.SN.
                SendGetDeviceInfoArpRequest(liveDevice, arpPacket.SenderProtocolAddress, arpPacket.SenderHardwareAddress,null);
                // Returning here skips the conflict, IP-not-set and invalid-IP refinements in the
                // tail.
                return;
            }

            // For a known device, the IP refresh runs before any request decision.
            TryRefreshExistingDeviceIpFromSearch(existingDevice, rspSearch.SN, senderMac, senderIP, rspSearch);

            if (existingDevice.DeviceModel.Status is DeviceStatus.IpWaiting or DeviceStatus.Disconnected)
            {
                NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 当前状态为{existingDevice.DeviceModel.Status}，继续设备信息请求流程, listSameIpConflict={DeviceManager.Instance.HasIpConflictForDevice(rspSearch.SN)}");
            }

            // 【场景2】设备存在 - 检查是否已发送过设备信息请求
            bool needSendRequest = false;
            // A missing state record counts as NotSent with zero timeouts, so a known device with
            // no record gets a request.
            var currentStatus = existingRequestState?.Status ?? DeviceInfoRequestStatus.NotSent;
            var currentTimeoutCount = existingRequestState?.TimeoutCount ?? 0;
            
            if (currentStatus == DeviceInfoRequestStatus.NotSent)
            {
                // 设备存在但未发送过设备信息请求 - 需要发送请求
                needSendRequest = true;
                NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 已存在但未发包过，准备发送设备信息请求");
            }
            else if (currentStatus == DeviceInfoRequestStatus.Failed)
            {
                // 之前的请求失败了，允许再次尝试（最多重试5次）
                if (currentTimeoutCount < DeviceInfoRequestRetryLimit)
                {
                    // For example, with a limit of 5, a count of 4 still sends and a count of 5
                    // stops retrying.
                    needSendRequest = true;
                    NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 之前的请求已失败（{currentTimeoutCount}/{DeviceInfoRequestRetryLimit}），允许再次发送设备信息请求");
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 已超时{currentTimeoutCount}次，不再尝试重试");
                }
            }
            else if (currentStatus == DeviceInfoRequestStatus.WaitingResponse)
            {
                // 正在等待设备信息回复，不重复发送
                NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 正在等待设备信息回复，跳过发送");
            }
            else if (currentStatus == DeviceInfoRequestStatus.QueuedForProcessing)
            {
                // 设备信息回包已入队，交给设备信息请求验证流程处理
                NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 设备信息回包已入队处理中，跳过重发");
            }
            else if (currentStatus == DeviceInfoRequestStatus.SettingNetworkInfo)
            {
                // 正在设置网络信息，不重复发送设备信息请求
                NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 正在设置网络信息，跳过发送设备信息请求");
            }
            else if (currentStatus == DeviceInfoRequestStatus.QueuedForNetworkProcessing)
            {
                // 设置网络信息之后的回包已入队，交给后台流程处理
                NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 第三包回包已入队处理中，跳过发送设备信息请求");
            }
            else if (currentStatus == DeviceInfoRequestStatus.Success)
            {
                // 设备信息请求已成功，检查IP是否可达
                
                // IP切换中不允许立即重发ARP请求/网关连通性请求（0.0.0.0阶段无意义且会干扰切换）
                if (ShouldIgnoreZeroIpDuringIpSwitching(rspSearch.SN, senderIP))
                {
                    NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 第三包已成功且IP切换中，忽略0.0.0.0触发的ARP重发与连通性守护 senderIP={senderIP}");
                    // The goto leaves needSendRequest false but still runs the tail's status
                    // refinements.
                    goto PostProcess;
                }

                // IpNotSet 设备已设置自动分配IP但设备未使用（IsNetworkModified=false），需重发设备信息请求以触发IP重新分配
                if (ShouldRetryAutoIpAllocationForIpNotSet(rspSearch.SN))
                {
                    if (existingRequestState == null)
                    {
                        existingRequestState = _deviceInfoRequestStates.GetOrAdd(rspSearch.SN, _ => new DeviceInfoRequestState());
                    }
                    // Locking makes the in-flight check and the reset to NotSent a single step
                    // against other threads using the same state.
                    lock (existingRequestState)
                    {
                        if (!IsNetworkSettingInFlight(existingRequestState.Status))
                        {
                            var prevStatus = existingRequestState.Status;
                            // Resetting to NotSent means the state no longer reads Success before
                            // the tail's locked recheck.
                            existingRequestState.Status = DeviceInfoRequestStatus.NotSent;
                            needSendRequest = true;
                            NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} IPNotSet且IsNetworkModified=false，重发设备信息请求以触发自动分配，status {prevStatus}->{existingRequestState.Status}");
                        }
                    }
                    // 跳过Success分支的连通性检查，直接进入发包逻辑
                    goto PostProcess;
                }

                // 获取设备当前IP地址
                string deviceIpAddress = null;
                // The IP is looked up from serial number to MAC to IP. If either lookup misses or
                // gives a blank value, the ARP sender IP is used.
                if (_snToMacMapping.TryGetValue(rspSearch.SN, out var deviceMacAddress))
                {
                    _macToIpMapping.TryGetValue(deviceMacAddress, out deviceIpAddress);
                }
                
                if (string.IsNullOrWhiteSpace(deviceIpAddress))
                {
                    deviceIpAddress = senderIP;
                }

                var currentDeviceStatusForSuccess = existingDevice.DeviceModel.Status;
                // With no usable IP while Disconnected or IpWaiting, the connectivity check and
                // resend are skipped.
                if (!IsUsableDeviceIp(deviceIpAddress) &&
                    (currentDeviceStatusForSuccess == DeviceStatus.Disconnected || currentDeviceStatusForSuccess == DeviceStatus.IpWaiting))
                {
                    NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 未分配IP({deviceIpAddress})且当前状态为{currentDeviceStatusForSuccess}，跳过Success分支连通性重发");
                    goto PostProcess;
                }

                // 检查IP是否在当前网段内（防止网段切换导致误触发重发）
                var isIpInCurrentNetwork = liveDevice.MacAddress != null && IsInCurrentNetworkRange(deviceIpAddress, liveDevice.MacAddress);
                // Starts as true so an out-of-range IP is never pinged; reachability only matters
                // for addresses inside the current range.
                var pingReachable = true;
                if (isIpInCurrentNetwork && !string.IsNullOrWhiteSpace(deviceIpAddress))
                {
                    pingReachable = await PingIPAddress(deviceIpAddress, 2000);
                }

                var shouldResendInitAlignment = !isIpInCurrentNetwork
                    || !pingReachable;

                if (shouldResendInitAlignment)
                {
                    // The state is non-null here because a Success status could only have come
                    // from it.
                    lock (existingRequestState)
                    {
                        var statusNow = existingRequestState.Status;
                        // A network-setting flow that has already started takes precedence over
                        // this stale Success decision.
                        if (IsNetworkSettingInFlight(existingRequestState.Status))
                        {
                            needSendRequest = false;
                            NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 网络设置流程已开始，忽略历史成功分支的重发判定，status={statusNow}");
                        }
                        else
                        {
                            existingRequestState.Status = DeviceInfoRequestStatus.NotSent;
                            needSendRequest = true;
                            NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 历史成功但IP {deviceIpAddress} 不可达，刷新状态并重新发送设备信息请求，status {statusNow}->{existingRequestState.Status}");
                        }
                    }
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 设备信息请求已成功且IP可达，跳过发送");
                }
            }

            // Reached by fall-through from every status branch and by the gotos above.
            PostProcess:
            if (existingDevice.DeviceModel.Status == DeviceStatus.Disconnected && DeviceManager.Instance.HasIpConflictForDevice(rspSearch.SN))
            {
                // Only Disconnected devices with a recorded IP conflict have their conflict target
                // status applied here.
                ApplyConflictTargetStatusIfNeeded(rspSearch.SN, "ArpSearchResponseEarlyRefine");
            }
            // Runs for every known device whether or not a request is sent.
            DeviceManager.Instance.TryMarkDeviceIpNotSet(rspSearch.SN, rspSearch.ModelId, rspSearch.DeviceName);

            // 只有需要发送请求时才记录发送时间
            if (needSendRequest)
            {
                if (existingRequestState == null)
                {
                    existingRequestState = _deviceInfoRequestStates.GetOrAdd(rspSearch.SN, _ => new DeviceInfoRequestState());
                }
                
                // 状态二次确认：防止与其他线程发送的请求冲突
                bool actuallySending;
                bool blockedBySettingInFlight = false;
                string skipStatusReason = null;
                // Second check under the lock, because the status may have changed since the
                // decision, for example during the awaited ping.
                lock (existingRequestState)
                {
                    var statusNow = existingRequestState.Status;
                    if (IsNetworkSettingInFlight(existingRequestState.Status))
                    {
                        actuallySending = false;
                        blockedBySettingInFlight = true;
                        skipStatusReason = $"设备 {rspSearch.SN} 准备写入WaitingResponse前检测到网络设置进行中，保持状态不变 status={statusNow}";
                    }
                    else if (!CanSendDeviceInfoRequestAfterStateRecheck(existingRequestState.Status))
                    {
                        actuallySending = false;
                        skipStatusReason = $"设备 {rspSearch.SN} 写入WaitingResponse前检测到状态已变化，取消重复发送 status={statusNow}";
                    }
                    else
                    {
                        // WaitingResponse and a fresh SendTime are written together under the
                        // lock, before the packet is sent.
                        existingRequestState.Status = DeviceInfoRequestStatus.WaitingResponse;
                        existingRequestState.SendTime = DateTime.Now;
                        actuallySending = true;
                        NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 状态切换 status {statusNow}->{existingRequestState.Status}, sendTime={existingRequestState.SendTime:O}");
                    }
                }
                if (!actuallySending)
                {
                    NLogHelper.LogInfo(LogModuleType.DISPATCH, skipStatusReason ?? $"设备 {rspSearch.SN} 取消本次设备信息请求重发");
                    // Only an in-flight network setting returns early and skips the invalid-IP
                    // refinement; other cancellations still reach it.
                    if (blockedBySettingInFlight)
                    {
                        return;
                    }
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.DISPATCH, $"设备 {rspSearch.SN} 发送设备信息请求，记录发包时间: {existingRequestState.SendTime}");
                    // Sent outside the lock, so the packet send does not hold other threads on
                    // this state.
                    SendGetDeviceInfoArpRequest(liveDevice, arpPacket.SenderProtocolAddress, arpPacket.SenderHardwareAddress,rspSearch.SN);
                }
            }

            // The final refinement for known devices, reached after a send, a skip, or a
            // cancellation not caused by network setting.
            ApplyInvalidIpStatusIfNeeded(rspSearch.SN, "ArpSearchResponse");

            return;
        }


    }
}
