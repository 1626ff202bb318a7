/*
 * A process-wide singleton that runs one TCP listener per device, keyed by SN, and turns the JSON
 * log messages those listeners receive into RealTimeLogEntry objects. SetDeviceModel has to be
 * called first: until then the start, stop and clear command methods only report error -1 through
 * their callbacks. Every listener is built with OnTcpMessageReceived as its message handler. That
 * handler parses the JSON, formats a text line and resolves the sender to an SN through the
 * SN-to-IP map filled by RegisterDevice. It then hands the entry to the single callback set by
 * SetLogReceivedCallback. Messages from senders that cannot be matched to a registered device are
 * dropped silently. UnregisterDevice removes both the map entry and the listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brireria.Base.Network;
using Brireria.Base.Log;
using brireria.Core.Device;
using Brireria.Core.Device.Control.JTTraffic;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Base.Utils.Helper;

namespace Brireria.Bll.Device.RealTimeLog
{
    /// <summary>
    /// 实时日志服务
    /// 为每个设备创建独立的 TCP Socket 监听
    /// </summary>
    public class RealTimeLogService
    {
        /// <summary>
        /// Created eagerly. Because the constructor is private, every caller shares the same server
        /// dictionary, IP map and callback.
        /// </summary>
        private static readonly RealTimeLogService _instance = new RealTimeLogService();
        public static RealTimeLogService Instance => _instance;

        /// <summary>
        /// This field and _jtRepository stay null until SetDeviceModel runs. The clear command
        /// needs the model, and the start and stop commands need the repository.
        /// </summary>
        private DeviceModel _deviceModel;
        private IJTRepository _jtRepository;

        /// <summary>
        /// 设备TCP服务器实例管理（字典，key为SN）
        /// 注销设备时会将其从字典中移除并释放
        /// </summary>
        private readonly ConcurrentDictionary<string, TcpServer> _deviceTcpServers = new ConcurrentDictionary<string, TcpServer>();

        /// <summary>
        /// 设备IP和SN的映射关系（用于通过客户端IP查找设备SN）
        /// key: 设备SN, value: 设备IP
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _deviceIpMap = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Holds a single subscriber. Each SetLogReceivedCallback call replaces the previous one,
        /// and while it is null, parsed entries are discarded.
        /// </summary>
        private Action<string, RealTimeLogEntry> _onLogReceivedCallback;

        /// <summary>
        /// 私有构造函数
        /// </summary>
        private RealTimeLogService()
        {
            // 设备模型将在需要时注入
        }

        /// <summary>
        /// 设置设备模型（用于传递给服务）
        /// </summary>
        public void SetDeviceModel(DeviceModel deviceModel)
        {
            _deviceModel = deviceModel;
            // The repository is rebuilt from the supplied model on every call, so both fields
            // always refer to the same device model.
            DeviceControlRepositories deviceControlRepositories = new DeviceControlRepositories(_deviceModel);
            _jtRepository = deviceControlRepositories.JTRepository;
        }

        /// <summary>
        /// 发送启动日志命令（StartLogSocket）
        /// </summary>
        public void SendStartLogSocketCommand(string serverIp, int serverPort, Action<ResultData<bool>> onResult = null)
        {
            // The failure is reported through onResult with code -1 instead of an exception, so a
            // caller waiting on the callback still hears back.
            if (_jtRepository == null)
            {
                NLogHelper.LogWarn("RealTimeLogService: _jtRepository is null");
                onResult?.Invoke(ResultData<bool>.Error(-1, "Repository未设置"));
                return;
            }

            // Reporting of success or failure beyond the null check is left to the repository.
            _jtRepository.SendStartLogSocketCommand(serverIp, serverPort, onResult);
        }

        /// <summary>
        /// 发送停止日志命令（StopLogSocket）
        /// </summary>
        public void SendStopLogSocketCommand(Action<ResultData<bool>> onResult = null)
        {
            // Same guard and -1 error contract as the start command.
            if (_jtRepository == null)
            {
                NLogHelper.LogWarn("RealTimeLogService: _jtRepository is null");
                onResult?.Invoke(ResultData<bool>.Error(-1, "Repository未设置"));
                return;
            }

            _jtRepository.SendStopLogSocketCommand(onResult);
        }

        /// <summary>
        /// 发送清除日志命令
        /// </summary>
        public void SendClearLogCommand(Action<ResultData<bool>> onResult = null)
        {
            // The clear command posts through GatewayProtocol with the device model directly, so
            // it checks _deviceModel rather than _jtRepository.
            if (_deviceModel == null)
            {
                NLogHelper.LogWarn("RealTimeLogService: _deviceModel is null");
                onResult?.Invoke(ResultData<bool>.Error(-1, "设备模型未设置"));
                return;
            }

            try
            {
                // Posts to the clear endpoint with both trailing arguments null. The gateway
                // result is mapped to ResultData<bool>: success becomes true, and failure passes
                // the gateway's code and message through.
                GatewayProtocol.Instance.PostAsync<object>(
                    (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            onResult?.Invoke(ResultData<bool>.Success(true));
                        }
                        else
                        {
                            NLogHelper.LogWarn($"清除日志命令发送失败: {result.Message}");
                            onResult?.Invoke(ResultData<bool>.Error(result.Code, result.Message));
                        }
                    },
                    _deviceModel,
                    "/terminal/core/v1/sys/log/clear",
                    null,
                    null
                );
            }
            catch (Exception ex)
            {
                // Covers only exceptions thrown while issuing the post. Failures that arrive later
                // come through the result lambda above.
                NLogHelper.LogError("发送清除日志命令失败: " + ex.Message, ex);
                onResult?.Invoke(ResultData<bool>.Error(-1, ex.Message));
            }
        }

        /// <summary>
        /// 创建设备独立的TCP服务器实例
        /// 每个设备使用独立的端口和TCP服务器进行通信
        /// </summary>
        /// <param name="deviceSn">设备SN</param>
        /// <param name="localIp">本地IP地址</param>
        /// <param name="port">监听端口</param>
        /// <param name="onServerStart">服务器启动成功回调</param>
        /// <param name="onServerError">服务器启动失败回调（端口被其他软件占用时调用）</param>
        /// <param name="onClientConnected">客户端连接回调</param>
        /// <param name="onClientDisconnected">客户端断开回调</param>
        /// <returns>创建的TCP服务器实例，如果端口被其他软件占用则返回null</returns>
        public TcpServer CreateTcpServerForDevice(
            string deviceSn,
            string localIp,
            int port,
            Action onServerStart = null,
            Action onServerError = null,
            Action onClientConnected = null,
            Action onClientDisconnected = null)
        {
            // An empty SN fails before any existing server is touched.
            if (string.IsNullOrEmpty(deviceSn))
            {
                NLogHelper.LogWarn("CreateTcpServerForDevice: deviceSn为空");
                onServerError?.Invoke();
                return null;
            }

            // 如果已经存在该设备的TCP服务器，先停止并从字典中移除
            if (_deviceTcpServers.TryRemove(deviceSn, out var oldServer))
            {
                // The old server leaves the dictionary before the port checks, so re-creating a
                // server for the same SN on the same port is not counted as a conflict with
                // itself. Once it is removed, any later failure in this method leaves the device
                // with no server.
                try
                {
                    // 完全释放资源，确保端口被释放
                    oldServer.Stop(false);
                    // Stop(false) followed by Dispose matches the teardown in UnregisterDevice. A
                    // failure here is only logged, and creation carries on.
                    oldServer.Dispose();
                    NLogHelper.LogInfo($"[TCP服务器] 停止设备 {deviceSn} 的旧TCP服务器");
                }
                catch (Exception ex)
                {
                    NLogHelper.LogWarn($"[TCP服务器] 停止设备 {deviceSn} 的旧TCP服务器失败: {ex.Message}");
                }
            }

            // 先检查端口是否被系统其他进程占用
            if (NetworkHelper.IsTcpPortInUse(port))
            {
                // The system-wide port check comes first. When it fails, onServerError fires and
                // null is returned, the same contract as every other failure path here.
                NLogHelper.LogWarn($"端口 {port} 被其他软件占用（绑定到所有接口），无法创建TCP服务器");
                onServerError?.Invoke();
                return null;
            }

            // 检查端口是否被其他设备占用
            foreach (var kvp in _deviceTcpServers)
            {
                // Checks the ports of all other devices' servers. For example, if device A listens
                // on 8000, creating a server on 8000 for device B returns null and calls B's
                // onServerError, while A keeps running.
                if (kvp.Value?.Port == port)
                {
                    NLogHelper.LogWarn($"端口 {port} 已被设备 {kvp.Key} 占用，无法为设备 {deviceSn} 创建TCP服务器");
                    onServerError?.Invoke();
                    return null;
                }
            }

            try
            {
                // 创建新的TCP服务器实例
                var tcpServer = new TcpServer(
                    localIp,
                    port,
                    OnTcpMessageReceived,  // 使用实例方法
                    onServerStart,
                    onServerError,
                    onClientConnected,
                    onClientDisconnected
                );

                // Start runs before the server is stored, so a server whose Start throws is never
                // added to the dictionary.
                tcpServer.Start();

                // 将TCP服务器实例存储到字典中（key为SN）
                _deviceTcpServers.TryAdd(deviceSn, tcpServer);

                // From here on the instance is tracked under its SN, so a later create for the
                // same SN or UnregisterDevice stops and disposes it.
                NLogHelper.LogInfo($"[TCP服务器] 为设备 {deviceSn} 创建TCP服务器，监听 {localIp}:{port}");

                return tcpServer;
            }
            catch (SocketException socketEx)
            {
                // 端口绑定失败（可能是端口被占用）
                if (socketEx.SocketErrorCode == SocketError.AddressAlreadyInUse ||
                    socketEx.ErrorCode == 10048) // WSAEADDRINUSE
                {
                    // The address-in-use branch and the other socket-error branch behave the same
                    // way: log, call onServerError, return null. Only the log level and text
                    // differ.
                    NLogHelper.LogWarn($"端口 {port} 在IP {localIp} 上已被占用，无法创建TCP服务器: {socketEx.Message}");
                    onServerError?.Invoke();
                    return null;
                }
                else
                {
                    NLogHelper.LogError("创建TCP服务器失败（Socket异常）: " + socketEx.Message, socketEx);
                    onServerError?.Invoke();
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any non-socket exception follows the same null-plus-onServerError contract.
                NLogHelper.LogError("创建TCP服务器失败: " + ex.Message, ex);
                onServerError?.Invoke();
                return null;
            }
        }

        /// <summary>
        /// 注册设备的SN和IP映射关系
        /// </summary>
        public void RegisterDevice(string sn, string ip)
        {
            // Both values are required. A call missing either one logs a warning and leaves the
            // map unchanged.
            if (string.IsNullOrEmpty(sn) || string.IsNullOrEmpty(ip))
            {
                NLogHelper.LogWarn($"RegisterDevice: SN或IP为空，SN={sn}, IP={ip}");
                return;
            }

            NLogHelper.LogInfo($"[注册设备] 注册设备: SN={sn}, IP={ip}");
            // Re-registering an SN replaces its IP. Two SNs may share one IP, and then
            // FindDeviceSnByIp returns whichever pair the dictionary enumerates first.
            _deviceIpMap.AddOrUpdate(sn, ip, (key, oldValue) => ip);
        }

        /// <summary>
        /// 注销设备的SN和IP映射关系
        /// </summary>
        public void UnregisterDevice(string sn)
        {
            if (string.IsNullOrEmpty(sn))
            {
                NLogHelper.LogWarn("[注销设备] SN为空");
                return;
            }

            NLogHelper.LogInfo($"[注销设备] 注销设备: SN={sn}");
            // The map entry goes first, so messages from this device are dropped even if stopping
            // its server fails below.
            _deviceIpMap.TryRemove(sn, out _);
            
            // 停止并移除该设备的TCP服务器
            if (_deviceTcpServers.TryRemove(sn, out var tcpServer))
            {
                try
                {
                    // Failures while stopping are logged and swallowed; the server has already
                    // left the dictionary either way.
                    tcpServer.Stop(false);
                    tcpServer.Dispose();
                    NLogHelper.LogInfo($"[TCP服务器] 停止并移除设备 {sn} 的TCP服务器");
                }
                catch (Exception ex)
                {
                    NLogHelper.LogWarn($"[TCP服务器] 停止设备 {sn} 的TCP服务器失败: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// 设置日志接收回调（用于服务层接收日志，然后更新状态）
        /// </summary>
        public void SetLogReceivedCallback(Action<string, RealTimeLogEntry> onLogReceived)
        {
            // Replaces, rather than adds to, any previously set callback.
            _onLogReceivedCallback = onLogReceived;
        }

        /// <summary>
        /// TCP消息接收处理（实例方法）
        /// 可以从 _deviceIpMap 中查找设备
        /// </summary>
        private void OnTcpMessageReceived(string clientIp, string jsonString)
        {
            // Any exception from parsing, formatting or the callback itself is logged here and
            // never propagates back into the TCP server.
            try
            {
                JObject jsonObject = null;
                try
                {
                    // Malformed JSON is dropped with a warning.
                    jsonObject = JObject.Parse(jsonString);
                }
                catch (Exception parseEx)
                {
                    NLogHelper.LogWarn($"JSON解析失败 from {clientIp}: {parseEx.Message}");
                    return;
                }

                if (jsonObject == null)
                {
                    NLogHelper.LogWarn($"JSON对象为null from {clientIp}");
                    return;
                }

                // Messages without a time field are ignored without logging.
                if (!jsonObject.ContainsKey("time"))
                {
                    return;
                }

                // 解析时间戳
                long timestamp = jsonObject["time"]?.Value<long>() ?? 0;
                // A zero or null time is also dropped. Otherwise the value is read as Unix
                // milliseconds and converted to local time.
                if (timestamp == 0)
                {
                    return;
                }

                DateTime dt = DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime;
                // Milliseconds follow a colon rather than a dot, and the trailing space separates
                // the timestamp from what comes next.
                string logText = dt.ToString("yyyy-MM-dd HH:mm:ss:fff") + " ";

                // 解析日志类型
                int logType = jsonObject["type"]?.Value<int>() ?? -1;
                // A missing type becomes -1 and is dropped. Any non-negative value is cast to
                // LogType even if it is undefined, and then falls to the default branch.
                if (logType < 0)
                {
                    return;
                }

                // 根据日志类型读取日志内容
                LogType type = (LogType)logType;
                // TCP and UDP messages carry byte arrays prefixed with the peer IP and a direction
                // label. Every other type treats obj as text.
                switch (type)
                {
                    case LogType.TCP:
                        {
                            string ip = jsonObject["ip"]?.ToString() ?? string.Empty;
                            int direct = jsonObject["direct"]?.Value<int>() ?? 0;
                            // Direction 0, or a missing field, gives the send label. Any other
                            // value gives the receive label.
                            string directStr = direct == 0 ? "发送指令" : "接收指令";
                            logText += $"ip:{ip} {directStr} ";
                        }
                        logText += ReadTcpLog(jsonObject);
                        break;

                    case LogType.UDP:
                        {
                            string ip = jsonObject["ip"]?.ToString() ?? string.Empty;
                            int direct = jsonObject["direct"]?.Value<int>() ?? 0;
                            string directStr = direct == 0 ? "发送指令" : "接收指令";
                            logText += $"ip:{ip} {directStr} ";
                        }
                        // Same prefix as TCP, but ReadUdpLog adds no function code.
                        logText += ReadUdpLog(jsonObject);
                        break;

                    default:
                        // Serial port, sensor, Lora and any other type take obj as plain text or
                        // compact JSON.
                        logText += ReadStringLog(jsonObject);
                        break;
                }

                // 创建日志条目
                RealTimeLogEntry entry = new RealTimeLogEntry
                {
                    Timestamp = dt,
                    Type = type,
                    Message = logText
                };

                // 优先使用设备SN作为标识
                // 通过客户端IP查找对应的设备SN
                string deviceSn = FindDeviceSnByIp(clientIp);

                // 如果找不到，尝试使用设备返回的IP字段
                if (string.IsNullOrEmpty(deviceSn) && jsonObject["ip"] != null)
                {
                    // Second lookup using the IP reported inside the payload, for when the
                    // connecting address differs from the registered one.
                    string deviceIpFromLog = jsonObject["ip"].ToString();
                    // 尝试通过这个IP查找设备SN
                    deviceSn = FindDeviceSnByIp(deviceIpFromLog);
                }
                
                // Whenever an SN was resolved, the entry is delivered only if that SN is still in
                // the map at this moment.
                if (!string.IsNullOrEmpty(deviceSn))
                {
                    // 检查该SN是否已注册（_deviceIpMap）
                    if (!_deviceIpMap.ContainsKey(deviceSn))
                    {
                        // 静默处理未注册的设备，不发送日志事件
                        return;
                    }
                    
                    // 触发日志回调
                    entry.DeviceSn = deviceSn;
                    // DeviceSn is filled only on this path. The fallback branch below leaves it
                    // empty.
                    _onLogReceivedCallback?.Invoke(deviceSn, entry);
                }
                else
                {
                    // 检查该IP是否在已调试的设备列表中（_deviceIpMap中存储的IP）
                    // 如果这个IP不在已调试设备列表中，静默忽略（不发送日志事件）
                    bool isIpInDeviceList = _deviceIpMap.Values.Any(ip => ip == clientIp);
                    // The fallback is delivered only when the connecting IP itself is one of the
                    // registered IP values.
                    if (!isIpInDeviceList)
                    {
                        // IP不在已调试设备列表中，静默忽略
                        return;
                    }
                    
                    // On this path the callback's first argument is the client IP rather than an
                    // SN, so subscribers receive an IP string in the SN position.
                    NLogHelper.LogWarn($"无法找到设备SN，使用客户端IP作为临时标识。客户端IP: {clientIp}");
                    // 如果找不到SN，使用客户端IP作为标识（临时方案）
                    _onLogReceivedCallback?.Invoke(clientIp, entry);
                }
            }
            catch (Exception ex)
            {
                // Catches everything thrown after parsing, including exceptions raised by the
                // subscriber's callback.
                NLogHelper.LogError($"解析日志JSON失败 from {clientIp}: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 根据IP地址查找设备SN
        /// </summary>
        private string FindDeviceSnByIp(string ip)
        {
            // Linear scan over the SN-to-IP map. It returns the first SN whose IP matches exactly,
            // or null when none matches.
            foreach (var kvp in _deviceIpMap)
            {
                if (kvp.Value == ip)
                {
                    return kvp.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// 读取TCP日志（从jsonObject中提取）
        /// </summary>
        private string ReadTcpLog(JObject jsonObject)
        {
            // 尝试获取obj字段
            if (jsonObject["obj"] != null)
            {
                // obj must be a JSON array. A string, object or empty array yields empty text,
                // leaving only the ip and direction prefix.
                JArray obj = jsonObject["obj"] as JArray;
                if (obj != null && obj.Count > 0)
                {
                    List<byte> bytes = new List<byte>();
                    int count = obj.Count;
                    for (int i = 0; i < count; i++)
                    {
                        // Each element is read as an int and narrowed to a byte.
                        bytes.Add((byte)obj[i].Value<int>());
                    }
                    
                    // 尝试获取功能码（通常在第4个字节，索引3）
                    string funcCode = string.Empty;
                    // A function code is taken only when there are at least four bytes. Example:
                    // [0x7E, 0x01, 0x02, 0x10] gives "10", while three bytes give no code.
                    if (count > 3)
                    {
                        int funcCodeValue = obj[3].Value<int>() & 0xFF;
                        funcCode = funcCodeValue.ToString("X2");
                    }
                    
                    // 转换为十六进制字符串
                    string hexStr = ArrayToStr(bytes.ToArray());
                    // Two spaces separate the code from the hex dump. When the code is empty, the
                    // text starts with those two spaces.
                    return $"{funcCode}  {hexStr}";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 读取UDP日志（从jsonObject中提取）
        /// </summary>
        private string ReadUdpLog(JObject jsonObject)
        {
            // 尝试获取obj字段
            if (jsonObject["obj"] != null)
            {
                // Parses the array exactly like ReadTcpLog but never extracts a function code.
                JArray obj = jsonObject["obj"] as JArray;
                if (obj != null && obj.Count > 0)
                {
                    List<byte> bytes = new List<byte>();
                    int count = obj.Count;
                    for (int i = 0; i < count; i++)
                    {
                        bytes.Add((byte)obj[i].Value<int>());
                    }
                    
                    // UDP日志通常不需要功能码
                    string funcCode = string.Empty;
                    
                    // 转换为十六进制字符串
                    string hexStr = ArrayToStr(bytes.ToArray());
                    // With funcCode always empty, the result is two spaces followed by the hex
                    // dump, for example "  01 02 ".
                    return $"{funcCode}  {hexStr}";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 读取字符串类型日志（从jsonObject中提取）
        /// </summary>
        private string ReadStringLog(JObject jsonObject)
        {
            // A missing obj gives empty text. Only the timestamp, plus any ip and direction
            // prefix, remains.
            if (jsonObject["obj"] != null)
            {
                JToken objToken = jsonObject["obj"];
                // 如果obj是字符串类型，直接返回
                if (objToken.Type == JTokenType.String)
                {
                    // A string token is returned without the JSON quotes around it.
                    return objToken.ToString();
                }
                // 否则尝试转换为JSON字符串
                return objToken.ToString(Newtonsoft.Json.Formatting.None);
            }
            return string.Empty;
        }

        /// <summary>
        /// 将字节数组转换为十六进制字符串
        /// </summary>
        private string ArrayToStr(byte[] array)
        {
            // Each byte becomes two uppercase hex digits followed by a space. For example, {0x0A,
            // 0xFF} gives "0A FF ", with a trailing space, and an empty array gives an empty
            // string.
            StringBuilder stringBuilder = new StringBuilder();
            int count = array.Length;
            for (int i = 0; i < count; i++)
            {
                string num = ((array[i] & 0xFF).ToString("X2") + " ");
                stringBuilder.Append(num);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 检查端口是否被本软件占用
        /// </summary>
        public bool IsPortUsedByThisSoftware(int port)
        {
            // 检查已分配的TCP服务器字典中是否有使用该端口的服务器
            foreach (var tcpServer in _deviceTcpServers.Values)
            {
                // Only servers still tracked by this service count. A server removed by
                // UnregisterDevice or replaced by a later create no longer does.
                if (tcpServer != null && tcpServer.Port == port)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
