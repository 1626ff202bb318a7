/*
 * Holds JSON data for a weather widget's city: its "cityNewCode" identifier and "area" attributes.
 * The nested WeatherCityResponse maps a city lookup reply, with a numeric status code and the list
 * of matching cities. The setters store values as given.
 */
using Newtonsoft.Json;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia;
using System.Collections.Generic;

namespace Brireria.UI.Program.ViewModel.RightProperty.Weather
{
    public class CityProperty
    {
        private string cityNewCode;
        private AreaAttribute _areaAttribute;

        [JsonProperty("cityNewCode")]
        public string CityNewCode
        {
            get { return cityNewCode; }
            set
            {
                cityNewCode = value;
            }
        }

        [JsonProperty("area")]
        public AreaAttribute AreaAttribute
        {
            get { return _areaAttribute; }
            set
            {
                _areaAttribute = value;
            }
        }
        /// <summary>
        /// The reply carries "status_code" and a "list" of WeatherCityMatchItem; CityList stays
        /// null when the JSON has no list.
        /// </summary>
        public class WeatherCityResponse
        {
            /// <summary>
            /// Return code
            /// </summary>
            [JsonProperty("status_code")]
            public int StatusCode { get; set; }

            /// <summary>
            /// List of cities
            /// </summary>
            [JsonProperty("list")]
            public List<WeatherCityMatchItem> CityList { get; set; }
        }

    }

}
