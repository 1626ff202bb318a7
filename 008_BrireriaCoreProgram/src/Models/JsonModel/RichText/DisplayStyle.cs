using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.Core.Program.Models.JsonModel.RichText;

/// <summary>
/// How a text shows on the terminal: still, scrolling or page by page.
/// </summary>
public class DisplayStyle
{
    public SwitchingType Type { get; set; }

    public bool SingleLine { get; set; }

    public bool IsPlayShow { get; set; }

    public ScrollAttributes ScrollAttributes { get; set; }

    public PageSwitchAttributes PageSwitchAttributes { get; set; }
}

public class ScrollAttributes
{
    public ScrollEffect Effect { get; set; } = new();
}

public class TwinkleAttributes
{
    public bool Enable { get; set; }

    public int Speed { get; set; }
}

/// <summary>
/// Page-by-page display: time per page and the animation between pages.
/// </summary>
public class PageSwitchAttributes : ViewModelBase
{
    public int RemainDuration { get; set; }

    public Animation InAnimation { get; set; }
}
