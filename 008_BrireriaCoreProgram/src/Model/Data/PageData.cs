using System;
using System.Collections.ObjectModel;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.JsonModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// The layout of a page: free widgets, widget containers (windows) and the page border/background.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class PageData : ViewModelBase
{
    public Guid Uuid { get; set; } = Guid.NewGuid();

    public int Id { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Position of the page in programs made with older versions.
    /// </summary>
    public int ViewOrder { get; set; }

    public string BackgroundColor { get; set; }

    public string BackgroundColorB { get; set; }

    public string Image { get; set; }

    public bool BackgroundTransparent { get; set; }

    public bool IsEarlyWarningMode { get; set; }

    public bool AllowPublicPlayer { get; set; }

    public bool AllowAudioStateChangeOnSwitch { get; set; }

    public Border Border { get; set; }

    public ObservableCollection<WidgetData> Widgets { get; set; } = new();

    public ObservableCollection<WidgetContainerData> WidgetContainers { get; set; } = new();
}
