/*
 * Drives a pair of rule-type options, TIMES and DURATION, from one rule string. Convert reports
 * whether the bound rule matches the option named by the ConverterParameter, using
 * Utils.IsTimesRule or Utils.IsDurationRule. ConvertBack writes that option's name into the first
 * source when the option becomes checked. The second binding must be present but is never written
 * back.
 */
using Brireria.Core.Program;
using System;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters
{
    /// <summary>
    /// 对话模式规则值转换器
    /// </summary>
    public class PageRuleValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// 转换值
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length < 2)  // 检查是否传入了两个值
            {
                return false;
            }
            // Only values[0] feeds the rule check, and a null rule is passed on as null to the
            // Utils helpers.
            string rule = values[0]?.ToString();
            string ruleType = parameter?.ToString();  // 获取转换器传来的参数

            if (string.IsNullOrWhiteSpace(ruleType))
            {
                return false;
            }

            return ruleType switch
            {
                "TIMES" => Utils.IsTimesRule(rule),
                "DURATION" => Utils.IsDurationRule(rule),
                _ => false
            };
        }

        /// <summary>
        /// 转换回原始值
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            bool checkedState = value is bool boolValue && boolValue;
            string ruleType = parameter?.ToString();

            // 返回设置文本的逻辑
            if (!checkedState || string.IsNullOrWhiteSpace(ruleType))
            {
                // An unchecked option writes nothing, so clearing one option never blanks the
                // rule; only the newly checked option writes its name.
                return [Binding.DoNothing, Binding.DoNothing];
            }

            return ruleType switch
            {
                "DURATION" => ["DURATION", Binding.DoNothing],
                "TIMES" => ["TIMES", Binding.DoNothing],
                _ => [Binding.DoNothing, Binding.DoNothing]
            };
        }
    }
}
