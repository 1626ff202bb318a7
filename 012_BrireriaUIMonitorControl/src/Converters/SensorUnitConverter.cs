/*
 * Formats a three-value multi-binding of function ID, unit code and reading text as "reading
 * unit". The unit code, not the function ID, picks the suffix from a static table grouped in tens
 * per measured quantity. The function ID matters only for wind direction, where the reading is
 * itself a resource key turned into a direction name. The reading "-1000.0" is shown as "--" but
 * still gets its unit. A wrong count or wrong types of bound values give an empty string.
 */
using Brireria.Base.Utils.Helper;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.MonitorControl.Converters
{
    public class SensorUnitConverter : IMultiValueConverter
    {
        /// <summary>
        /// Being static, the two resource-based units are looked up once, when the class is first
        /// used. After that they stay as first read.
        /// </summary>
        private static readonly Dictionary<int, string> UnitDictionary = new Dictionary<int, string>
        {
            //气体
            {10, "ppm"},
            //PM2.5
            {20, "μg/m³"},
            //PM10
            {30, "μg/m³"},
            //大气压
            {40, "kPa"},
            {41, "bar"},
            {42, "atm"},
            {43, "mmhg"},
            {44, "Torr"},
            {45, "kgf/cm²"},
            {46, "hP"},
            //湿度
            {50, "%RH"},
            {51, "%"},
            //温度
            {60, "℃"},
            {61, "°（C）"},
            {62, "°F"},
            {63, "°（F）"},
            //噪声
            {70, "dB"},
            //风速
            {80, ResourceDictionaryManager.GetResource("WIND_POWER_UNIT")},
            {81, "Km/h"},
            {82, "m/s"},
            {90, ""},
            //光照度
            {100, "lux"},
            //土壤温度
            {110, "℃"},
            //土壤湿度
            {120, "%"},
            //pH值
            {130, "pH"},
            //雨量
            {140, "mm"},
            //雪
            {150, "mm"},
            //紫外辐射
            {160, "nm"},
            //日照时长
            {170, "W/m²"},
            //负氧离子
            {180, ResourceDictionaryManager.GetResource("Control_Sensor_Unit_NEGATIVE_OXYGEN_ION_AMOUNT")},
            //vox
            {190, "μg/m³"},
        };

        /// <summary>
        /// Compared as text, so only the exact string "-1000.0" counts as no data; "-1000" is shown
        /// as a number.
        /// </summary>
        private const string Unvalid_Value = "-1000.0";
        private const int FunctionId_WindSpeed = 8;
        private const int FunctionUnit_WindSpeed = 80;
        /// <summary>
        /// Wind direction needs both ID 9 and unit 90. Either one alone falls through to normal
        /// formatting, where unit 90's empty suffix yields the bare reading.
        /// </summary>
        private const int FunctionId_WindDirection = 9;
        private const int FunctionUnit_WindDirection = 90;
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 3)
            {
                int functionId, functionUnit;
                string value;
                if (values[0] is int)
                {
                    functionId = (int)values[0];
                    if (values[1] is int)
                    {
                        functionUnit = (int)values[1];
                        if (values[2] is string)
                        {
                            value = (string)values[2];
                            if (functionId == FunctionId_WindDirection && functionUnit == FunctionUnit_WindDirection)
                            {
                                // The reading is looked up as a resource key, with "--" passed as
                                // the second argument. It is returned without a unit.
                                return ResourceDictionaryManager.GetResource(value, "--") ?? "";
                            }
                            // For example, "-1000.0" with unit 60 becomes "-- ℃".
                            if (value == Unvalid_Value)
                            {
                                value = "--";
                            }

                            string unit;
                            // For example, ID 6 with unit 62 and "77.0" gives "77.0 °F". An
                            // unknown unit code such as 99 gives just "77.0".
                            if (UnitDictionary.TryGetValue(functionUnit, out unit)
                                && !string.IsNullOrEmpty(unit))
                            {
                                return value + " " + unit;
                            }
                            return value ?? "";
                        }
                    }
                }
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
