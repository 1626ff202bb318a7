/*
 * Numbers the selectable weather sources, starting at one, not zero.
 */
namespace Brireria.Base.Uitls.Enums
{
    public enum WeatherSourceEnum
    {
        hefeng = 1,//https://dev.qweather.com/docs/api/weather/weather-daily-forecast/
        yahoo = 2
    }
}
