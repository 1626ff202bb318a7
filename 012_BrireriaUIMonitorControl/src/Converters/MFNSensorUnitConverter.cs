/*
 * Formats a multi-binding of an int type code and a double reading as fixed-point text followed by
 * a unit from a static table. A reading of exactly -1000, or type code 255, is shown as "--". Any
 * other count or type of bound values gives an empty string. An int converter parameter sets the
 * number of decimals, and one decimal is used otherwise.
 */
using Brireria.Base.Utils.Helper;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.MonitorControl.Converters
{
    public class MFNSensorUnitConverter : IMultiValueConverter
    {
        private static readonly Dictionary<int, string> UnitDictionary = new Dictionary<int, string>
        {
            {0, "lux" },
            {1, "%RH" },
            {2, "℃" },
            {255, "" }
        };

        /// <summary>
        /// Compared with == against the double reading, so only an exact -1000 counts as no data.
        /// </summary>
        private const double Unvalid_Value = -1000;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string resultValue = string.Empty;
            if (values.Length == 2)
            {
                int functionType;
                double value;
                if (values[0] is int)
                {
                    functionType = (int)values[0];
                    if (values[1] is double)
                    {
                        value = (double)values[1];
                        if (value == Unvalid_Value || functionType == 255)
                        {
                            resultValue = "--";
                            return resultValue;
                        }
                        else
                        {
                            // Decimal count: an int parameter of 2 turns 21.456 into "21.46"
                            // through the "F2" format. A missing or non-int parameter, including a
                            // plain string from XAML, keeps "F1" and gives "21.5".
                            int paramValue = 1;
                            if (parameter is int)
                            {
                                int _temp = (int)parameter;
                                paramValue = _temp;
                            }
                            resultValue = value.ToString($"F{paramValue}", culture);
                            string unit;
                            // Codes outside the table fall back to the bare number. For example,
                            // type 0 with 21.5 gives "21.5 lux", and type 7 gives "21.5".
                            if (UnitDictionary.TryGetValue(functionType, out unit)
                                && !string.IsNullOrEmpty(unit))
                            {
                                return resultValue + " " + unit;
                            }
                            return resultValue ?? "";
                        }
                    }
                }
            }
            return resultValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; writing back throws.
            throw new NotImplementedException();
        }
    }
}
