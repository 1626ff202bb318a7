using System;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.JsonModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// A window on a page: its place (Layout), border and the widgets it plays in turn (Contents).
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class WidgetContainerData : ViewModelBase
{
    public Guid Uuid { get; set; } = Guid.NewGuid();

    public int Id { get; set; }

    public string Name { get; set; }

    public int ZOrder { get; set; }

    public int PCType { get; set; }

    public string WCtype { get; set; }

    public string PickPolicy { get; set; } = "ORDER";

    public bool Enable { get; set; } = true;

    public string AudioGroup { get; set; }

    public string BackgroundColor { get; set; }

    public string BackgroundDrawable { get; set; }

    public Layout Layout { get; set; }

    public Border Border { get; set; } = new();

    public FoldModel Fold { get; set; }

    public Contents Contents { get; set; } = new();

    /// <summary>
    /// Handle of the editor's preview window; not part of the program.
    /// </summary>
    [JsonIgnore]
    public IntPtr WinId { get; set; }
}
