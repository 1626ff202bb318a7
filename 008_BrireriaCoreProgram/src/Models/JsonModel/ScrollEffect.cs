using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.Core.Program.Models.JsonModel;

/// <summary>
/// Scrolling of a text or picture list: direction, speed and whether the end joins the start.
/// </summary>
public class ScrollEffect : ViewModelBase
{
    public MoveType MoveType { get; set; }

    public int Speed { get; set; }

    public bool IsHeadTail { get; set; }

    public string HeadTailSpacing { get; set; }

    /// <summary>
    /// Speed is given in pixels per step rather than as a level.
    /// </summary>
    public bool SpeedByPixelEnable { get; set; }
}
