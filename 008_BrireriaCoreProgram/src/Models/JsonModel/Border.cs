using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Brireria.Core.Program.Models.JsonModel;

/// <summary>
/// Frame of a page, window or widget: style (0 none, 1-5 plain, above 5 a pattern image in
/// BorderSource), colours, scrolling effect of the frame, the aspect-ratio lock, the background
/// music list and, for long screens, the fold model.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class Border
{
    public string Name { get; set; }

    public int Style { get; set; }

    /// <summary>
    /// Style as chosen in the editor, kept when Style is rewritten for the terminal.
    /// </summary>
    public int StyleForExpress { get; set; }

    public int Width { get; set; }

    public string BorderThickness { get; set; }

    public string CornerRadius { get; set; }

    public string BackgroundColor { get; set; }

    public string ForegroundColor { get; set; }

    public string BorderSource { get; set; }

    public string OriginalBorderSource { get; set; }

    public ScrollEffect Effects { get; set; } = new();

    public AspectRatio AspectRatio { get; set; } = new();

    public AudioListData AudioListData { get; set; } = new();

    public FoldModel Fold { get; set; }
}

/// <summary>
/// Whether a widget keeps its width-to-height ratio while resized, and which ratio.
/// </summary>
public class AspectRatio : ViewModelBase
{
    private bool _isLocked;
    public bool IsLocked
    {
        get => _isLocked;
        set => SetProperty(ref _isLocked, value);
    }

    private AspectRatioEnum _type;
    public AspectRatioEnum Type
    {
        get => _type;
        set => SetProperty(ref _type, value);
    }
}
