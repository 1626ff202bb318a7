/*
 * Device-health payloads sent over the WebSocket channel: CPU temperature with a nested range, fan
 * speed, and memory usage with a nested detail object. The status types pair an abnormality flag
 * with a value. Properties map to the camelCase JSON keys named in the attributes, so renaming a
 * C# property leaves the wire format unchanged.
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Device;
public class WsCpuTemperature : WSBaseData
{
    [JsonProperty("isAbnormality")]
    public bool IsAbnormality { get; set; }

    [JsonProperty("range")]
    public WsCpuTemperatureRange Range { get; set; }

    [JsonProperty("value")]
    public float Value { get; set; }
    
}

/// <summary>
/// Nested under the "range" key of WsCpuTemperature as a pair of floats, "first" and "last".
/// </summary>
public class WsCpuTemperatureRange
{
    [JsonProperty("first")]
    public float First { get; set; }

    [JsonProperty("last")]
    public float Last { get; set; }
}

public class WSFanSpeed : WSBaseData
{
    [JsonProperty("isAbnormality")]
    public bool IsAbnormality { get; set; }

    /// <summary>
    /// 转速
    /// </summary>
    [JsonProperty("value")]
    public int Value { get; set; }
}

public class WSMemoryInfo : WSBaseData
{
    /// <summary>
    /// There is no parameterless constructor, so Newtonsoft.Json builds this type through this
    /// constructor when deserializing. Any members that don't match a parameter are then assigned
    /// through their setters.
    /// </summary>
    public WSMemoryInfo(bool isAbnormality, WSMemoryInfoValue memoryUsage)
    {
        IsAbnormality = isAbnormality;
        MemoryUsage = memoryUsage;
    }
    
    [JsonProperty("isAbnormality")]
    public bool IsAbnormality { get; set; }

    [JsonProperty("value")]
    public WSMemoryInfoValue MemoryUsage { get; set; }
}

public class WSMemoryInfoValue
{
    /// <summary>
    /// All five values are plain longs and a float stored as given, and nothing checks them against
    /// each other.
    /// </summary>
    public WSMemoryInfoValue(long availableMemory, long realTotalMemory, long totalMemory, long totalMemoryFormat, float value)
    {
        AvailableMemory = availableMemory;
        RealTotalMemory = realTotalMemory;
        TotalMemory = totalMemory;
        TotalMemoryFormat = totalMemoryFormat;
        Value = value;
    }
    
    [JsonProperty("availableMemory")]
    public long AvailableMemory { get; set; }

    [JsonProperty("realTotalMemory")]
    public long RealTotalMemory { get; set; }

    [JsonProperty("totalMemory")]
    public long TotalMemory { get; set; }

    [JsonProperty("totalMemoryFormat")]
    public long TotalMemoryFormat { get; set; }

    [JsonProperty("value")]
    public float Value { get; set; }
}
