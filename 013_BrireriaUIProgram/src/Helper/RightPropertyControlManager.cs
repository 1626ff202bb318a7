/*
 * Maps a widget to its right-hand property panel and caches one panel per panel kind and JT flag
 * for the life of the process. GetPanelKind turns the widget's Type string into a kind name,
 * CreateViewModel builds the matching view model, and GetOrCreatePropertyControl wraps it in a
 * WidgetPropertyControl stored in _controls. Later requests for the same kind and flag get the
 * same control and view model back, with only the check callback and text hook renewed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.Office;
using Brireria.UI.Program.View.RightProperty;
using Brireria.UI.Program.ViewModel;
using Brireria.UI.Program.ViewModel.RightProperty.AnalogClock;
using Brireria.UI.Program.ViewModel.RightProperty.EnvironmentalMonitoring;
using Brireria.UI.Program.ViewModel.RightProperty.Gif;
using Brireria.UI.Program.ViewModel.RightProperty.HTML;
using Brireria.UI.Program.ViewModel.RightProperty.Image;
using Brireria.UI.Program.ViewModel.RightProperty.Office;
using Brireria.UI.Program.ViewModel.RightProperty.StreamMedia;
using Brireria.UI.Program.ViewModel.RightProperty.Table;
using Brireria.UI.Program.ViewModel.RightProperty.Text;
using Brireria.UI.Program.ViewModel.RightProperty.TimerMedia;
using Brireria.UI.Program.ViewModel.RightProperty.Video;
using Brireria.UI.Program.ViewModel.RightProperty.Weather;

namespace Brireria.UI.Program.Helper;

/// <summary>
/// The right-hand property panel for a widget: one panel per widget type (and common / JT variant),
/// created on first use and reused; the panel's DataContext is the type's property view model.
/// </summary>
public class RightPropertyControlManager
{
    public static RightPropertyControlManager Instance { get; } = new RightPropertyControlManager();

    /// <summary>
    /// Keyed by "kind|isJt"; entries are never removed, so each panel and its view model outlive
    /// the widgets they show.
    /// </summary>
    private readonly Dictionary<string, UserControl> _controls = new();

    private RightPropertyControlManager()
    {
    }

    /// <summary>
    /// Null for a widget type that has no property panel. programCheck runs after edits that need
    /// the program check again; setText lets the editor hook the text panel to its text editor.
    /// </summary>
    public UserControl? GetOrCreatePropertyControl(WidgetData widget, Action programCheck, bool isJt,
        Action<WidgetPropertyBaseViewModel>? setText = null)
    {
        var kind = GetPanelKind(widget);
        if (kind == null)
        {
            return null;
        }
        // For example, a PICTURE_GROUP widget with isJt false gives the key "Image|False", the
        // same as a PICTURE widget, so both share one panel; kinds without a JT variant still get
        // a separate panel for each flag.
        var key = $"{kind}|{isJt}";
        if (!_controls.TryGetValue(key, out var control))
        {
            var viewModel = CreateViewModel(kind, isJt);
            // Nothing is cached on this path, so a later call for the same key tries again.
            if (viewModel == null)
            {
                return null;
            }
            control = new WidgetPropertyControl { DataContext = viewModel };
            _controls[key] = control;
        }
        // These run on every call, whether or not the cache was hit: the panel is shared, so the
        // check callback of the latest caller replaces any earlier one.
        if (control.DataContext is WidgetPropertyBaseViewModel vm)
        {
            vm.ProgramCheckAction = programCheck;
            setText?.Invoke(vm);
        }
        return control;
    }

    /// <summary>Panel kind of a widget, from its Type (a MediaTypeEnum name) and, for office widgets, the document type.</summary>
    private static string? GetPanelKind(WidgetData widget)
    {
        // A Type that is null or names no MediaTypeEnum member fails the parse and yields no
        // panel; a numeric Type string parses, and a value with no case below also ends at null.
        if (!Enum.TryParse<MediaTypeEnum>(widget.Type, out var type))
        {
            return null;
        }
        switch (type)
        {
            case MediaTypeEnum.PICTURE:
            case MediaTypeEnum.PICTURE_GROUP:
                return "Image";
            case MediaTypeEnum.VIDEO:
                return "Video";
            case MediaTypeEnum.GIF:
                return "Gif";
            case MediaTypeEnum.HTML:
                return "Html";
            case MediaTypeEnum.STREAM_MEDIA:
            case MediaTypeEnum.STREAM_VIDEO:
                return "StreamMedia";
            case MediaTypeEnum.TABLE:
                return "Table";
            case MediaTypeEnum.DATABASE:
                return "DataBase";
            case MediaTypeEnum.COLORFUL_TEXT:
            case MediaTypeEnum.SingleLineColorfulText:
                return "ColorText";
            case MediaTypeEnum.OfficeControl:
                // Office widgets split by document type; missing metadata or any other document
                // type uses the generic office panel.
                return widget.GetMetadata<OfficeData>()?.OfficeType switch
                {
                    OfficeDataType.Word => "Word",
                    OfficeDataType.Excel => "Excel",
                    _ => "Office"
                };
            case MediaTypeEnum.SIMPLE_WEATHER:
                return "Weather";
            case MediaTypeEnum.RT_MEDIA:
                return "RealTime";
            case MediaTypeEnum.COUNT_TIMER:
            case MediaTypeEnum.COUNT_DOWNER:
            case MediaTypeEnum.TimerCountDown:
            // All four timer types share the Timer panel, whose JT flag picks between two view
            // models.
            case MediaTypeEnum.TimerCountUp:
                return "Timer";
            case MediaTypeEnum.ANALOG_CLOCK:
                return "AnalogClock";
            case MediaTypeEnum.RICH_TEXT:
            case MediaTypeEnum.ARCH_TEXT:
            case MediaTypeEnum.SingleLineText:
                return "Text";
            default:
                return null;
        }
    }

    /// <summary>Null for a variant that has no property view model.</summary>
    private static WidgetPropertyBaseViewModel? CreateViewModel(string kind, bool isJt)
    {
        // Kinds with both variants pick the JT view model when isJt is true; the rest return the
        // same view model type for either flag, yet as separate instances, because the flag is
        // part of the cache key.
        return kind switch
        {
            "Image" => isJt ? new JtImagePropertyViewModel() : new CommonImagePropertyViewModel(),
            "Video" => isJt ? new JtVideoPropertyViewModel() : new CommonVideoPropertyViewModel(),
            "Gif" => isJt ? new JtGifPropertyViewModel() : new CommonGifPropertyViewModel(),
            "Html" => isJt ? new JtHtmlPropertyViewModel() : new HtmlPropertyViewModel(),
            "StreamMedia" => isJt ? new JtStreamMediaPropertyViewModel() : new StreamMediaPropertyViewModel(),
            "Table" => new TablePropertyControlViewModel(),
            "DataBase" => new DataBasePropertyControlViewModel(),
            "ColorText" => new ColorTextPropertyControlViewModel(),
            "Word" => new WordPropertyControlViewModel(),
            "Excel" => new ExcelPropertyControlViewModel(),
            "Office" => new OfficePropertyControlViewModel(),
            "Weather" => new WeatherPropertyControlViewModel(),
            "RealTime" => isJt ? new RealTimeJtPropertyControlViewModel() : new RealTimePropertyControlViewModel(),
            "Timer" => isJt ? new TimerMediaPropertJtViewModel() : new TimerMediaPropertBaseViewModel(),
            // The analog clock and text panels have one view model each, used for both variants.
            "AnalogClock" => new AnalogClockPropertJtViewModel(),
            "Text" => new TextJtPropertyControlViewModel(),
            _ => null
        };
    }
}
