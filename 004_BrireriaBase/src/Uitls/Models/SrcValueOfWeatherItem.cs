/*
 * Holds the two text values, SrcTemperature and SrcCurtempe, recorded for one weather source.
 */
using Brireria.Base.Uitls.Enums;

namespace Brireria.Base.Uitls.Models;
    public class SrcValueOfWeatherItem
    {
        public WeatherSourceEnum WeatherSource { get; set; }

        public string SrcTemperature { get; set; }

        public string SrcCurtempe { get; set; }
    }
