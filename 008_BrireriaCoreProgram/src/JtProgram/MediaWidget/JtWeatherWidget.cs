/*
 * Translates a weather widget's metadata into flat properties, then serializes them into one
 * protocol line. ToTrafficModel must run before ToTrafficProtocol, which only reads what the
 * former filled in. Metadata is either already a WeatherMediaInfo or converted through
 * GetMetadata. Wind settings come from a display item when it gives a usable unit index, and
 * otherwise from normalized WindType and WindSpeedUnit fields.
 */
using System;
using System.Linq;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia;

namespace Brireria.Core.Program.JtProgram.MediaWidget;

public class JtWeatherWidget : JtWidgetContainer
{
    public string CityNewCode { get; set; }
    public string HeadTailSpacing { get; set; }
    public bool? IsHeadTail { get; set; }
    public int? Speed { get; set; }
    public bool? IsShowInOneLine { get; set; }
    public bool? IsShowUnit { get; set; }
    public string AnimationName { get; set; }
    public string TemperatureUnit { get; set; }
    public long? RefreshPeriod { get; set; }
    public string Family { get; set; }
    public int? Size { get; set; }
    public long? MediaDuration { get; set; }
    public string Style { get; set; }
    public string TextColor { get; set; }
    public string WindSpeedUnit { get; set; }
    public bool? IsUnderline { get; set; }
    public string Regular { get; set; }
    public string WindType { get; set; }

    public override JtTranslatorCode ToTrafficModel<T>(T translateData)
    {
        if (translateData is not WidgetData widgetData || widgetData.Metadata == null)
        {
            NLogHelper.LogInfo("JtEnvironmentWidget translateData is not WidgetData widgetData");
            return JtTranslatorCode.IsNotWidgetData;
        }

        // Metadata may already be the typed object; otherwise GetMetadata is asked for one, and a
        // null result is handled like a wrong input type.
        var weatherWidget = widgetData.Metadata as WeatherMediaInfo ??
                            widgetData.GetMetadata<WeatherMediaInfo>();
        if (weatherWidget == null)
        {
            NLogHelper.LogInfo("JtEnvironmentWidget is not JtEnvironmentWidget");
            return JtTranslatorCode.IsNotWidgetData;
        }

        CityNewCode = weatherWidget.CityNewCode;
        HeadTailSpacing = weatherWidget.Effects.HeadTailSpacing;
        IsHeadTail = weatherWidget.Effects.IsHeadTail;
        Speed = (int)weatherWidget.Effects.Speed;

        IsShowInOneLine = weatherWidget.IsShowInOneLine;
        IsShowUnit = weatherWidget.IsShowUnit;
        AnimationName = weatherWidget.Effects.MoveType.ToString();
        TemperatureUnit = weatherWidget.TemperatureUnit.ToString();
        RefreshPeriod = weatherWidget.RefreshPeriod;
        // Literal newlines become a backslash followed by n, so the text can sit inside the quoted
        // JSON string built by ToTrafficProtocol.
        Regular = weatherWidget.Regular.Replace("\n", "\\n");
        Family = weatherWidget.TextInfo.Font.Family[0];
        IsUnderline = weatherWidget.TextInfo.Font.IsUnderline;
        Size = weatherWidget.TextInfo.Font.Size;
        Style = weatherWidget.TextInfo.Font.Style.ToString();
        TextColor = weatherWidget.TextInfo.TextColor;
        ApplyWindFromDisItems(weatherWidget);
        // Integer division truncates: a Duration of 1550 yields 15.
        MediaDuration = widgetData.Duration / 100;

        return JtTranslatorCode.Success;
    }

    public override string ToTrafficProtocol()
    {
        // Nullable booleans are written as lowercase true or false, with null becoming false.
        // speedByPixelEnable is always false, and language is read from the current app setting
        // when this is called. The line ends with CRLF.
        return $"weather{Z}={{\"duration\":{MediaDuration}" +
               $",\"x\":{X},\"y\":{Y},\"width\":{W},\"height\":{H}" +
               $",\"metaDataWeather\":{{\"cityNewCode\":\"{CityNewCode}\"" +
               $",\"effects\":{{\"animation\":\"{AnimationName}\",\"headTailSpacing\":\"{HeadTailSpacing}\",\"isHeadTail\":{IsHeadTail!.GetValueOrDefault().ToString().ToLower()},\"speed\":{Speed}" +
               $",\"speedByPixelEnable\":false}},\"isShowInOneLine\":{IsShowInOneLine!.GetValueOrDefault().ToString().ToLower()}" +
               $",\"isShowUnit\":{IsShowUnit!.GetValueOrDefault().ToString().ToLower()}" +
               $",\"language\":\"{Brireria.Base.Utils.Helper.LanguageHelper.GetLanguageConversion(Config.CommonAppConfig.AppCurrentLanguage)}\",\"refreshPeriod\":{RefreshPeriod}" +
               $",\"regular\":\"{Regular}\"" +
               $",\"temperatureUnit\":\"{TemperatureUnit}\",\"textAttributes\":{{\"font\":{{\"family\":[\"{Family}\"]" +
               $",\"isUnderline\":{IsUnderline.GetValueOrDefault().ToString().ToLower()},\"size\":{Size},\"style\":\"{Style}\"}},\"textColor\":\"{TextColor}\"}}" +
               $",\"windSpeedUnit\":\"{WindSpeedUnit}\",\"windType\":\"{WindType}\"}}}}\r\n";
    }

    private void ApplyWindFromDisItems(WeatherMediaInfo weatherWidget)
    {
        // Takes the first display item whose key is "$b", if DisItems is present.
        var windItem = weatherWidget.DisItems?.FirstOrDefault(x => x.Key == "$b");
        // The switch runs only when that item has a UnitList and its UnitIndex addresses an entry.
        // A missing item, or an in-range index of 3 or more, falls through to the fallback below.
        if (windItem is { UnitList: not null } && windItem.UnitIndex >= 0 && windItem.UnitIndex < windItem.UnitList.Count)
            switch (windItem.UnitIndex)
            {
                case 0:
                    WindType = "wind_sc";
                    WindSpeedUnit = "m";
                    return;
                case 1:
                    WindType = "wind_spd";
                    WindSpeedUnit = "m";
                    return;
                case 2:
                    WindType = "wind_spd";
                    WindSpeedUnit = "i";
                    return;
            }

        // Fallback: the type is reduced to wind_sc or wind_spd, and the unit is chosen from the
        // raw type.
        WindType = NormalizeWindType(weatherWidget.WindType);
        WindSpeedUnit = NormalizeWindSpeedUnit(weatherWidget.WindType, weatherWidget.WindSpeedUnit);
    }

    private static string NormalizeWindType(string windType)
    {
        // Null, empty or any value other than wind_spd (trimmed, case-insensitive) maps to
        // wind_sc; for example " WIND_SPD " gives wind_spd.
        if (string.IsNullOrEmpty(windType))
            return "wind_sc";
        return string.Equals(windType.Trim(), "wind_spd", StringComparison.OrdinalIgnoreCase)
            ? "wind_spd"
            : "wind_sc";
    }

    private static string NormalizeWindSpeedUnit(string windType, string windSpeedUnit)
    {
        // A unit other than m is kept only for the wind_spd type; for example ("wind_sc", "i")
        // gives m.
        if (!string.Equals(windType?.Trim(), "wind_spd", StringComparison.OrdinalIgnoreCase))
            return "m";
        if (string.IsNullOrEmpty(windSpeedUnit))
            return "m";
        var u = windSpeedUnit.Trim().ToLowerInvariant();
        // After trimming and lowercasing, "i" and "km/h" both map to i; anything else, such as
        // "mph", becomes m.
        return u == "i" || u == "km/h" ? "i" : "m";
    }
}
