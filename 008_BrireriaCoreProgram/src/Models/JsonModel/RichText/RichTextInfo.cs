using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.Enums;
using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel.RichText;

/// <summary>
/// Metadata of a rich-text widget: the editor's flow document (RichText), its content as lines of
/// attributed segments for the terminal, and the pictures it is turned into when the terminal
/// shows it as images.
/// </summary>
public class RichTextInfo : ViewModelBase
{
    /// <summary>
    /// The editor's document as XAML.
    /// </summary>
    public string RichText { get; set; }

    public SwitchingType Type { get; set; }

    public VTextAlignment VerTextAlignment { get; set; }

    public bool IsAutoFontSize { get; set; }

    /// <summary>
    /// Sharp (antialiasing-free) rendering; such text is not turned into point-to-point pictures.
    /// </summary>
    public bool? TextAntialiasing { get; set; }

    public RichTextContent Content { get; set; } = new();

    public ObservableCollection<PictureItem> PictureListSource { get; set; } = new();
}

public class RichTextContent
{
    public List<TextAttribute> TextAttributes { get; set; } = new();

    public List<Paragraph> Paragraphs { get; set; } = new();

    public DisplayStyle DisplayStyle { get; set; }

    public BackgroundMusic BackgroundMusic { get; set; }

    public AudioAttribute AudioAttribute { get; set; }
}

/// <summary>
/// Whether the text is read out.
/// </summary>
public class AudioAttribute
{
    public bool Enable { get; set; }
}

/// <summary>
/// Music played under a text; Duration is in seconds in the editor and ms for the terminal.
/// </summary>
public class BackgroundMusic
{
    public string Source { get; set; }

    public long Duration { get; set; }
}

/// <summary>
/// A text style, referred to from segments by Key.
/// </summary>
public class TextAttribute
{
    public int Key { get; set; }

    public TextProperty TextInfo { get; set; } = new();

    // The style of a table cell: colours, alignment ("LEFT", "CENTER", ...) and font.

    public string TextColor { get; set; }

    public string BackgroundColor { get; set; }

    public string HorizontalAlignment { get; set; }

    public string VertialAlignment { get; set; }

    public CellFont Font { get; set; } = new();
}

public class CellFont
{
    public List<string> Family { get; set; } = new();

    public float Size { get; set; }

    public bool IsBold { get; set; }

    public bool IsItalic { get; set; }

    public bool IsUnderLine { get; set; }
}

public class TextProperty
{
    public string TextColor { get; set; }

    public string BackgroundColor { get; set; }

    public CustomFont Font { get; set; } = new();

    public bool ShadowEnable { get; set; }

    public string ShadowColor { get; set; }

    public int ShadowRadius { get; set; }

    public int ShadowDx { get; set; }

    public int ShadowDy { get; set; }

    public bool StrokeEnable { get; set; }

    public string StrokeColor { get; set; }

    public int StrokeWidth { get; set; }

    public int LetterSpacing { get; set; }
}

/// <summary>
/// A font; every change is announced and then passed to PropertyChangedAction.
/// </summary>
public class CustomFont : ViewModelBase
{
    private ObservableCollection<string> _family = new();
    private int _size;
    private CustomFontStyle _style;
    private bool _isUnderline;

    public ObservableCollection<string> Family { get => _family; set => SetProperty(ref _family, value); }

    public int Size { get => _size; set => SetProperty(ref _size, value); }

    public CustomFontStyle Style { get => _style; set => SetProperty(ref _style, value); }

    public bool IsUnderline { get => _isUnderline; set => SetProperty(ref _isUnderline, value); }

    /// <summary>
    /// Runs after the listeners of a font change.
    /// </summary>
    [JsonIgnore]
    public Action? PropertyChangedAction { get; set; }

    protected override void PropertyChangedCompleted(string propertyName)
    {
        PropertyChangedAction?.Invoke();
    }
}

/// <summary>
/// A paragraph: its lines, alignment ("LEFT", "CENTER", ...) and background.
/// </summary>
public class Paragraph
{
    public string BackgroundColor { get; set; }

    public string HorizontalAlignment { get; set; }

    public VTextAlignment VerticalAlignment { get; set; }

    public List<Line> Lines { get; set; } = new();
}

/// <summary>
/// One line of text: segments in order, each with the Key of its TextAttribute.
/// </summary>
public class Line
{
    public List<Seg> Segs { get; set; } = new();
}

public class Seg
{
    public string Content { get; set; }

    public int AttributeKey { get; set; }
}
