using System.Collections.ObjectModel;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.RichText;

namespace Brireria.Core.Program.Models.JsonModel.ColorfulText;

/// <summary>
/// Metadata of a colourful (effect) text widget; like rich text it may be sent as pictures.
/// </summary>
public class ColorfulTextMediaInfo
{
    public SwitchingType? Type { get; set; }

    public bool IsAutoFontSize { get; set; }

    public ColorfulTextContent ContentInfo { get; set; } = new();

    public TwinkleAttributes TwinkleAttributes { get; set; }

    public ObservableCollection<PictureItem> PictureListSource { get; set; } = new();
}

public class ColorfulTextContent
{
    /// <summary>
    /// A SwitchingType name.
    /// </summary>
    public string Type { get; set; }

    public ColorfulTextProperty TextProperty { get; set; } = new();

    public TwinkleAttributes TwinkleAttributes { get; set; }
}

public class ColorfulTextProperty
{
    public CustomFont Font { get; set; } = new();

    public ColorfulTextEffectTypeInfo EffectTypeInfo { get; set; } = new();
}

/// <summary>
/// The effect of the text; a TEXTURE effect fills the letters with the image TempTexturePath.
/// </summary>
public class ColorfulTextEffectTypeInfo
{
    public ColorfulTextEffectType EffectType { get; set; }

    public string TempTexturePath { get; set; }
}
