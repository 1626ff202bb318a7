using System.Collections.Generic;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;

namespace Brireria.Core.Program.Models.JsonModel.WeatherMedia;

/// <summary>
/// Metadata of a weather widget: the city, which readings it shows (DisItems, joined into the
/// display rule Regular as "name:key" lines), units, refresh period in ms, scrolling and text style.
/// </summary>
public class WeatherMediaInfo : ViewModelBase
{
    public string CityNewCode { get; set; }

    public string Regular { get; set; }

    public List<EnvironmentDataItem> DisItems { get; set; }

    public TemperatureUnit TemperatureUnit { get; set; }

    /// <summary>
    /// "wind_sc" wind scale or "wind_spd" wind speed.
    /// </summary>
    public string WindType { get; set; }

    /// <summary>
    /// "m" metric or "i" imperial.
    /// </summary>
    public string WindSpeedUnit { get; set; }

    public long? RefreshPeriod { get; set; }

    public bool IsShowInOneLine { get; set; }

    public bool IsShowUnit { get; set; }

    public ScrollEffect Effects { get; set; } = new();

    public TextProperty TextInfo { get; set; } = new() { TextColor = "#FF0000" };

    public bool IsBoldChecked { get; set; }

    public bool IsItalicChecked { get; set; }

    public bool TextAntialiasing { get; set; }

    public double SpeedLevel { get; set; }

    public double SpeedPx { get; set; }

    public string Language { get; set; }

    /// <summary>
    /// Source of the city code (1 for the city search of the weather service).
    /// </summary>
    public int WeatherSource { get; set; }

    public AreaAttribute AreaAttribute { get; set; } = new();

    /// <summary>
    /// Temperature texts the editor shows in its preview.
    /// </summary>
    public string Temperature { get; set; }

    public string CurTemperature { get; set; }

    /// <summary>
    /// An empty city takes the stored city code, which the city search also accepts.
    /// </summary>
    public void SetCodeValue()
    {
        AreaAttribute.City = CityNewCode;
    }

    /// <summary>
    /// Builds Regular from the selected items (NewName when set), one "name:key" line each, as the
    /// environment widget does; JT and normal programs take the same template (one-line display is
    /// the widget's own IsShowInOneLine).
    /// </summary>
    public void SetRegular(List<EnvironmentDataItem> items, bool isJt)
    {
        Regular = EnvironmentDataItem.BuildRegular(items ?? []);
    }
}

/// <summary>
/// The place a weather widget shows.
/// </summary>
public class AreaAttribute
{
    public string City { get; set; }
}
