// Stand-in for the native preview renderer (apppreviewcore.dll): this weather widget preview keeps the
// members the editor calls and draws nothing; it makes no native calls of its own.
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia;

namespace Brireria.UI.Program.qt.widgets;

/// <summary>
/// Preview of a weather widget.
/// </summary>
public class SimpleWeatherWidgetPreview : WidgetPreviewBase
{
    public SimpleWeatherWidgetPreview(nint containerId, WidgetData widgetData, bool isCreate = true) : base(containerId, widgetData, isCreate)
    {
    }

    /// <summary>The stand-in numbers its widget by the program core's media type.</summary>
    protected override int GetWidgetType()
    {
        return (int)MediaTypeEnum.SIMPLE_WEATHER;
    }

    public int SetCity(string cityJson)
    {
        return 0;
    }

    public int SetDisplayStyle(WeatherMediaInfo mediaInfo)
    {
        return 0;
    }

    public int SetFontStyle(string fontJson)
    {
        return 0;
    }

    public int SetSharpened(bool sharpened)
    {
        return 0;
    }

    public int SetCustomContent(string content)
    {
        return 0;
    }

    public int SetTmpUnit(string unit)
    {
        return 0;
    }

    public int SetTmpSymbol(string symbol)
    {
        return 0;
    }
}
