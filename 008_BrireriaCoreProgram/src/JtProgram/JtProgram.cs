using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brireria.Base.Log;
using Brireria.Core.Program.JtProgram.MediaWidget;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.Core.Program.JtProgram;

/// <summary>
/// A program in the JT (traffic sign) protocol: an "[all]" section with the page count, then one
/// "[itemN]" section per page with "param=duration,repeatCount" and one line per widget, written
/// by the widget classes. Widgets sit on the page by their layout in pixels of the program size
/// and are numbered from 1 in z order.
/// </summary>
public class JtProgram : IJtTranslator
{
    private readonly int _width;
    private readonly int _height;
    private readonly List<(long Duration, long RepeatCount, List<JtWidgetContainer> Widgets)> _pages = new();

    public JtProgram(int width, int height)
    {
        _width = width;
        _height = height;
    }

    public JtTranslatorCode ToTrafficModel<T>(T translateData)
    {
        if (translateData is not PlayListData playList)
        {
            return JtTranslatorCode.IsNotPlayListData;
        }

        _pages.Clear();
        foreach (var scene in playList.SceneItems ?? [])
        {
            if (scene?.Page == null)
            {
                return JtTranslatorCode.IsNotPageData;
            }
            if (scene.Duration == null)
            {
                return JtTranslatorCode.PageDurationIsNull;
            }
            if (scene.RepeatCount <= 0)
            {
                return JtTranslatorCode.RepeatCountIsNull;
            }

            var widgets = new List<WidgetData>(scene.Page.Widgets ?? []);
            foreach (var container in scene.Page.WidgetContainers ?? [])
            {
                if (container?.Contents?.Widgets == null)
                {
                    return JtTranslatorCode.WidgetContainerError;
                }
                widgets.AddRange(container.Contents.Widgets);
            }

            var jtWidgets = new List<JtWidgetContainer>();
            foreach (var widget in widgets.Where(w => w != null).OrderBy(w => w.ZOrder))
            {
                var jtWidget = CreateWidget(widget.Type);
                if (jtWidget == null)
                {
                    NLogHelper.LogInfo($"JtProgram skips widget {widget.Name} of type {widget.Type}");
                    continue;
                }
                if (widget.Layout == null)
                {
                    return JtTranslatorCode.LayoutError;
                }
                widget.Layout.ConvertPercentToPixel(_width, _height);
                jtWidget.X = (int)widget.Layout.xNum;
                jtWidget.Y = (int)widget.Layout.yNum;
                jtWidget.W = (int)widget.Layout.widthNum;
                jtWidget.H = (int)widget.Layout.heightNum;
                if (jtWidget.W <= 0 || jtWidget.H <= 0 || jtWidget.X + jtWidget.W > _width || jtWidget.Y + jtWidget.H > _height)
                {
                    return JtTranslatorCode.LayoutError;
                }
                jtWidget.Z = jtWidgets.Count + 1;
                jtWidget.Duration = widget.Duration;
                var code = jtWidget.ToTrafficModel(widget);
                if (code != JtTranslatorCode.Success)
                {
                    return code;
                }
                jtWidgets.Add(jtWidget);
            }
            _pages.Add((scene.Duration.Value, scene.RepeatCount, jtWidgets));
        }
        return JtTranslatorCode.Success;
    }

    public string ToTrafficProtocol()
    {
        var text = new StringBuilder();
        text.Append($"[all]\r\nitems={_pages.Count}\r\n");
        for (int i = 0; i < _pages.Count; i++)
        {
            text.Append($"[item{i + 1}]\r\nparam={_pages[i].Duration},{_pages[i].RepeatCount}\r\n");
            foreach (var widget in _pages[i].Widgets)
            {
                text.Append(widget.ToTrafficProtocol());
            }
        }
        return text.ToString();
    }

    private static JtWidgetContainer? CreateWidget(string type)
    {
        return type switch
        {
            nameof(MediaTypeEnum.PICTURE) => new JtImageWidget(),
            nameof(MediaTypeEnum.GIF) => new JtGifWidget(),
            nameof(MediaTypeEnum.HTML) => new JtHtmlWidget(),
            nameof(MediaTypeEnum.DIGITAL_CLOCK) => new JtDigitalClockWidget(),
            nameof(MediaTypeEnum.SIMPLE_WEATHER) => new JtWeatherWidget(),
            nameof(MediaTypeEnum.RT_MEDIA) => new JtEnvironmentWidget(),
            _ => null
        };
    }
}
