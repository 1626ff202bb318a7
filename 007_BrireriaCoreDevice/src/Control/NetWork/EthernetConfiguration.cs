using Newtonsoft.Json;

namespace brireria.Core.Device.Control.NetWork;

public class EthernetConfiguration
{
    /// <summary>
    /// 接口排序下标
    /// </summary>
    [JsonProperty("scopeId")] 
    public int ScopeId
    {
        get { return _scopeId; }
        set { _scopeId = value; }
    }
    /// <summary>
    /// 以太网的名字
    /// </summary>
    [JsonProperty("name")]
    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    /// <summary>
    /// Gets a value indicating whether or not dhcp is enabled.
    /// </summary>
    [JsonProperty("dhcp")]
    public bool DHCPEnabled { get; set; }

    /// <summary>
    /// Gets the ipv4 interface address.
    /// </summary>
    [JsonProperty("ip")]
    public string IpAddress { get; set; }

    /// <summary>
    /// Gets the ipv4 subnet mask.
    /// </summary>
    [JsonProperty("mask")]
    public string SubnetMask { get; set; }

    /// <summary>
    /// Gets the default gateway associated with the interface.
    /// </summary>
    [JsonProperty("gateWay")]
    public string DefaultGateway { get; set; }

    /// <summary>
    /// Gets an array of IP addresses for DNS for this interface.
    /// </summary>
    [JsonProperty("dns")]
    public string[]? Dns { get; set; }
    
    /// <summary>
    /// These defaults apply whenever JSON or a constructor leaves the fields unset: index -1 and
    /// name "eth0".
    /// </summary>
    private int _scopeId = -1;
    private string _name = "eth0";

    /// <summary>
    /// Only DHCP is set here, as with the parameterless constructor. IpAddress, SubnetMask,
    /// DefaultGateway and Dns stay null.
    /// </summary>
    public EthernetConfiguration(bool dhcpEnable)
    {
        DHCPEnabled = dhcpEnable;
    }

    /// <summary>
    /// Name and ScopeId keep their defaults, and the dns array is stored as given.
    /// </summary>
    public EthernetConfiguration(bool dhcpEnable, string ip, string subnetMask, string defaultGateway, string[] dns)
    {
        DHCPEnabled = dhcpEnable;
        IpAddress = ip;
        SubnetMask = subnetMask;
        DefaultGateway = defaultGateway;
        Dns = dns;
    }

    public EthernetConfiguration()
    {
    }
}
