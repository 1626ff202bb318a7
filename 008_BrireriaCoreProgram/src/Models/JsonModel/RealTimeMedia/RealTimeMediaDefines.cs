using System.Collections.Generic;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;

namespace Brireria.Core.Program.Models.JsonModel.RealTimeMedia
{
    public enum LayoutAlignment
    {
        LEFT,
        CENTER,
        RIGHT
    }

    public enum VertialAligment
    {
        TOP,
        CENTER,
        BOTTOM
    }

    /// <summary>
    /// Formatting values for iJsonConvert.SerializeObject (the same numbers as Newtonsoft's Formatting).
    /// </summary>
    public static class FormatType
    {
        public const int None = 0;

        public const int Indented = 1;
    }

    /// <summary>
    /// A fixed text shown with the readings, with its own style.
    /// </summary>
    public class FixedTextInfo
    {
        public string FixedText { get; set; }

        public TextProperty TextInfo { get; set; }
    }

    /// <summary>
    /// The readings environment (real-time) and weather widgets offer, with their units.
    /// </summary>
    public static class WeatherRTdataItems
    {
        /// <summary>
        /// Environment-monitoring readings, all shown at first.
        /// </summary>
        public static IEnumerable<EnvironmentDataItem> SetRTDefault()
        {
            yield return Item("$t", "PLMWeather_Temperature", ["℃", "℉"]);
            yield return Item("$n", "Label_Noise", ["dB"]);
            yield return Item("$WS", "Label_WindSpeed", ["m/s", "km/h", ResourceDictionaryManager.GetResource("Level", "级")]);
            yield return Item("$WD", "Label_WindDirection", null);
            yield return Item("$AT", "Label_AirTemperature", ["℃"]);
            yield return Item("$AP", "Label_AirPressure", ["kPa", "bar", "atm", "mmHg", "Torr", "kgf/cm2", "hPa"]);
            yield return Item("$AH", "PLMWeather_Humidity", ["%RH"]);
            yield return Item("$PM2.5", "Label_PM25", ["μg/m³"]);
            yield return Item("$PM10", "Label_PM10", ["μg/m³"]);
            yield return Item("$CO2", "Label_CO2", ["ppm"]);
        }

        /// <summary>
        /// Weather readings: current temperature ($c), temperature range ($t), weather ($w), wind
        /// ($b: scale, km/h or mph, as JtWeatherWidget reads its UnitIndex) and humidity ($h). A Jt
        /// widget shows one line, so only the current temperature and the weather are selected.
        /// </summary>
        public static IEnumerable<EnvironmentDataItem> SetWeatherDefault(bool isJt)
        {
            EnvironmentDataItem Weather(string key, string resourceKey, List<string> units, bool jt)
            {
                var item = Item(key, resourceKey, units);
                item.IsSelected = !isJt || jt;
                return item;
            }
            yield return Weather("$c", "PLMWeather_Temperature", ["℃", "℉"], true);
            yield return Weather("$t", "PLMWeather_Temperature", ["℃", "℉"], false);
            yield return Weather("$w", "Program_weather", null, true);
            yield return Weather("$b", "Label_WindSpeed", [ResourceDictionaryManager.GetResource("Level", "级"), "km/h", "mph"], false);
            yield return Weather("$h", "PLMWeather_Humidity", ["%"], false);
        }

        private static EnvironmentDataItem Item(string key, string resourceKey, List<string> units) => new()
        {
            Key = key,
            Name = ResourceDictionaryManager.GetResource(resourceKey),
            IsSelected = true,
            UnitList = units,
            DisplayBit = key == "$t" ? "1" : null
        };
    }
}
