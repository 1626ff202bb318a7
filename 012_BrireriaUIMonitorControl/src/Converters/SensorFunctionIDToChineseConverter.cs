/*
 * Maps a sensor function ID from 1 to 19 to a display name, found in the resources by a fixed key
 * per ID. A non-int value or an ID outside that range yields an empty string rather than null.
 * ConvertBack is not supported, so the binding must be one-way.
 */
using Brireria.Base.Utils.Helper;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.MonitorControl.Converters
{
    public class SensorFunctionIDToChineseConverter : IValueConverter
    {
        /// <summary>
        /// Because this is an expression-bodied property, each read builds a new dictionary and
        /// calls GetResource nineteen times, even though Convert needs only one entry. Adding a
        /// sensor type means adding an ID and resource key pair here.
        /// </summary>
        private Dictionary<int, string> FunctionIDToChineseMap => new Dictionary<int, string>
        {
            { 1, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_CO2") },
            { 2, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_PM2.5") },
            { 3, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_PM10") },
            { 4, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_AirPressure") },
            { 5, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_Humidity") },
            { 6, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_Temperature") },
            { 7, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_Noise") },
            { 8, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_WindSpeed") },
            { 9, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_WindDirection") },
            { 10, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_Brightness")},
            { 11, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_SoilTemperature") },
            { 12, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_SoilHumidity") },
            { 13, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_SoilPHValue") },
            { 14, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_Rainfall") },
            { 15, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_Snowfall") },
            { 16, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_UVRadiation") },
            { 17, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_SunshineDuration") },
            { 18, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_NegativeOxygenIon") },
            { 19, ResourceDictionaryManager.GetResource("Control_Sensor_SensorType_PM100") },
        };

        /// <summary>
        /// For example, 6 returns the text under the Temperature key, while 0 or 20 return "". A
        /// boxed long or a string "6" is not an int, so it also gives "".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                // Whatever GetResource produced for the key is returned unchanged.
                if (FunctionIDToChineseMap.TryGetValue(intValue, out string? chineseName))
                {
                    return chineseName;
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; writing back throws.
            throw new NotImplementedException();
        }
    }
}
