namespace brireria.Core.Device.Discovery;

/// <summary>
/// UDP 发现的设备可达性验证
/// </summary>
public interface IDeviceUdpValidator
{
    bool TryGetCachedValidation(string ipAddress, out bool isValid);

    void ClearCachedValidation();

    /// <summary>
    /// The default port, 16674, is the gateway port named in DeviceControlRepositories.
    /// </summary>
    Task<bool> ValidateDeviceAsync(string ipAddress, int port = 16674);
}
