using System;
using System.Collections.ObjectModel;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// One program (playlist): its pages (SceneItems) and the columns kept beside the JSON body in the
/// Playlist table. Editor-only state (selection, import status, sizes) is not serialized.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class PlayListData : ViewModelBase
{
    public string Uuid { get; set; } = Guid.NewGuid().ToString();

    public int Id { get; set; }

    public string Name { get; set; }

    public string PickPolicy { get; set; } = "ORDER";

    public double Width { get; set; }

    public double Height { get; set; }

    public string Thumbpath { get; set; }

    public string Desc { get; set; }

    public string RisplayScreen { get; set; }

    public string Series { get; set; }

    public string Equipment { get; set; }

    public ProgramType ProgramType { get; set; }

    /// <summary>
    /// 1 marks a program made from a template.
    /// </summary>
    public int ProgramModel { get; set; }

    public bool IsSuperWideScreen { get; set; }

    public ObservableCollection<SceneData> SceneItems { get; set; } = new();

    [JsonIgnore]
    public DateTime DesktopCreatetime { get; set; } = DateTime.Now;

    [JsonIgnore]
    public DateTime DesktopUpdatetime { get; set; } = DateTime.Now;

    /// <summary>
    /// The Playlist table's TotalDuration column: -1 while it is still to be worked out.
    /// </summary>
    [JsonIgnore]
    public long TotalDurationFromDb { get; set; } = -1;

    /// <summary>
    /// Total playing time in ms: the stored column when known, else worked out from the pages.
    /// </summary>
    [JsonIgnore]
    public long TotalDuration
    {
        get => TotalDurationFromDb >= 0 ? TotalDurationFromDb : Utils.GetTotalDurationByPlayListData(this);
        set => TotalDurationFromDb = value;
    }

    /// <summary>
    /// Takes the stored total; a negative value (not yet known) makes TotalDuration work it out.
    /// </summary>
    public void ApplyTotalDurationFromDatabase(long totalDuration)
    {
        TotalDurationFromDb = totalDuration;
        RaisePropertyChanged(nameof(TotalDuration));
    }

    /// <summary>
    /// Drops the stored total after an edit, so TotalDuration is worked out again.
    /// </summary>
    public void NotifyTotalDurationChanged()
    {
        TotalDurationFromDb = -1;
        RaisePropertyChanged(nameof(TotalDuration));
    }

    public void NormalizeWidgetRepeatCount() => Utils.NormalizeWidgetRepeatCount(this);

    [JsonIgnore]
    public string Duration { get; set; }

    [JsonIgnore]
    public string ProgramId { get; set; }

    [JsonIgnore]
    public string Identifier { get; set; }

    [JsonIgnore]
    public string Resolution { get; set; }

    [JsonIgnore]
    public int DeviceProgramSource { get; set; }

    [JsonIgnore]
    public bool IsSchedule { get; set; }

    [JsonIgnore]
    public int StatusCode { get; set; }

    [JsonIgnore]
    public string ImportBySn { get; set; }

    [JsonIgnore]
    public int ImportTaskStatus { get; set; }

    [JsonIgnore]
    public int ImportTaskFailCode { get; set; }

    [JsonIgnore]
    public ProgramGroupEnum GroupType { get; set; }

    private bool _isSelected;
    [JsonIgnore]
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    private bool _isVisibility = true;
    [JsonIgnore]
    public bool IsVisibility
    {
        get => _isVisibility;
        set => SetProperty(ref _isVisibility, value);
    }

    [JsonIgnore]
    public bool IsProgramCheckPass { get; set; } = true;

    private string _ownFileSize;
    /// <summary>
    /// Size in bytes of the media files the program uses (as text).
    /// </summary>
    [JsonIgnore]
    public string OwnFileSize
    {
        get => _ownFileSize;
        set => SetProperty(ref _ownFileSize, value);
    }

    /// <summary>
    /// Sum of the sizes of the existing files the widgets of <paramref name="data"/> point at, in bytes.
    /// </summary>
    public long GetOwnFileSize(PlayListData data)
    {
        var files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var scene in data?.SceneItems ?? [])
        {
            var widgets = (scene?.Page?.Widgets ?? []).Concat((scene?.Page?.WidgetContainers ?? []).SelectMany(c => c?.Contents?.Widgets ?? []));
            foreach (var widget in widgets)
            {
                if (!string.IsNullOrEmpty(widget?.OriginalDataSource) && System.IO.File.Exists(widget.OriginalDataSource))
                {
                    files.Add(widget.OriginalDataSource);
                }
            }
        }
        return files.Sum(f => new System.IO.FileInfo(f).Length);
    }

    public void UpdateOwnFileSize()
    {
        OwnFileSize = GetOwnFileSize(this).ToString();
    }
}
