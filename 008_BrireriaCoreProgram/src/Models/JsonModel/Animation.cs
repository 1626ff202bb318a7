using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Program.Models.JsonModel;

/// <summary>
/// A transition: Type -1 none, 0 fade, 1 move up/down, 2 move left/right, 3 random move, 4 vertical
/// wipe, 5 horizontal wipe, 6 cross wipe, 7 circle open, 8 four-side close; Duration in ms.
/// </summary>
public class Animation : ViewModelBase
{
    public int Type { get; set; }

    public long Duration { get; set; }
}
