using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Brireria.UI.Program.ViewModel.RightProperty.Weather
{
    /// <summary>
    /// One city returned by the weather city lookup (the "list" of CityProperty.WeatherCityResponse).
    /// </summary>
    public class WeatherCityMatchItem
    {
        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("parent_city")]
        public string ParentCity { get; set; }

        /// <summary>完整名称（含上级行政区），显示在下拉列表中</summary>
        [JsonProperty("city_string")]
        public string CityString { get; set; }

        [JsonProperty("city_code")]
        public string CityCode { get; set; }
    }

    /// <summary>
    /// The lookup result as the weather panel keeps it: status code (0 = success) and the matches.
    /// </summary>
    public class WeatherCityMatchListInfo
    {
        public int StatusCode { get; set; }

        public ObservableCollection<WeatherCityMatchItem> WeatherCityMatchList { get; set; } = new();
    }

    /// <summary>
    /// A city the user can pick in the weather panel.
    /// </summary>
    public class SelectedCityItem
    {
        public string City { get; set; }

        public string CityString { get; set; }

        public string CityCode { get; set; }

        /// <summary>城市数据来源（1 = 城市查询接口）</summary>
        public int TypeSource { get; set; }
    }
}
