namespace Config
{
    /// <summary>
    /// 业务服务地址（天气等），经 CommonRequestUrl.Rebase 可指向本机
    /// </summary>
    public class UrlModel
    {
        public WeatherUrlModel WeatherUrlModel { get; } = new();
    }

    /// <summary>
    /// 天气服务地址
    /// </summary>
    public class WeatherUrlModel
    {
        /// <summary>
        /// 城市查询（参数 location、lang、number），返回匹配城市列表
        /// </summary>
        public string WeatherCityList => CommonRequestUrl.Rebase("https://weather.cloud.example/v2/city/lookup");
    }
}
