/*
 * Handles a device's reply to the static-IP network-settings ARP request, and provides helpers for
 * local network interfaces and the state classes behind that flow. The reply is matched to a
 * serial number through the SN-to-MAC mapping and then to that device's pending allocated IP. A
 * zero error code marks the request state Success and publishes a successful StaticIPSettingResult
 * event. A nonzero code fails at once for password errors; other errors resend the third packet up
 * to a retry limit and then fail with a published failure event. The pending allocation is cleared
 * after success or final failure, but not after a resend.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Brireria.Base;
using Brireria.Base.Log;
using Brireria.Bll.Model.ArpData;
using PacketDotNet;
using SharpPcap;
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;
using LogModuleType = Brireria.Base.Log.LogModuleType;
namespace Brireria.Bll.Device
{
    /// <summary>
    /// 设备 MAC 服务：负责回复设备变更状态、设备连接或状态，以及相关设备请求或动态分配
    /// </summary>
    public partial class MacDeviceService
    {
        #region 设备信息请求回包处理方法
        
        /// <summary>
        /// 处理网络设置响应（静态IP设置Arp包）
        /// </summary>
        private Task SetNetworkInfoResponse(string senderMac, string senderIP, NovaFrame novaFrame)
        {
            // The trace id ties the start and end perf log lines together. The finally block
            // writes the end line even when processing throws.
            var perfTraceId = CreatePerfTraceId("SetNetworkInfo", senderMac, senderIP);
            NLogHelper.LogInfo(LogModuleType.DeviceMessage, $"[Perf][SetNetworkInfo] 开始处理 traceId={perfTraceId}, senderMac={senderMac}, senderIP={senderIP}");
            try
            {
            NLogHelper.LogInfo(LogModuleType.DeviceMessage, "接收到Arp网络设置信息包" +
                             "mac:" + senderMac + ",ip:" + senderIP);
            
            // 检查是否有该MAC地址对应的SN和分配的IP
            var snPair = _snToMacMapping.FirstOrDefault(x => x.Value == senderMac);
            // FirstOrDefault on a dictionary yields a default pair with a null Key when no SN maps
            // to senderMac. Such replies are ignored apart from the perf logs. If several SNs
            // share the MAC, the first one enumerated is used.
            if (snPair.Key != null)
            {
                // Only devices with a pending allocated IP are processed. Otherwise only the
                // warning below is logged.
                if (TryGetPendingAllocatedIp(snPair.Key, out var allocatedIp))
                {
                    // 根据设备返回的数据确定真正的成功与失败
                    if (novaFrame.Body.TlvData.ErrorCode == 0)
                    {
                            // 设备返回成功码（ErrorCode==0）：确认IP已被占用
                            NLogHelper.LogInfo(LogModuleType.DeviceMessage, $"设备 {snPair.Key} 网络配置确认成功，IP {allocatedIp} 已在第三包发送时占用");
                            // Closes the allocation timing as successful, with no error text.
                            CompleteIpAllocationTiming(snPair.Key, allocatedIp, true, null);

                            // 设置设备请求状态为成功（仅当ErrorCode==0时才是真正成功）
                            if (_deviceInfoRequestStates.TryGetValue(snPair.Key, out var requestState))
                            {
                                requestState.Status = DeviceInfoRequestStatus.Success;
                                // This is read from the last sent payload before
                                // ClearNetworkInfoRetryContext is called on the same state object.
                                bool wasAutoAllocationSwitching = IsAutoAllocationNetworkPayload(requestState.LastNetworkInfoPayload);
                                ClearNetworkInfoRetryContext(requestState);
                                if (wasAutoAllocationSwitching)
                                {
                                    // Only requests whose last payload was an auto-allocation one
                                    // mark the device as switching to the newly allocated IP.
                                    MarkDeviceIpSwitching(snPair.Key, allocatedIp, requestState);
                                }
                                NLogHelper.LogInfo(LogModuleType.DeviceMessage, $"设备 {snPair.Key} 网络设置成功，恢复设备信息请求状态为Success");
                            }
                            
                            // 发布设备信息请求响应事件
                            global::Base.MessageCenter.MessageCenter.Instance.Publish(
                                "StaticIPSettingResult",
                                new global::Base.MessageCenter.MessageEventArgs("StaticIPSettingResult", new { SN = snPair.Key, Success = true, IPAddress = allocatedIp }));
                    }
                    else
                    {
                        // 设备返回失败码（ErrorCode!=0）：ARP包设置不成功，但IP包返回可能仍然是20xxx
                        // 规则要求：一定要把20030这类错误码状态返回给状态前端
                        var errorInfo = novaFrame.Body.TlvData.GetUserData<ArpErrorInfo>();
                        // When the frame carries no parsable error info, the code falls back to 0.
                        // The logs and event then show 0x0000 even though ErrorCode was nonzero.
                        var actualErrorCode = errorInfo?.errorCode ?? 0;
                        
                        // IP密码校验失败时直接失败；其他失败场景允许固定次数重试
                        bool shouldResendThirdPacket = false;
                        // Without a request state for the SN, no retry is possible.
                        // shouldResendThirdPacket stays false and the flow ends in the failure
                        // event below.
                        if (_deviceInfoRequestStates.TryGetValue(snPair.Key, out var requestState))
                        {
                            // Password verification errors stop further attempts immediately and
                            // never use the retry counter.
                            if (IsPasswordVerificationError(actualErrorCode))
                            {
                                requestState.Status = DeviceInfoRequestStatus.Failed;
                                ClearNetworkInfoRetryContext(requestState);
                                NLogHelper.LogWarn(LogModuleType.DeviceMessage,
                                    $"设备 {snPair.Key} 网络配置密码校验失败，不重试第三包，errorCode=0x{actualErrorCode:X4}, 原因：{errorInfo?.Error}");
                            }
                            else
                            {
                                // The counter is incremented before the check. With a limit of 3,
                                // failures 1 to 3 resend and the 4th fails. Because of
                                // short-circuit evaluation, TryResendNetworkInfoArpRequest runs
                                // only while the count is within the limit.
                                requestState.NetworkInfoRetryCount++;
                                if (requestState.NetworkInfoRetryCount <= NetworkInfoRequestRetryLimit &&
                                    TryResendNetworkInfoArpRequest(snPair.Key, requestState))
                                {
                                    requestState.Status = DeviceInfoRequestStatus.SettingNetworkInfo;
                                    // Restarts the send time (local clock) for the resent attempt.
                                    requestState.SendTime = DateTime.Now;
                                    shouldResendThirdPacket = true;

                                    NLogHelper.LogWarn(LogModuleType.DeviceMessage,
                                        $"设备 {snPair.Key} 网络配置确认失败，执行第三包重试（{requestState.NetworkInfoRetryCount}/{NetworkInfoRequestRetryLimit}），错误原因：{errorInfo?.Error}");
                                }
                                else
                                {
                                    // This branch is reached when the limit is exceeded or the
                                    // resend returned false. The log shows which saved destination
                                    // pieces were present.
                                    NLogHelper.LogWarn(LogModuleType.DeviceMessage,
                                        $"设备 {snPair.Key} 第三包失败回包后无法继续重试: retry={requestState.NetworkInfoRetryCount}/{NetworkInfoRequestRetryLimit}, hasPayload={requestState.LastNetworkInfoPayload != null}, hasDstIp={requestState.LastNetworkInfoDstIp != null}, hasDstMac={requestState.LastNetworkInfoMacAddress != null}");
                                    requestState.Status = DeviceInfoRequestStatus.Failed;
                                    ClearNetworkInfoRetryContext(requestState);
                                }
                            }
                        }
                        
                        // After a resend the method returns early. It skips both the failure event
                        // and ClearPendingIpAllocation, so the pending IP is still found when the
                        // retried reply arrives.
                        if (shouldResendThirdPacket)
                        {
                            return Task.CompletedTask;
                        }

                            // On final failure the allocated IP is deliberately left allocated, as
                            // the log states.
                            NLogHelper.LogWarn(LogModuleType.DeviceMessage, $"设备 {snPair.Key} 网络配置确认失败且重试结束，不回收已分配IP，errorCode=0x{actualErrorCode:X4}，错误原因：{errorInfo?.Error}");
                            // The failure reason passed to the timing record is prefixed with
                            // thirdPacketFailed.
                            CompleteIpAllocationTiming(snPair.Key, allocatedIp, false, $"thirdPacketFailed:{errorInfo?.Error}");
                            
                            // 发布设备信息请求响应事件
                            global::Base.MessageCenter.MessageCenter.Instance.Publish(
                                "StaticIPSettingResult",
                                new global::Base.MessageCenter.MessageEventArgs("StaticIPSettingResult", new {
                                    SN = snPair.Key,
                                    Success = false,
                                    IPAddress = allocatedIp,
                                    ErrorMessage = errorInfo?.Error,
                                    ErrorCode = actualErrorCode
                                }));
                    }
                    
                    // Reached after success and after final failure, so each outcome releases the
                    // pending record for this SN exactly once.
                    ClearPendingIpAllocation(snPair.Key);
                }
                else
                {
                    NLogHelper.LogWarn(LogModuleType.DeviceMessage, $"设备 {snPair.Key} 没有分配的IP记录");
                }
            }
            
            
            }
            finally
            {
                // Runs on every exit path, including the early return after a resend.
                NLogHelper.LogInfo(LogModuleType.DeviceMessage, $"[Perf][SetNetworkInfo] 结束处理 traceId={perfTraceId}, senderMac={senderMac}, senderIP={senderIP}");
            }
            // All work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }
        #endregion
        
        #region 辅助方法

        /// <summary>
        /// 获取设备的IP地址（基于LiveDevice）
        /// </summary>
        private IPAddress GetDeviceIPAddress(ILiveDevice liveDevice)
        {
            // A device without a MAC yields null with no interface lookup.
            if (liveDevice.MacAddress != null)
            {
                return GetDeviceIPAddress(liveDevice.MacAddress);
            }
            return null;
        }
        
        /// <summary>
        /// 获取设备的IP地址（基于MAC地址）
        /// </summary>
        private IPAddress GetDeviceIPAddress(PhysicalAddress macAddress)
        {
            // A null result means no interface configuration is known for this MAC. Callers get
            // null either way.
            if (!TryGetNetworkInterfaceConfigByMac(macAddress, out var interfaceInfo))
            {
                return null;
            }

            // The null-conditional also covers a successful lookup that returned a null config.
            return interfaceInfo?.IPv4Address;
        }
        
        /// <summary>
        /// 获取设备的网关地址（基于MAC地址）
        /// </summary>
        private IPAddress GetGatewayIPAddress(PhysicalAddress macAddress)
        {
            // Uses the same lookup as the IP helper. A missing config or gateway both produce
            // null.
            if (!TryGetNetworkInterfaceConfigByMac(macAddress, out var interfaceInfo))
            {
                return null;
            }

            return interfaceInfo?.Gateway;
        }
        
        /// <summary>
        /// 获取设备网卡类型（基于MAC地址）
        /// </summary>
        private NetworkInterfaceType? GetDeviceInterfaceType(PhysicalAddress macAddress)
        {
            try
            {
                // Both sides are normalized to uppercase hex without '-' or ':' so differently
                // formatted MAC strings compare equal.
                var macString = macAddress.ToString().Replace("-", "").Replace(":", "").ToUpper();
                var allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                
                foreach (var ni in allNetworkInterfaces)
                {
                    // Only interfaces that are up are considered. A matching adapter that is down
                    // yields null.
                    if (ni.OperationalStatus != OperationalStatus.Up)
                        continue;

                    var physicalAddress = ni.GetPhysicalAddress();
                    // Interfaces with an empty hardware address cannot match and are skipped.
                    if (physicalAddress == null || physicalAddress.GetAddressBytes().Length == 0)
                        continue;
                    
                    var niMac = physicalAddress.ToString().Replace("-", "").Replace(":", "").ToUpper();
                    if (niMac == macString)
                    {
                        // The first matching interface's type is returned.
                        return ni.NetworkInterfaceType;
                    }
                }
            }
            catch(Exception e)
            {
                // Enumeration errors are logged and fall through to null, the same as no match.
                NLogHelper.LogError("获取设备接口类型时发生错误", e);
            }
            
            return null;
        }
        
        /// <summary>
        /// 判断指定IP是否在MAC到IP的映射中被占用
        /// </summary>
        public bool HasIpMapping(string ipAddress)
        {
            // Unusable IP strings are reported as not occupied before any mapping scan.
            if (!IsUsableDeviceIp(ipAddress))
            {
                return false;
            }

            // This is a case-insensitive linear scan over every mapped value, so its cost grows
            // with the number of known devices.
            return _macToIpMapping.Values.Any(x => string.Equals(x, ipAddress, StringComparison.OrdinalIgnoreCase));
        }
        
        #endregion
        
        #region 私有类
        /// <summary>
        /// 设备信息请求状态记录类
        /// </summary>
        private class DeviceInfoRequestState
        {
            /// <summary>
            /// 设备当前状态
            /// </summary>
            public DeviceInfoRequestStatus Status { get; set; }
            
            /// <summary>
            /// 发送时间
            /// </summary>
            public DateTime SendTime { get; set; } = DateTime.MinValue;

            /// <summary>
            /// 最近一次下发静态IP请求时间（UTC）
            /// </summary>
            public DateTime LastNetworkSettingAttemptUtc { get; set; } = DateTime.MinValue;

            /// <summary>
            /// IP切换阶段保护结束时间（UTC），未到该时间不允许自动分配新IP
            /// </summary>
            public DateTime IpSwitchingUntilUtc { get; set; } = DateTime.MinValue;

            /// <summary>
            /// 当前IP切换目标IP
            /// </summary>
            public string? IpSwitchingAllocatedIp { get; set; }
            
            /// <summary>
            /// 第一包仅ARP超时次数（超过4次失败）
            /// </summary>
            public int TimeoutCount { get; set; }

            /// <summary>
            /// 第三包仅网络配置失败次数（固定次数）
            /// </summary>
            public int NetworkInfoRetryCount { get; set; }

            /// <summary>
            /// 上次发送第三包使用的目标IP（用于重试）
            /// </summary>
            public IPAddress? LastNetworkInfoDstIp { get; set; }

            /// <summary>
            /// 上次发送第三包使用的目标MAC（用于重试）
            /// </summary>
            public PhysicalAddress? LastNetworkInfoMacAddress { get; set; }

            /// <summary>
            /// 上次发送第三包时的负载快照（用于重试时复用字段）
            /// </summary>
            public DeviceNetworksInfo? LastNetworkInfoPayload { get; set; }
        }

        /// <summary>
        /// An immutable copy of one received search packet. All fields except the optional
        /// pre-resolved SN must be supplied at construction through required init properties.
        /// </summary>
        private sealed class DeviceSearchPacketSnapshot
        {
            public required string SenderMac { get; init; }
            public required string SenderIP { get; init; }
            public required NovaFrame NovaFrame { get; init; }
            public required ILiveDevice LiveDevice { get; init; }
            public required ArpPacket ArpPacket { get; init; }
            public string? PreResolvedSn { get; init; }
        }

        /// <summary>
        /// Holds queued and running flags for two kinds of task, plus one slot for a processable
        /// snapshot. A dedicated lock object is exposed for coordinating these mutable members.
        /// </summary>
        private sealed class DeviceSearchCoalesceState
        {
            public object Sync { get; } = new();
            public bool FirstTaskQueued { get; set; }
            public bool FirstTaskRunning { get; set; }
            public bool ProcessableTaskQueued { get; set; }
            public bool ProcessableTaskRunning { get; set; }
            public DeviceSearchPacketSnapshot? ProcessableSnapshot { get; set; }
        }
        
        /// <summary>
        /// IP占用信息类
        /// </summary>
        private class IpOccupationInfo
        {
            /// <summary>
            /// 占用状态：1=已分配，2=已完成分配，0=释放
            /// </summary>
            public int Status { get; set; }
            
            /// <summary>
            /// 所属设备SN
            /// </summary>
            public string OwnerSn { get; set; } = string.Empty;
        }

        /// <summary>
        /// 待确认IP分配（仅用于第三包失败回退新IP）
        /// </summary>
        private class PendingIpAllocationInfo
        {
            /// <summary>
            /// 本次新分配的IP
            /// </summary>
            public string AllocatedIp { get; set; } = string.Empty;

            /// <summary>
            /// 静态IP：旧IP；自分配IP：空字符串
            /// </summary>
            public string OldAllocatedIp { get; set; } = string.Empty;
        }

        /// <summary>
        /// IP分配耗时统计状态
        /// </summary>
        private sealed class IpAllocationTimingState
        {
            /// <summary>
            /// The trace id and start time are fixed at creation. IpPickMs stays settable so the
            /// pick duration can be recorded afterwards.
            /// </summary>
            public string TraceId { get; init; } = string.Empty;
            public DateTime StartUtc { get; init; }
            public double IpPickMs { get; set; }
        }
        
        /// <summary>
        /// 网络接口IP地址信息
        /// </summary>
        private sealed class NetworkInterfaceAddressInfo
        {
            public IPAddress IPv4Address { get; }
            public IPAddress SubnetMask { get; }
            public IPAddress Gateway { get; }
            
            /// <summary>
            /// Values are stored once. The get-only properties keep the address triple unchanged
            /// after construction.
            /// </summary>
            public NetworkInterfaceAddressInfo(IPAddress ipv4Address, IPAddress subnetMask, IPAddress gateway)
            {
                IPv4Address = ipv4Address;
                SubnetMask = subnetMask;
                Gateway = gateway;
            }
        }
        
        #endregion
    }
}
