using System.Collections.Generic;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.RichText;

namespace Brireria.Core.Program.Models.JsonModel.Office;

/// <summary>
/// Metadata of an office document widget: the document turned into page images (ImagePaths, and
/// for Excel the header row image), how the pages play, and the transition between them.
/// </summary>
public class OfficeData : ViewModelBase
{
    public string Guid { get; set; }

    public OfficeDataType OfficeType { get; set; }

    /// <summary>
    /// The document the images were made from.
    /// </summary>
    public string OfficeOrgPath { get; set; }

    public List<string> ImagePaths { get; set; } = new();

    public string HeadImagePath { get; set; }

    public int ImageType { get; set; }

    /// <summary>
    /// Excel rows kept at the top of each page.
    /// </summary>
    public int FixedRows { get; set; }

    public SwitchingType Type { get; set; }

    /// <summary>
    /// Time each page shows, in ms.
    /// </summary>
    public long OnePageDuration { get; set; }

    public int InAnimationType { get; set; }

    public int InAnimationDuration { get; set; }

    public bool IsAuto { get; set; }

    public bool HasMargin { get; set; }

    public ScrollAttributes ScrollAttributes { get; set; } = new();

    public TwinkleAttributes TwinkleAttributes { get; set; } = new();

    private bool _isOfficeAnalysisInProgress;
    /// <summary>
    /// True while the document is being turned into images.
    /// </summary>
    public bool IsOfficeAnalysisInProgress
    {
        get => _isOfficeAnalysisInProgress;
        set => SetProperty(ref _isOfficeAnalysisInProgress, value);
    }

    /// <summary>
    /// The picture the editor shows for the widget: the first page.
    /// </summary>
    public string GetShowPic() => ImagePaths != null && ImagePaths.Count > 0 ? ImagePaths[0] : HeadImagePath;
}
