using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.AnalogClockMedia;
using Brireria.Core.Program.Models.JsonModel.DigitalClockMedia;
using Brireria.Core.Program.Models.JsonModel.Office;
using Brireria.Core.Program.Models.JsonModel.RealTimeMedia;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;
using Brireria.Base.Utils.Models.Enum;
using Brireria.UI.Program.DataAccess;
using Brireria.UI.Program.Models;

namespace Brireria.UI.Program.Helper;

/// <summary>
/// Creates the WidgetData for an item dragged from the bottom lists (media library or widget bar)
/// and keeps every widget it created, so callers and preview callbacks can fetch the working copy
/// by its Uuid.
/// </summary>
public class WidgetDataManager
{
    public static WidgetDataManager Instance { get; } = new WidgetDataManager();

    /// <summary>Default play time of a new widget, in ms.</summary>
    private const long DefaultDuration = 10000;

    private readonly ConcurrentDictionary<string, WidgetData> _widgets = new();

    private WidgetDataManager()
    {
    }

    /// <summary>
    /// A media library file becomes a picture / video / audio widget pointing at the stored file; a
    /// document becomes an office widget of its kind, named by its hash.
    /// </summary>
    public WidgetData? CreateWidgetData(DragWidgetItem<WidgetMediaStore> item)
    {
        if (item?.ItemData == null)
        {
            return null;
        }
        var data = WidgetDataOperationHelper.GetInstance().InitWidgetDataByFilePath(item.ItemData);
        if (ConvertMediaModel.ConvertMediaType(item.ItemData.FileExtendType) == MediaTypeEnum.OfficeControl)
        {
            data.Type = MediaTypeEnum.OfficeControl.ToString();
            data.DataSource = item.ItemData.Md5;
            data.FileSize = item.ItemData.FileSize;
            data.Duration = DefaultDuration;
            data.Metadata = new OfficeData
            {
                OfficeType = item.ItemData.FileExtendType switch { MediaStoreType.EXCEL => OfficeDataType.Excel, MediaStoreType.PPT => OfficeDataType.Ppt, _ => OfficeDataType.Word },
                OfficeOrgPath = item.ItemData.FilePath,
                OnePageDuration = DefaultDuration,
            };
        }
        return Register(data);
    }

    /// <summary>
    /// A widget-bar item becomes a widget of its media type with that type's default settings,
    /// which its property panel then edits.
    /// </summary>
    public WidgetData? CreateWidgetData(DragWidgetItem<DragItemData> item, int programMinSide, ProgramType programType, int height)
    {
        if (item?.ItemData == null || !item.ItemData.IsEnable)
        {
            return null;
        }
        var data = new WidgetData
        {
            Name = item.ItemData.MediaType.ToString(),
            Type = item.ItemData.MediaType.ToString(),
            Duration = DefaultDuration,
            RepeatCount = 1,
            Metadata = DefaultMetadata.TryGetValue(item.ItemData.MediaType, out var make) ? make(programType) : null,
        };
        return Register(data);
    }

    /// <summary>
    /// The settings a new widget starts with: the weather readings (the display rule built from
    /// them), the environment readings of its own constructor, a clock face of the shipped clock
    /// images, a date-time rule, an empty text.
    /// </summary>
    private static readonly Dictionary<MediaTypeEnum, Func<ProgramType, object>> DefaultMetadata = new()
    {
        [MediaTypeEnum.SIMPLE_WEATHER] = programType =>
        {
            var weather = new WeatherMediaInfo { DisItems = WeatherRTdataItems.SetWeatherDefault(programType.IsJtProgram()).ToList() };
            weather.SetRegular(weather.DisItems, programType.IsJtProgram());
            return weather;
        },
        [MediaTypeEnum.RT_MEDIA] = programType => new RealTimeMediaInfo(programType),
        [MediaTypeEnum.DIGITAL_CLOCK] = _ => new DigitalClock { Regular = "$yyyy-$MM-$dd $HH:$mm:$ss $E" },
        [MediaTypeEnum.ANALOG_CLOCK] = _ => new AnalogClock
        {
            Useimg = true,
            Background = { Drawable = "clock01.png" },
            HourHand = { Drawable = "hHand.png" },
            MinuteHand = { Drawable = "mHand.png" },
            SecondHand = { Drawable = "sHand.png", IsEnable = true },
        },
        [MediaTypeEnum.RICH_TEXT] = _ => new RichTextInfo(),
    };

    /// <summary>
    /// Default size of a new widget: half the program in each direction (1920x1080 gives 960x540).
    /// </summary>
    public (int, int) GetWidgetWidthAndHeight(MediaTypeEnum mediaType, int programWidth, int programHeight)
    {
        return (programWidth / 2, programHeight / 2);
    }

    public WidgetData? GetWidgetData(string? uuid)
    {
        if (string.IsNullOrEmpty(uuid))
        {
            return null;
        }
        return _widgets.TryGetValue(uuid, out var widget) ? widget : null;
    }

    public WidgetData? GetWidgetData(Guid uuid)
    {
        return GetWidgetData(uuid.ToString());
    }

    /// <summary>The widget takes the layout of the area it was dropped into.</summary>
    public void UpdateMetaData(WidgetData widget, Layout layout)
    {
        widget.Layout = layout;
    }

    private WidgetData Register(WidgetData data)
    {
        _widgets[data.Uuid.ToString()] = data;
        return data;
    }
}
