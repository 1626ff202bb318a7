/*
 * Decides whether a device that answered over UDP is reachable. An address inside the PC's local
 * subnet passes at once. Any other address is looked up in the injected result cache and, on a
 * miss, checked with an HTTPS GET with a 2-second timeout whose outcome is cached either way.
 * Apart from the injected HTTP client, subnet check and cache, the class keeps no state, so
 * clearing the cache forces fresh HTTP checks. Every stage logs its elapsed milliseconds.
 */
using System.Collections.Concurrent;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
namespace brireria.Core.Device.Discovery;
/// <summary>
/// UDP设备验证器实现
/// 优化：先判断IP地址是否属于当前网段（在PC的IP+网关掩码的网段内），属于则直接返回true
/// 不属于时再通过http请求设备的网页验证设备可达性
/// </summary>
public class DeviceUdpValidator : IDeviceUdpValidator
{
    // HTTPS服务器默认端口
    private const int DefaultHttpsPort = 16674;
    private readonly IHttpClient _httpClient;
    private readonly ISubnetValidator _subnetValidator;
    /// <summary>
    /// This class only writes results for addresses outside the local subnet, because local ones
    /// return before the cache is used.
    /// </summary>
    private readonly ValidationResultCache _cache;

    public DeviceUdpValidator(IHttpClient httpClient, ISubnetValidator subnetValidator, ValidationResultCache cache)
    {
        _httpClient = httpClient;
        _subnetValidator = subnetValidator;
        _cache = cache;
    }

    /// <summary>
    /// 尝试获取IP的缓存验证结果
    /// </summary>
    /// <param name="ipAddress">IP地址</param>
    /// <param name="isValid">缓存中的验证结果，如果IP不在缓存中则不变</param>
    /// <returns>如果IP在缓存中则返回true，否则返回false</returns>
    public bool TryGetCachedValidation(string ipAddress, out bool isValid)
    {
        // Applies no subnet check, so a local address that ValidateDeviceAsync let through still
        // reports a miss here unless other code cached it.
        return _cache.TryGet(ipAddress, out isValid);
    }

    /// <summary>
    /// 清空所有验证结果缓存
    /// </summary>
    public void ClearCachedValidation()
    {
        _cache.Clear();
        NLogHelper.LogInfo(LogModuleType.Line, "UDP验证: 已清空验证缓存");
    }

    /// <summary>
    /// 验证设备是否可达
    /// 优化逻辑：
    /// 1. 先判断IP地址是否属于当前网段（在PC的IP+网关掩码的网段内），属于则直接返回true
    /// 2. 不属于当前网段时，通过HTTP请求验证设备可达性
    /// </summary>
    /// <param name="ipAddress">设备IP地址</param>
    /// <param name="port">设备端口</param>
    /// <returns>验证是否成功</returns>
    public async Task<bool> ValidateDeviceAsync(string ipAddress, int port = DefaultHttpsPort)
    {
        DateTime validateStartAt = DateTime.UtcNow;
        NLogHelper.LogInfo(LogModuleType.Line,
            $"UDP验证阶段: 开始 snIp={ipAddress}, port={port}");
        // 优化：先判断IP地址是否属于当前网段
        DateTime subnetCheckStartAt = DateTime.UtcNow;
        // Checked first, so local devices never cost a cache lookup or an HTTP request.
        bool isInLocalSubnet = _subnetValidator.IsIpInLocalSubnet(ipAddress);
        NLogHelper.LogInfo(LogModuleType.Line,
            $"UDP验证阶段: 网段判断完成 ip={ipAddress}, isInLocalSubnet={isInLocalSubnet}, elapsedMs={(DateTime.UtcNow - subnetCheckStartAt).TotalMilliseconds:F1}");
        if (isInLocalSubnet)
        {
            // IP在本地网段内，直接验证通过
            NLogHelper.LogInfo(LogModuleType.Line, 
                $"UDP验证阶段: 本地网段直通 ip={ipAddress}, elapsedMs={(DateTime.UtcNow - validateStartAt).TotalMilliseconds:F1}");
            return true;
        }

        // 不在本地网段内，检查缓存
        DateTime cacheCheckStartAt = DateTime.UtcNow;
        // A cached false is returned as well, so an unreachable address stays rejected without new
        // requests for as long as its entry stays in the cache.
        bool hasCache = _cache.TryGet(ipAddress, out bool cachedResult);
        NLogHelper.LogInfo(LogModuleType.Line,
            $"UDP验证阶段: 缓存检查完成 ip={ipAddress}, hit={hasCache}, elapsedMs={(DateTime.UtcNow - cacheCheckStartAt).TotalMilliseconds:F1}");
        if (hasCache)
        {
            NLogHelper.LogInfo(LogModuleType.Line,
                $"UDP验证阶段: 缓存命中返回 ip={ipAddress}, result={cachedResult}, totalElapsedMs={(DateTime.UtcNow - validateStartAt).TotalMilliseconds:F1}");
            return cachedResult;
        }

        // 缺少缓存，通过HTTP请求验证
        NLogHelper.LogInfo(LogModuleType.Line,
            $"UDP验证阶段: 准备发起HTTP验证 ip={ipAddress}, preHttpElapsedMs={(DateTime.UtcNow - validateStartAt).TotalMilliseconds:F1}");
        // Both outcomes are cached, so a repeated call for the same address reaches the cache-hit
        // branch.
        if (await ValidateByHttpAsync(ipAddress, port).ConfigureAwait(false))
        {
            _cache.Set(ipAddress, true);
            NLogHelper.LogInfo(LogModuleType.Line,
                $"UDP验证阶段: HTTP成功写缓存 ip={ipAddress}, totalElapsedMs={(DateTime.UtcNow - validateStartAt).TotalMilliseconds:F1}");
            return true;
        }

        _cache.Set(ipAddress, false);
        NLogHelper.LogInfo(LogModuleType.Line,
            $"UDP验证阶段: HTTP失败写缓存 ip={ipAddress}, totalElapsedMs={(DateTime.UtcNow - validateStartAt).TotalMilliseconds:F1}, finalResult=False");
        return false;
    }

    /// <summary>
    /// 通过HTTP请求验证设备可达性
    /// 不局限于2xx返回，状态码不超过500的HTTP响应都视为设备可达（服务器在运行）
    /// </summary>
    /// <param name="ipAddress">设备IP地址</param>
    /// <param name="port">设备端口</param>
    /// <returns>验证是否成功</returns>
    private async Task<bool> ValidateByHttpAsync(string ipAddress, int port)
    {
        try
        {
            DateTime httpStartAt = DateTime.UtcNow;
            // 使用HTTPS协议访问设备服务器，端口默认16674
            int httpsPort = port > 0 ? port : DefaultHttpsPort;
            string url = $"https://{ipAddress}:{httpsPort}";

            NLogHelper.LogInfo(LogModuleType.Line,
                $"UDP验证阶段: HTTP开始 ip={ipAddress}, url={url}");
            // 发送GET请求验证设备服务器可达性
            var response = await _httpClient.Get<string>(url, null, null, null, TimeSpan.FromSeconds(2)).ConfigureAwait(false);

            // 状态码不超过500的HTTP响应（包括404、500）都视为设备可达
            // HTTP服务器返回响应说明：
            // - 2xx: 正常响应
            // - 3xx: 重定向
            // - 4xx: 客户端错误（如404资源不存在）
            // - 500: 服务器内部错误
            // 这些都表明：设备的HTTP服务器正在运行，该IP有设备响应
            if (response.Code <= 500)
            {
                NLogHelper.LogInfo(LogModuleType.Line,
                    $"UDP验证阶段: HTTP完成 ip={ipAddress}, code={response.Code}, reachable=True, elapsedMs={(DateTime.UtcNow - httpStartAt).TotalMilliseconds:F1}");
                return true;
            }
            else
            {
                NLogHelper.LogWarn(LogModuleType.Line,
                    $"UDP验证阶段: HTTP完成 ip={ipAddress}, code={response.Code}, reachable=False, elapsedMs={(DateTime.UtcNow - httpStartAt).TotalMilliseconds:F1}");
                return false;
            }
        }
        catch (Exception ex)
        {
            // Any exception from the request, including a timeout, ends as false, and the caller
            // caches that false.
            NLogHelper.LogWarn(LogModuleType.Line,
                $"UDP验证阶段: HTTP异常 ip={ipAddress}, ex={ex.Message}");
            return false;
        }
    }
}
