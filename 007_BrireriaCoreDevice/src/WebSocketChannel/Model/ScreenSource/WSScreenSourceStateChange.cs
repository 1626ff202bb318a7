/*
 * Snapshot of one screen input source, sent when its state changes. It covers size, frame rates,
 * colour and HDR attributes, HDCP and interface values, and flags for whether the source is
 * current, internal, previewable or supports custom resolution. Several members with identifier-
 * or flag-like names, such as InterfaceId, ParentId and IsHDRInfo, are floats, so code comparing
 * them with integers must convert first.
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;
using brireria.Core.Device.Control.VideoSource.Model;

namespace Brireria.Core.Device.WebSocketChannel.Model.ScreenSource;

public class WSScreenSourceStateChange : WSBaseData
{
    /// <summary>
    /// Sets every serialized member except EdidInfo. Newtonsoft.Json uses this constructor on
    /// deserialization because no parameterless one exists; JSON members that match no parameter
    /// are assigned through their setters afterwards.
    /// </summary>
    public WSScreenSourceStateChange(float colorSpaceType, float colourGamut, float hdcpStats,
        string hdmiType, float height, int id, string inputId, float interfaceId, float interlacedFlag,
        float internalStatue, bool isCurrent, float isHDRInfo, bool isInternalSource, string name,
        float parentId, float range, float rate, float realSourceType, float sourceDepth, List<float> sourceFPS,
        int sourceStatus, bool supportCustomResolution, bool supportPreview, float width)
    {
        ColorSpaceType = colorSpaceType;
        ColourGamut = colourGamut;
        HdcpStats = hdcpStats;
        HdmiType = hdmiType;
        Height = height;
        Id = id;
        InputId = inputId;
        InterfaceId = interfaceId;
        InterlacedFlag = interlacedFlag;
        InternalStatue = internalStatue;
        IsCurrent = isCurrent;
        IsHDRInfo = isHDRInfo;
        IsInternalSource = isInternalSource;
        Name = name;
        ParentId = parentId;
        Range = range;
        Rate = rate;
        RealSourceType = realSourceType;
        SourceDepth = sourceDepth;
        SourceFPS = sourceFPS;
        SourceStatus = sourceStatus;
        SupportCustomResolution = supportCustomResolution;
        SupportPreview = supportPreview;
        Width = width;
    }

    [JsonProperty("colorSpaceType")]
    public float ColorSpaceType { get; set; }

    [JsonProperty("colourGamut")]
    public float ColourGamut { get; set; }

    [JsonProperty("hdcpStats")]
    public float HdcpStats { get; set; }

    [JsonProperty("hdmiType")]
    public string HdmiType { get; set; }

    [JsonProperty("height")]
    public float Height { get; set; }

    /// <summary>
    /// Id is the only identifier typed int here; InputId is a string and InterfaceId and ParentId
    /// are floats.
    /// </summary>
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("inputId")]
    public string InputId { get; set; }

    [JsonProperty("interfaceId")]
    public float InterfaceId { get; set; }

    [JsonProperty("interlacedFlag")]
    public float InterlacedFlag { get; set; }

    [JsonProperty("internalStatue")]
    public float InternalStatue { get; set; }

    [JsonProperty("isCurrent")]
    public bool IsCurrent { get; set; }

    [JsonProperty("isHDRInfo")]
    public float IsHDRInfo { get; set; }

    [JsonProperty("isInternalSource")] 
    public bool IsInternalSource { get; set; }
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("parentId")]
    public float ParentId { get; set; }

    [JsonProperty("rage")]
    public float Range { get; set; }

    [JsonProperty("rate")]
    public float Rate { get; set; }

    [JsonProperty("realSourceType")]
    public float RealSourceType { get; set; }

    [JsonProperty("sourceDepth")]
    public float SourceDepth { get; set; }

    /// <summary>
    /// The list passed to the constructor is stored by reference, so later changes the caller makes
    /// to it show up here.
    /// </summary>
    [JsonProperty("sourceFPS")]
    public List<float> SourceFPS { get; set; }

    [JsonProperty("sourceStatus")]
    public int SourceStatus { get; set; }

    [JsonProperty("supportCustomResolution")]
    public bool SupportCustomResolution { get; set; }

    [JsonProperty("supportPreview")]
    public bool SupportPreview { get; set; }

    [JsonProperty("width")]
    public float Width { get; set; }
    
    /// <summary>
    /// Nullable and left out of the constructor. It gets a value only through its setter or when
    /// deserialized JSON contains "edidInfo".
    /// </summary>
    [JsonProperty("edidInfo")]
    public EdidInfo? EdidInfo { get; set; }
}
