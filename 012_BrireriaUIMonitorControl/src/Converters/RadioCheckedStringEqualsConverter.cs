/*
 * Drives RadioButton checking by comparing the binding value and the converter parameter as
 * strings, ignoring case. When a button is checked, the parameter is written back, parsed to the
 * enum when the target is an enum.
 */
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.MonitorControl.Converters
{
    /// <summary>
    /// 将字符串参数与绑定值比较，返回是否为单选按钮选中状态
    /// 实现了规整的字符串的比较，对于xmal中绑定的enum和int都能很好的比较
    /// </summary>
    public class RadioCheckedStringEqualsConverter : IValueConverter
    {
        /// <summary>
        /// 将 RadioButton 的转换器参数与当前绑定值做一个比较来决定其是否被选中
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both sides go through ToString, so the enum value Manual matches the parameter
            // "manual" and the int 2 matches "2". A null or blank side is never checked.
            string command = parameter != null ? parameter.ToString() : null;
            string currentValue = value != null ? value.ToString() : null;
            if (string.IsNullOrWhiteSpace(command) || string.IsNullOrWhiteSpace(currentValue))
                return false;
            return command.Equals(currentValue, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// 在视图的 RadioButton 被选中的时候，需要通过一定逻辑反向决定被绑定值如何更新改变
        /// 参数：value 绑定源 targetType 绑定目标属性的类型 parameter 转换器的参数 cultureXML 绑定转换时期使用的区域性信息
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a check produces a value. Unchecking returns Binding.DoNothing, so the source
            // keeps whatever the newly checked button wrote.
            if (value is bool b && b == true)
            {
                string str = parameter != null ? parameter.ToString() : null;
                if (string.IsNullOrWhiteSpace(str))
                    return Binding.DoNothing;
                if (targetType.IsEnum)
                {
                    // Enum.TryParse also accepts numeric text, so "1" becomes the value 1. An
                    // unparseable name leaves the source unchanged.
                    if (Enum.TryParse(targetType, str, out object enumValue))
                        return enumValue;
                    return Binding.DoNothing;
                }
                // Any non-enum target type receives the raw parameter string.
                return str;
            }
            return Binding.DoNothing;
        }

    }
}
