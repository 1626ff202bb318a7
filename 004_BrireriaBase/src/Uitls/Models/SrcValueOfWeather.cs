/*
 * Wraps a list of per-source weather values, created empty so items can be added at once.
 */
using System.Collections.Generic;

namespace Brireria.Base.Uitls.Models;
    public class SrcValueOfWeather
    {
        public SrcValueOfWeather()
        {
            WSrcValueList = new List<SrcValueOfWeatherItem>();
        }

        public List<SrcValueOfWeatherItem> WSrcValueList { get; set; }
    }
