namespace brireria.Core.Device.Discovery;

/// <summary>
/// 判断IP是否属于本机网段
/// </summary>
public interface ISubnetValidator
{
    /// <summary>
    /// Takes the address as text, in the same form that IDeviceUdpValidator takes.
    /// </summary>
    bool IsIpInLocalSubnet(string ipAddress);
}
