using System;
using System.Collections.Generic;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.JsonModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// One page of a program with its play rule ("TIMES", "TIMES_COMPLETE" or "DURATION"), repeat
/// count, durations in ms and the time windows it plays in.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SceneData : ViewModelBase
{
    public Guid Uuid { get; set; } = Guid.NewGuid();

    public int Id { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Position of the page in the editor's list.
    /// </summary>
    public int OrderNumber { get; set; }

    /// <summary>
    /// "PAGE" for pages sent to the terminal.
    /// </summary>
    public string Type { get; set; }

    public bool Enable { get; set; } = true;

    public string BackgroundColor { get; set; }

    public string BackgroundDrawable { get; set; }

    public string BackgroundMusic { get; set; }

    public PageData Page { get; set; } = new();

    private string _rules = "TIMES";
    public string Rules
    {
        get => _rules;
        set => SetProperty(ref _rules, value);
    }

    private long _repeatCount = 1;
    public long RepeatCount
    {
        get => _repeatCount;
        set => SetProperty(ref _repeatCount, value);
    }

    private long? _duration;
    public long? Duration
    {
        get => _duration;
        set => SetProperty(ref _duration, value);
    }

    /// <summary>
    /// One pass of the page worked out from its widgets (never multiplied by RepeatCount).
    /// </summary>
    public long? CalculatedDuration { get; set; }

    public List<Constraints> Constraints { get; set; }

    public string AudioGroup { get; set; }

    public string Thumbnail { get; set; }

    public string Thumbpath { get; set; }
}
