/*
 * Translates a play list into the JT traffic-sign text format in two calls. ToTrafficModel
 * validates the scenes and fills Pages with typed widget objects, and ToTrafficProtocol then
 * renders those Pages to text. The second call therefore reflects whatever the last first call
 * left behind, complete or partial. Each page's widgets are gathered from the page and its
 * containers, sorted by z order, placed in pixels and checked against the program size.
 * Unsupported types are skipped, while any other problem stops the whole translation with an error
 * code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brireria.Base.Log;
using Brireria.Core.Program.JtProgram.MediaWidget;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.Core.Program.JtProgram;

/// <summary>
/// A program in the JT (traffic sign) protocol: "[all]" with the page count, one "[itemN]" section
/// per page that holds widgets ("param=" with the page duration, then one line per widget, written
/// by the widget classes; N counts every page), and "info=" with the screen size. Widgets sit on
/// the page by their layout in pixels of the program size and are numbered from 1 in z order.
/// </summary>
public class JtProgram : IJtTranslator
{
    /// <summary>
    /// Program size in pixels. It is the base for converting percent layouts and the bound every
    /// widget must fit inside.
    /// </summary>
    public JtProgram(int width, int height)
    {
        W = width;
        H = height;
    }

    public int W { get; }

    public int H { get; }

    public List<JtPage> Pages { get; } = new();

    public JtTranslatorCode ToTrafficModel<T>(T translateData)
    {
        if (translateData is not PlayListData playList)
        {
            return JtTranslatorCode.IsNotPlayListData;
        }

        // Cleared first so a repeated call does not append to old pages. When a later check fails,
        // Pages keeps the pages completed before it.
        Pages.Clear();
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

            // Works on a copy, so adding container widgets does not change the page's own list.
            // Page widgets come first, then each container's widgets in order.
            var widgets = new List<WidgetData>(scene.Page.Widgets ?? []);
            foreach (var container in scene.Page.WidgetContainers ?? [])
            {
                if (container?.Contents?.Widgets == null)
                {
                    return JtTranslatorCode.WidgetContainerError;
                }
                widgets.AddRange(container.Contents.Widgets);
            }

            var page = new JtPage { Duration = scene.Duration.Value };
            // OrderBy is stable, so widgets with equal ZOrder keep the page-then-container order.
            foreach (var widget in widgets.Where(w => w != null).OrderBy(w => w.ZOrder))
            {
                var jtWidget = CreateWidget(widget.Type);
                // The type is checked before the layout, so an unsupported widget with no layout
                // is skipped rather than treated as an error.
                if (jtWidget == null)
                {
                    NLogHelper.LogInfo($"JtProgram skips widget {widget.Name} of type {widget.Type}");
                    continue;
                }
                if (widget.Layout == null)
                {
                    return JtTranslatorCode.LayoutError;
                }
                widget.Layout.ConvertPercentToPixel(W, H);
                // The casts truncate, so 12.7 becomes 12.
                jtWidget.X = (int)widget.Layout.xNum;
                jtWidget.Y = (int)widget.Layout.yNum;
                jtWidget.W = (int)widget.Layout.widthNum;
                jtWidget.H = (int)widget.Layout.heightNum;
                // In a 192x64 program, X 150 with W 50 ends at 200, which is past 192, so it
                // fails. A widget that exactly reaches the edge (X 142, W 50) passes.
                if (jtWidget.W <= 0 || jtWidget.H <= 0 || jtWidget.X + jtWidget.W > W || jtWidget.Y + jtWidget.H > H)
                {
                    return JtTranslatorCode.LayoutError;
                }
                jtWidget.Uuid = widget.Uuid;
                // Counts only widgets already added, so skipped widgets leave no gap and Z runs 1,
                // 2, 3.
                jtWidget.Z = page.Widgets.Count + 1;
                jtWidget.Duration = widget.Duration;
                var code = jtWidget.ToTrafficModel(widget);
                if (code != JtTranslatorCode.Success)
                {
                    return code;
                }
                page.Widgets.Add(jtWidget);
            }
            Pages.Add(page);
        }
        return JtTranslatorCode.Success;
    }

    public string ToTrafficProtocol()
    {
        var text = new StringBuilder();
        text.Append($"[all]\r\nitems={Pages.Count}\r\n");
        for (int i = 0; i < Pages.Count; i++)
        {
            // Empty pages get no section but still use up their index. Pages A, empty, B therefore
            // give items=3 with sections [item1] and [item3].
            if (Pages[i].Widgets.Count == 0)
            {
                continue;
            }
            text.Append($"[item{i + 1}]\r\nparam={Pages[i].Duration},1,1,1,0,5,1\r\n");
            foreach (var widget in Pages[i].Widgets)
            {
                text.Append(widget.ToTrafficProtocol());
            }
        }
        text.Append($"info={W},{H}\r\n");
        return text.ToString();
    }

    private static JtWidgetContainer? CreateWidget(string type)
    {
        // Matches the type string against enum names exactly and case-sensitively. Any other type
        // yields null, and the caller skips that widget.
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

/// <summary>
/// One page of a JT program: its play time and widgets.
/// </summary>
public class JtPage
{
    public long Duration { get; set; }

    public List<JtWidgetContainer> Widgets { get; } = new();
}
