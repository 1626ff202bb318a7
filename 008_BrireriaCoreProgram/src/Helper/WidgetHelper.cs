using System;
using System.Collections.Generic;
using System.Linq;
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia;
using Newtonsoft.Json.Linq;

namespace Brireria.Core.Program.Helper;

/// <summary>
/// Per-widget work done while a program is converted for the terminal.
/// </summary>
public static class WidgetHelper
{
    /// <summary>
    /// Adds the font families a text, clock or weather widget shows to <paramref name="fonts"/>,
    /// so the font files can be sent along.
    /// </summary>
    public static void GetFontsByWidget(List<string> fonts, WidgetData widget)
    {
        if (fonts == null || widget?.Metadata == null)
        {
            return;
        }
        if (widget.Type == MediaTypeEnum.ARCH_TEXT.ToString() || widget.Type == MediaTypeEnum.RICH_TEXT.ToString())
        {
            var text = widget.GetMetadata<RichTextInfo>();
            fonts.AddRange(text?.Content?.TextAttributes?.SelectMany(a => a?.TextInfo?.Font?.Family ?? []) ?? []);
        }
        else if (widget.Type == MediaTypeEnum.DIGITAL_CLOCK.ToString())
        {
            fonts.AddRange(widget.GetMetadata<Models.JsonModel.DigitalClockMedia.DigitalClock>()?.TextAttributes?.Font?.Family ?? []);
        }
        else if (widget.Type == MediaTypeEnum.SIMPLE_WEATHER.ToString())
        {
            fonts.AddRange(widget.GetMetadata<WeatherMediaInfo>()?.TextInfo?.Font?.Family ?? []);
        }
        fonts.RemoveAll(string.IsNullOrWhiteSpace);
    }

    /// <summary>
    /// Sets a clock's GMT offset to the one its time zone has now, so a zone in summer time shows
    /// the summer time. A clock without a known zone keeps its offset.
    /// </summary>
    public static void SummerTimeConversion(WidgetData widget)
    {
        if (widget?.Metadata == null)
        {
            return;
        }
        var metadata = widget.Metadata as JObject ?? JObject.FromObject(widget.Metadata);
        var zoneId = metadata.GetValue("timeZone", StringComparison.OrdinalIgnoreCase)?.ToString();
        if (string.IsNullOrWhiteSpace(zoneId))
        {
            return;
        }
        try
        {
            var offset = TimeZoneInfo.FindSystemTimeZoneById(zoneId).GetUtcOffset(DateTime.UtcNow);
            var gmt = $"GMT{(offset < TimeSpan.Zero ? "-" : "+")}{offset.Duration():hh\\:mm}";
            var gmtProperty = metadata.Properties().FirstOrDefault(p => string.Equals(p.Name, "gmt", StringComparison.OrdinalIgnoreCase));
            if (gmtProperty != null)
            {
                gmtProperty.Value = gmt;
            }
            else
            {
                metadata["gmt"] = gmt;
            }
            widget.Metadata = metadata;
        }
        catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            NLogHelper.LogWarn($"SummerTimeConversion: unknown time zone {zoneId} of {widget.Name}");
        }
    }
}
