using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Brireria.Base.Log;
using System.Net.NetworkInformation;
using SharpPcap;
using Brireria.Bll.Model.ArpData;
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;
using AddressFamily = System.Net.Sockets.AddressFamily;
using LogModuleType = Brireria.Base.Log.LogModuleType;

namespace Brireria.Bll.Device
{
    /// <summary>
    /// MAC设备服务类
    /// 负责管理基于MAC地址的ARP设备发现和IP地址分配功能
    /// 
    /// 功能列表：
    /// 【获取网卡列表】
    /// - 仅获取有线网卡(Ethernet)和无线网卡(Wireless80211)
    /// 
    /// 【监听ARP请求】
    /// - 只监听ARP请求(ARP Request)，不监听ARP响应(ARP Reply)
    /// - 根据MAC地址判断是否是已知设备
    /// - 新设备: 发送ARP响应(如果已有IP)
    /// - 已知设备: 发送信息获取请求(CMD 9)
    /// 
    /// 【自动分配IP地址】
    /// - 如果ARP包中的IP地址为0.0.0.0，自动分配IP
    /// - 根据ARP包对应的本地网卡IP和子网掩码计算起始IP和可用IP数量
    /// - 发送ARP响应，ARP响应与ARP包的IP为自动分配分配后的IP地址
    /// 
    /// 【发送ARP响应】
    /// - 收到ARP请求Request，协议包中的IP=0表示自动分配IP地址，发送ARP 响应Reply
    /// - 收到ARP请求Request，协议包中的IP≠0表示设备自带IP地址，不需要发送ARP 响应Reply
    /// 
    /// 【发送信息获取请求】
    /// - 收到ARP请求Request，协议包中的网络信息类型为信息获取(0x60)，发送信息获取请求(CMD 9)
    /// 
    /// 【处理信息获取响应】
    /// - CMD 9 信息获取Response，返回网络及无线信息
    /// - 如果未设置IP密码: 进行下一步，发送CMD 10 设置静态IP请求
    /// - 如果已设置IP密码: 需要UI界面输入指定SN的IP密码
    /// 
    /// 【设置静态IP】
    /// - 发送CMD 10 设置静态IP请求
    /// - 接收CMD 10 设置静态IP应答
    /// - 返回设置IP的结果
    /// </summary>
    public partial class MacDeviceService
    {
        #region 可用IP范围管理

        /// <summary>
        /// 根据SN获取该设备网卡的可用IP范围
        /// 通过 out 参数返回起始IP和结束IP，如 "192.168.1.1" 和 "192.168.1.254"
        /// </summary>
        public bool TryGetAvailableIpRangeBySn(string sn, out string startIp, out string endIp)
        {
            // Both outputs are cleared first, so every false return leaves them null.
            startIp = null;
            endIp = null;

            try
            {
                if (string.IsNullOrWhiteSpace(sn))
                {
                    return false;
                }

                // The SN must already map to a live capture adapter with a MAC, because that MAC
                // is what locates the local IP and mask below.
                if (!_snToLiveDeviceMapping.TryGetValue(sn, out var liveDevice) ||
                    liveDevice?.MacAddress == null)
                {
                    return false;
                }

                IPAddress localIpAddress = GetDeviceIPAddress(liveDevice.MacAddress);
                IPAddress subnetMask = GetDeviceSubnetMask(liveDevice.MacAddress);

                if (localIpAddress == null || subnetMask == null)
                {
                    return false;
                }

                // The range reported is simply the first and last element of the computed list. An
                // empty list, such as a subnet with no usable hosts, yields false.
                var availableIPs = CalculateAllAvailableIPsInSubnet(localIpAddress, subnetMask);
                if (availableIPs.Count == 0)
                {
                    return false;
                }

                startIp = availableIPs[0].ToString();
                endIp = availableIPs.Last().ToString();
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into false, so callers only ever see the
                // boolean result.
                NLogHelper.LogError($"TryGetAvailableIpRangeBySn 异常: SN={sn}", ex);
                return false;
            }
        }

        /// <summary>
        /// 判断目标IP是否属于该设备网卡可用IP范围内（根据SN）
        /// </summary>
        public bool IsIpInAvailableHostRangeBySn(string sn, string targetIp)
        {
            // SN 为空时不拦截
            if (string.IsNullOrWhiteSpace(sn))
            {
                // An empty SN gives no adapter to check against, so the check passes rather than
                // blocking the caller.
                return true;
            }

            // 目标IP非法时直接返回 false
            if (!IsValidIPv4String(targetIp))
            {
                // Invalid text is rejected before any lookup, which also guarantees the Parse call
                // below succeeds.
                return false;
            }

            try
            {
                if (!_snToLiveDeviceMapping.TryGetValue(sn, out var liveDevice) ||
                    liveDevice?.MacAddress == null)
                {
                    NLogHelper.LogWarn(LogModuleType.Arp,
                        $"IsIpInAvailableHostRangeBySn 跳过: 找不到SN为 {sn} 的 ILiveDevice 或其MAC地址",
                        nameof(IsIpInAvailableHostRangeBySn));
                    // An unknown device or adapter lets the IP through (true) with a warning. Only
                    // a confirmed out-of-range address or an exception returns false.
                    return true;
                }

                IPAddress localIpAddress = GetDeviceIPAddress(liveDevice.MacAddress);
                IPAddress subnetMask = GetDeviceSubnetMask(liveDevice.MacAddress);

                if (localIpAddress == null || subnetMask == null)
                {
                    NLogHelper.LogWarn(LogModuleType.Arp,
                        $"IsIpInAvailableHostRangeBySn 跳过: SN={sn} 对应网卡未获取到本地IP或子网掩码",
                        nameof(IsIpInAvailableHostRangeBySn));
                    return true;
                }

                var isIn = IsIpInSubnetAvailableHostRange(IPAddress.Parse(targetIp.Trim()), localIpAddress, subnetMask);

                if (!isIn)
                {
                    NLogHelper.LogWarn(LogModuleType.Arp,
                        $"IP {targetIp} 不在设备 {sn} 的可用IP范围内",
                        nameof(IsIpInAvailableHostRangeBySn));
                }

                return isIn;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"IsIpInAvailableHostRangeBySn 异常: SN={sn}, IP={targetIp}", ex);
                // Unlike the lookup failures above, an exception blocks the IP.
                return false;
            }
        }

        #endregion

        #region 本地 PC 网卡状态工具方法

        /// <summary>
        /// 尝试获取 SN 对应设备当前报告的 DHCP 标志
        /// 当设备返回 DHCP=1（正在请求自动分配）但本机网卡已就绪时，需要勉强重设静态IP
        /// 以解除设备因 DHCP=1 而滞留的死锁状态
        /// </summary>
        public bool TryGetDeviceOriginalDhcpBySn(string sn, out int dhcp)
        {
            // dhcp stays 0 on every false return, so callers must check the result before trusting
            // the value.
            dhcp = 0;
            if (string.IsNullOrWhiteSpace(sn))
                return false;

            if (!_snToNetworkInfoMapping.TryGetValue(sn, out var info) || info.Networks == null || info.Networks.Count == 0)
                return false;

            // Only the first reported network entry is read. Any further entries are ignored.
            dhcp = info.Networks[0].Dhcp;
            return true;
        }

        /// <summary>
        /// 判断 SN 对应的本机网卡是否处于静态IP配置状态
        /// 用于检测本机重新静态IP后是否需要重新下发设备网络配置
        /// </summary>
        public bool IsLocalPcStaticIpBySn(string sn)
        {
            if (string.IsNullOrWhiteSpace(sn))
                return false;

            // An SN with no adapter or MAC is reported as not static, the same answer as a DHCP
            // adapter.
            if (!_snToLiveDeviceMapping.TryGetValue(sn, out var liveDevice) || liveDevice?.MacAddress == null)
                return false;

            return IsLocalNetworkInterfaceStatic(liveDevice.MacAddress);
        }

        /// <summary>
        /// 通过 MAC 地址匹配当前活动网卡，判断是否为静态IP配置
        /// </summary>
        private static bool IsLocalNetworkInterfaceStatic(PhysicalAddress macAddress)
        {
            try
            {
                // Both MAC strings are reduced to bare upper-case hex, so "00-1A-2B-3C-4D-5E",
                // "00:1a:2b:3c:4d:5e" and "001A2B3C4D5E" all compare equal.
                var targetMac = macAddress.ToString().Replace("-", "").Replace(":", "").ToUpper();

                foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only interfaces that are up are considered, so a matching adapter that is
                    // down counts as no match.
                    if (ni.OperationalStatus != OperationalStatus.Up)
                        continue;

                    var niMac = ni.GetPhysicalAddress();
                    if (niMac == null || niMac.GetAddressBytes().Length == 0)
                        continue;

                    var niMacStr = niMac.ToString().Replace("-", "").Replace(":", "").ToUpper();
                    if (niMacStr != targetMac)
                        continue;

                    var ipProps = ni.GetIPProperties();
                    var ipv4Props = ipProps.GetIPv4Properties();
                    // The first matching interface decides the answer: static means DHCP is
                    // disabled on its IPv4 settings.
                    return !ipv4Props.IsDhcpEnabled;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Arp,
                    "判断本地网卡是否为静态IP时发生异常", ex, nameof(IsLocalNetworkInterfaceStatic));
            }

            // Reached when no interface matches or an exception occurred, so false means either
            // DHCP or unknown.
            return false;
        }

        #region 密码验证相关 (v2.1)

        /// <summary>
        /// 判断错误码是否为密码验证类错误
        /// 根据协议文档 v2.1：
        ///   - ERR_PASSWORD_EMPTY (10): 密码字段为空或未启用
        ///   - ERR_PASSWORD_INVALID (11): 8字节 HEX 格式校验失败
        ///   - ERR_PASSWORD_MISMATCH (12): 密码不匹配
        /// </summary>
        private static bool IsPasswordVerificationError(int errorCode)
        {
            // Only these three codes count as password failures. Any other error code is treated
            // as a different kind of failure by the caller.
            return errorCode == 10 || errorCode == 11 || errorCode == 12;
        }

        #endregion

        #endregion

        #region 密码验证相关 (v2.1)

        /// <summary>
        /// 根据SN设置静态IP（用于UI调用）
        /// 
        /// 工作流程：
        /// 1. 根据SN查找对应的LiveDevice实例、MAC地址及当前IP
        /// 2. 记录待释放的旧IP和目标IP
        /// 3. 复制原始网络对象，修改IP、子网掩码、网关和密码，并启用密码校验
        /// 4. 发送包含修改后网络信息的ARP包
        /// </summary>
        /// <param name="sn">要设置IP的SN</param>
        /// <param name="targetIp">目标IP地址</param>
        /// <param name="password">IP密码（verify_password）</param>
        /// <returns>是否成功发送设置请求</returns>
        public bool SetStaticIpBySn(string sn, string targetIp, string password)
        {
            try
            {
                // Three lookups must succeed in order: SN to adapter, SN to MAC string, then MAC
                // string to current IP. Only the last one is optional.
                NLogHelper.LogInfo(LogModuleType.Arp, $"收到设置静态IP请求: SN={sn}, TargetIP={targetIp}", nameof(SetStaticIpBySn));

                // 1. 根据SN查找设备接口
                if (!_snToLiveDeviceMapping.TryGetValue(sn, out var liveDevice))
                {
                    NLogHelper.LogWarn(LogModuleType.Arp, $"找不到SN为 {sn} 的 ILiveDevice 实例", nameof(SetStaticIpBySn));
                    return false;
                }

                // 2. 获取MAC地址
                if (!_snToMacMapping.TryGetValue(sn, out var macAddress))
                {
                    NLogHelper.LogWarn(LogModuleType.Arp, $"找不到SN为 {sn} 的 MAC 地址映射", nameof(SetStaticIpBySn));
                    return false;
                }

                // 3. 获取当前设备IP地址
                if (!_macToIpMapping.TryGetValue(macAddress, out var currentIpAddress))
                {
                    // A missing current IP is logged but does not stop the request.
                    // currentIpAddress is then null, which later selects the broadcast
                    // destination.
                    NLogHelper.LogWarn(LogModuleType.Arp, $"找不到MAC地址为 {macAddress} 的当前 IP 地址记录", nameof(SetStaticIpBySn));
                }

                // 4. 记录SN, 旧IP, 新IP的映射关系
                if (!string.IsNullOrWhiteSpace(currentIpAddress) &&
                    !string.Equals(currentIpAddress, targetIp, StringComparison.OrdinalIgnoreCase))
                {
                    // The pending entry is created on first use per SN. The old IP is kept only
                    // when it exists and differs from the target, compared case-insensitively.
                    _snToPendingIpAllocationInfos.GetOrAdd(sn, _ => new PendingIpAllocationInfo()).OldAllocatedIp = currentIpAddress;
                    NLogHelper.LogInfo(LogModuleType.Arp, $"设备 {sn} 记录待释放旧IP: {currentIpAddress}，目标IP: {targetIp}", nameof(SetStaticIpBySn));
                }
                else
                {
                    // An empty OldAllocatedIp marks that there is no separate old address to
                    // release, either because none was known or because it equals the target.
                    _snToPendingIpAllocationInfos.GetOrAdd(sn, _ => new PendingIpAllocationInfo()).OldAllocatedIp = string.Empty;
                }

                // The target IP is recorded before the network info is checked, so it stays
                // recorded even when a later step returns false.
                _snToPendingIpAllocationInfos.GetOrAdd(sn, _ => new PendingIpAllocationInfo()).AllocatedIp = targetIp;

                // 5. 查找该设备MAC对应的原始网络信息
                if (_snToNetworkInfoMapping.TryGetValue(sn, out var originalNetworksObject))
                {
                    // 深拷贝原始网络对象再修改要发送的 IP 地址和密码
                    DeviceNetworksInfo networksObject = CloneDeviceNetworksInfo(originalNetworksObject);

                    // The edits below go to the object returned by CloneDeviceNetworksInfo. The
                    // cached value is used only as the clone source.
                    NLogHelper.LogInfo(LogModuleType.Arp, $"找到设备 {sn} 的原始网络信息，将基于原始信息进行修改", nameof(SetStaticIpBySn));

                    // 6. 修改原始网络对象的目标IP和密码
                    if (networksObject.Networks != null && networksObject.Networks.Count > 0)
                    {
                        // 取第一个网络接口（从MAC地址对应的设备中获取原始网络信息）
                        var networkConfig = networksObject.Networks[0];
                        // Only the first network entry is rewritten. Any other entries are sent
                        // exactly as they were reported.
                        networkConfig.Dhcp = 0; // 静态IP，明确写入为 0（非自动分配）
                        networkConfig.Ip = targetIp; //用户输入的目标IP(NET_SET_IP) 依次赋值

                        // 将本机当前网卡的子网掩码和网关赋值给修改后的网络配置开始
                        IPAddress subnetMask = GetDeviceSubnetMask(liveDevice.MacAddress);
                        // The mask and gateway come from the local adapter that saw the device, so
                        // the device is placed on the PC's own subnet.
                        IPAddress gateway = GetGatewayIPAddress(liveDevice.MacAddress);
                        if (subnetMask != null)
                        {
                            networkConfig.SubnetMask = subnetMask.ToString();
                        }
                        else
                        {
                            // 未能获取网卡关联的子网掩码
                            NLogHelper.LogInfo(LogModuleType.Arp, $"设备 {sn} ,未获取到子网掩码", nameof(SetStaticIpBySn));
                            // Without a mask the request is abandoned and no packet is sent,
                            // although the pending allocation entry written above remains.
                            return false;
                        }
                        if (gateway != null)
                        {
                            networkConfig.Gateway = gateway.ToString();
                        }
                        else
                        {
                            networkConfig.Gateway = "0.0.0.0"; // 无网关
                            NLogHelper.LogInfo(LogModuleType.Arp, $"设备 {sn} ,未获取到网关", nameof(SetStaticIpBySn));
                        }
                        //用户输入的密码(NET_SET_PASSWORD) 依次赋值
                        networksObject.Password = password;
                        //开启设备端的密码校验
                        networksObject.IsEnablePasswordCheck = true;

                        NLogHelper.LogInfo(LogModuleType.Arp, $"已修改设备 {sn} 的网络信息: IP={targetIp}, SubnetMask={networkConfig.SubnetMask}, Gateway={networkConfig.Gateway}, 已启用密码校验", nameof(SetStaticIpBySn));

                        // 7. 发送ARP包,协议包含修改后的网络信息
                        IPAddress destIp = IPAddress.Parse(currentIpAddress ?? "255.255.255.255");
                        // Separators are stripped because the MAC is held as text and
                        // PhysicalAddress.Parse is given bare hex digits here.
                        var destPhysicalAddress = PhysicalAddress.Parse(macAddress.Replace("-", "").Replace(":", ""));

                        SendNetworkInfoArpRequest(liveDevice, destIp, destPhysicalAddress, networksObject, sn);

                        // True means only that the request was handed to
                        // SendNetworkInfoArpRequest. The device's CMD 10 reply is handled
                        // elsewhere.
                        return true;
                    }
                    else
                    {
                        NLogHelper.LogWarn(LogModuleType.Arp, $"设备 {sn} 的原始网络信息中没有网卡信息，不设置", nameof(SetStaticIpBySn));
                    }
                }
                else
                {
                    NLogHelper.LogWarn(LogModuleType.Arp, $"找不到设备 {sn} 的原始网络信息，不设置", nameof(SetStaticIpBySn));
                }

                // Reached when there is no cached network info, or when it lists no networks.
                return false;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"根据SN设置静态IP时发生异常: SN={sn}", ex);
                return false;
            }
        }
        #endregion

        #region 获取网卡列表
        /// <summary>
        /// 从CaptureDeviceList获取网卡列表
        /// 
        /// 功能说明：
        /// 1. 通过SharpPcap获取系统上所有的有线和无线网卡
        /// 2. 只获取有线网卡(Ethernet)和无线网卡(Wireless80211)
        /// 3. 排除没有MAC地址的虚拟网卡等非物理网卡
        /// 
        /// 返回值：
        /// - List<ILiveDevice>: 过滤后的网卡列表
        /// 
        /// 注意：
        /// - ILiveDevice是SharpPcap库的接口类型，用于表示网络设备
        /// </summary>
        public List<ILiveDevice> GetNetworkCardList()
        {
            // The list is created outside the try block, so every failure path still returns a
            // list: empty, or holding only the adapters added before the exception.
            List<ILiveDevice> networkCardList = new List<ILiveDevice>();

            try
            {
                // 使用SharpPcap获取网卡列表
                foreach (var device in CaptureDeviceList.Instance)
                {
                    // 跳过没有MAC地址的设备(如虚拟设备)
                    if (device.MacAddress != null)
                    {
                        // The interface type is found by MAC, so an adapter whose MAC matches no
                        // known interface type is left out.
                        NetworkInterfaceType? interfaceType = GetDeviceInterfaceType(device.MacAddress);

                        // 只添加有线网卡和无线网卡
                        if (IsWiredNetworkInterface(interfaceType) ||
                            IsWirelessNetworkInterface(interfaceType))
                        {
                            networkCardList.Add(device);
                        }
                    }
                }
            }
            catch (DllNotFoundException ex)
            {
                // A missing pcap runtime only disables ARP discovery. It is logged and an empty
                // list is returned instead of throwing.
                NLogHelper.LogError(LogModuleType.Arp,
                    "未检测到 WinPcap/Npcap (wpcap.dll)，跳过网卡列表获取。请安装 Npcap 以启用 ARP 设备搜索功能。",
                    ex);
            }
            catch (BadImageFormatException ex)
            {
                // A pcap library of the wrong bitness is handled the same way as a missing one.
                NLogHelper.LogError(LogModuleType.Arp,
                    "wpcap 模块加载失败（可能为 32/64 位不匹配），跳过网卡列表获取。",
                    ex);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Arp,
                    "获取网卡列表时发生异常，跳过 ARP 相关功能。",
                    ex);
            }

            return networkCardList;
        }
        #endregion

        /// <summary>
        /// 校验 IPv4 地址。
        /// </summary>
        private static bool IsValidIPv4(IPAddress ip)
        {
            // Checks run in order (null, address family, byte length, mapped form), and each
            // failure logs its own reason before returning false.
            if (ip == null)
            {
                NLogHelper.LogWarn(LogModuleType.Arp, "IPv4 校验失败：IP 为 null", nameof(IsValidIPv4));
                return false;
            }

            // Only InterNetwork (IPv4) passes. Any IPv6 address, such as "::1", is rejected here.
            if (ip.AddressFamily != AddressFamily.InterNetwork)
            {
                NLogHelper.LogWarn(LogModuleType.Arp, $"IPv4 校验失败：地址族不是 InterNetwork，ip={ip}, family={ip.AddressFamily}", nameof(IsValidIPv4));
                return false;
            }

            var bytes = ip.GetAddressBytes();
            if (bytes.Length != 4)
            {
                NLogHelper.LogWarn(LogModuleType.Arp, $"IPv4 校验失败：bytes 长度不是 4，ip={ip}, len={bytes.Length}", nameof(IsValidIPv4));
                return false;
            }

            // 拒绝 ::ffff:192.0.2.1 这种映射地址（避免与 IPv6 混淆）
            if (ip.IsIPv4MappedToIPv6)
            {
                NLogHelper.LogWarn(LogModuleType.Arp, $"IPv4 校验失败：IPv4-mapped IPv6 不允许，ip={ip}", nameof(IsValidIPv4));
                return false;
            }

            return true;
        }

        /// <summary>
        /// 校验 IPv4 字符串；只允许明确可解析的 IPv4 设备地址。
        /// </summary>
        private static bool IsValidIPv4String(string value)
        {
            // Null, empty and whitespace-only text all fail before parsing is attempted.
            if (string.IsNullOrWhiteSpace(value))
            {
                NLogHelper.LogWarn(LogModuleType.Arp, "IPv4 字符串校验失败：value 为空", nameof(IsValidIPv4String));
                return false;
            }

            if (!IPAddress.TryParse(value.Trim(), out var ip))
            {
                NLogHelper.LogWarn(LogModuleType.Arp, $"IPv4 字符串校验失败：无法解析为 IP，value={value}", nameof(IsValidIPv4String));
                return false;
            }

            return IsValidIPv4(ip);
        }

        /// <summary>
        /// 设备自动分配IP使用的是 0.0.0.0，该值本身可以表达自动分配地址；
        /// 其他无效或非 IPv4 占位值仍按异常数据处理。
        /// </summary>
        private static bool IsUsableDeviceIp(string value)
        {
            if (!IsValidIPv4String(value))
            {
                return false;
            }

            return !IsZeroIpv4(value);
        }

        /// <summary>
        /// 0.0.0.0 只能作为设备自动分配IP使用标记；不能作为本机或目标设备目标IP。
        /// </summary>
        private static bool IsZeroIpv4(string value)
        {
            // This is a plain text comparison after trimming. Null becomes null and so never
            // matches.
            return string.Equals(value?.Trim(), "0.0.0.0", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// IP切换中的旧设备ARP可能仍以 0.0.0.0 的旧状态发出；只有在本地切换保护中才跳过该噪声包。
        /// </summary>
        private bool IsDeviceInIpSwitching(string sn)
        {
            // The guard is active only while IpSwitchingUntilUtc is still in the future.
            // ClearDeviceIpSwitching's DateTime.MinValue always fails this test, and so does a
            // device with no request state.
            return _deviceInfoRequestStates.TryGetValue(sn, out var requestState) &&
                   requestState.IpSwitchingUntilUtc > DateTime.UtcNow;
        }

        /// <summary>
        /// 仅在本地即将下发自动分配包或已下发自动分配的保护窗口内忽略 0.0.0.0 ARP。
        /// </summary>
        private bool ShouldIgnoreZeroIpDuringIpSwitching(string sn, string senderIP)
        {
            return IsDeviceInIpSwitching(sn) && IsZeroIpv4(senderIP);
        }

        /// <summary>
        /// 识别要把设备切回自动分配IP的请求。OriginalDhcp 是设备刚上报的只读状态，不能当成本地目标。
        /// </summary>
        private static bool IsAutoAllocationNetworkPayload(DeviceNetworksInfo payload)
        {
            // A missing or empty network list never counts as an auto-allocation payload.
            if (payload?.Networks == null || payload.Networks.Count == 0)
            {
                return false;
            }

            // Every entry must be unmodified with Dhcp 0. A single modified entry makes the whole
            // payload a normal network change.
            return payload.Networks.All(network => !network.IsNetworkModified && network.Dhcp == 0);
        }

        /// <summary>
        /// 标记设备已收到静态IP或自动分配指令，在下一次可见变化前压住之前缓存或广播的旧 ARP。
        /// </summary>
        private void MarkDeviceIpSwitching(string sn, string allocatedIp, DeviceInfoRequestState requestState)
        {
            // The window reuses the retry cooldown. With a cooldown of 30 the guard ends 30
            // seconds from now unless it is cleared earlier.
            requestState.IpSwitchingUntilUtc = DateTime.UtcNow.AddSeconds(AutoIpAllocationRetryCooldownSeconds);
            // allocatedIp may be null, which the log line shows as "(null)". It is cleared again
            // in ClearDeviceIpSwitching.
            requestState.IpSwitchingAllocatedIp = allocatedIp;
            NLogHelper.LogInfo(LogModuleType.Arp,
                $"设备 {sn} 进入IP切换中状态，allocatedIp={allocatedIp ?? "(null)"}, guardSeconds={AutoIpAllocationRetryCooldownSeconds}",
                nameof(MarkDeviceIpSwitching));
        }

        /// <summary>
        /// 清除本地 IP 切换保护，让新的正常 ARP 可以重新触发设备状态机。
        /// </summary>
        private void ClearDeviceIpSwitching(string sn, string reason)
        {
            // Returns early when there is no state or no active window, so repeated clears write
            // no extra log lines.
            if (!_deviceInfoRequestStates.TryGetValue(sn, out var requestState) ||
                requestState.IpSwitchingUntilUtc == DateTime.MinValue)
            {
                return;
            }

            // Setting MinValue rather than now guarantees IsDeviceInIpSwitching fails regardless
            // of clock comparisons.
            requestState.IpSwitchingUntilUtc = DateTime.MinValue;
            requestState.IpSwitchingAllocatedIp = null;
            NLogHelper.LogInfo(LogModuleType.Arp,
                $"设备 {sn} 退出IP切换中状态，reason={reason}",
                nameof(ClearDeviceIpSwitching));
        }

        /// <summary>
        /// 子网掩码必须是合法的 IPv4 地址，且不能为 0.0.0.0。
        /// </summary>
        private static bool IsValidSubnetMask(IPAddress mask)
        {
            // Beyond being IPv4, only the all-zero mask is rejected. No check is made that the
            // bits are contiguous, so any other non-zero IPv4 value passes.
            if (!IsValidIPv4(mask))
            {
                return false;
            }

            var b = mask.GetAddressBytes();

            // 禁止 0.0.0.0 作为掩码
            if (b[0] == 0 && b[1] == 0 && b[2] == 0 && b[3] == 0)
            {
                NLogHelper.LogWarn(LogModuleType.Arp, $"子网掩码校验失败：掩码为 /0，不允许 mask={mask}", nameof(IsValidSubnetMask));
                return false;
            }

            return true;
        }

        /// <summary>
        /// 全局广播地址兜底
        /// </summary>
        private static IPAddress GetFallbackBroadcastAddress()
        {
            // Used whenever no subnet-specific broadcast can be derived.
            return IPAddress.Broadcast; // 255.255.255.255
        }

        /// <summary>
        /// 计算广播地址
        ///
        /// 功能说明：
        /// 按 /24 网段处理，把IP地址的最后一个字节置为 255
        ///
        /// 例如：
        /// - IP: 192.168.1.10
        /// - 广播地址: 192.168.1.255
        ///
        /// IP 非法时返回全局广播地址 255.255.255.255
        /// </summary>
        IPAddress CalculateBroadcastAddress(IPAddress ipAddress)
        {
            if (!IsValidIPv4(ipAddress))
            {
                return GetFallbackBroadcastAddress();
            }

            var bytes = ipAddress.GetAddressBytes();
            if (bytes.Length != 4)
            {
                return GetFallbackBroadcastAddress();
            }

            // 主机部分（末字节）全填 1
            bytes[3] = 255;

            return new IPAddress(bytes);
        }

    }
}
