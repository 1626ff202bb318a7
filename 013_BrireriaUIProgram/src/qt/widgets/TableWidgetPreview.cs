// Stand-in for the native preview renderer (apppreviewcore.dll): this table widget preview keeps the
// members the editor calls and draws nothing; it makes no native calls of its own.
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.Table;

namespace Brireria.UI.Program.qt.widgets;

/// <summary>
/// Preview of a table widget.
/// </summary>
public class TableWidgetPreview : WidgetPreviewBase
{
    public TableWidgetPreview(nint containerId, WidgetData widgetData, bool isCreate = true) : base(containerId, widgetData, isCreate)
    {
    }

    /// <summary>The stand-in numbers its widget by the program core's media type.</summary>
    protected override int GetWidgetType()
    {
        return (int)MediaTypeEnum.TABLE;
    }

    public int SetSource(TableInfo tableInfo)
    {
        return 0;
    }
}
