// Stand-in for the native preview renderer (apppreviewcore.dll): this text of a JT program widget preview keeps the
// members the editor calls and draws nothing; it makes no native calls of its own.
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.UI.Program.qt.widgets;

/// <summary>
/// Preview of a text of a JT program widget.
/// </summary>
public class JtTextWidgetPreview : TextWidgetPreview
{
    public JtTextWidgetPreview(nint containerId, WidgetData widgetData, bool isCreate = true) : base(containerId, widgetData, isCreate)
    {
    }
}
