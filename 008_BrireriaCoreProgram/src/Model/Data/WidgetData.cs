using System;
using System.Collections.Generic;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.ProgramManager.Models.JsonModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// One media item on a page or in a window. Type is a MediaTypeEnum name; Metadata holds the
/// media's own settings (RichTextInfo, OfficeData, TableInfo, ...), read back from JSON as a
/// JObject until GetMetadata turns it into its type. Duration is in ms.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class WidgetData : ViewModelBase
{
    public Guid Uuid { get; set; } = Guid.NewGuid();

    public int Id { get; set; }

    public string Name { get; set; }

    public string Type { get; set; }

    public string OriginalType { get; set; }

    public string RealType { get; set; }

    public int ZOrder { get; set; }

    public bool Enable { get; set; } = true;

    private long _duration;
    public long Duration
    {
        get => _duration;
        set => SetProperty(ref _duration, value);
    }

    public long? RepeatCount { get; set; } = 1;

    public string DataSource { get; set; }

    public string OriginalDataSource { get; set; }

    public string ShowPic { get; set; }

    public string IconSource { get; set; }

    public string DisplayRatio { get; set; }

    public string BackgroundColor { get; set; }

    public string BackgroundDrawable { get; set; }

    public string BackgroundMusic { get; set; }

    public string AudioGroup { get; set; }

    public bool singleLine { get; set; }

    public long? FileSize { get; set; }

    /// <summary>
    /// True for media made by an AI tool; the terminal shows a watermark for them.
    /// </summary>
    public bool AiGenerated { get; set; }

    public Layout Layout { get; set; }

    public Layout OldLayout { get; set; }

    public Border Border { get; set; }

    public FoldModel Fold { get; set; }

    public InAnimation InAnimation { get; set; } = new();

    public OutAnimation OutAnimation { get; set; }

    public List<Constraints> Constraints { get; set; }

    public List<VideoSegment> Segments { get; set; }

    public object Metadata { get; set; }

    /// <summary>
    /// Output of an over-spec transcode: the target media and the file names.
    /// </summary>
    public SpecMediaTranscodingReJson specMediaTranscodingReJson { get; set; }

    /// <summary>
    /// Name of the transcoded file while a publish is in progress.
    /// </summary>
    [JsonIgnore]
    public string TemporiginalDataSource { get; set; }

    [JsonIgnore]
    public IntPtr widgetId { get; set; }

    /// <summary>
    /// Metadata as <typeparamref name="T"/>: the object itself when it has that type, else
    /// converted from its JSON form and kept in Metadata, so that callers reading Metadata
    /// afterwards get the typed object; default when there is none or it does not convert.
    /// </summary>
    public T GetMetadata<T>()
    {
        T converted;
        switch (Metadata)
        {
            case null:
                return default;
            case T typed:
                return typed;
            case JToken token:
                converted = token.ToObject<T>();
                break;
            case string json:
                converted = iJsonConvert.DeserializeObject<T>(json);
                break;
            default:
                converted = iJsonConvert.DeserializeObject<T>(iJsonConvert.SerializeObject(Metadata));
                break;
        }
        if (converted != null)
        {
            Metadata = converted;
        }
        return converted;
    }
}

/// <summary>
/// Target of an over-spec transcode for one widget.
/// </summary>
public class SpecMediaTranscodingReJson
{
    public MediaInfo mediaInfo { get; set; }

    public string InputFilePath { get; set; }

    public string OutputFilePath { get; set; }
}
