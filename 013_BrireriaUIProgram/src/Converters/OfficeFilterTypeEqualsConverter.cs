using System;
using System.Globalization;
using System.Windows.Data;
using Brireria.UI.Program.View.BottomTab;

namespace Brireria.UI.Program.Converters
{
    /// <summary>
    /// 办公文档筛选类型转换器：比较当前筛选类型与目标类型（parameter）是否相等。
    /// 单选按钮 IsChecked 绑定使用，例如 ConverterParameter=Word、Ppt、Excel、All。
    /// </summary>
    public class OfficeFilterTypeEqualsConverter : IValueConverter
    {
        /// <summary>
        /// 将筛选类型与目标参数比较，相等返回 true，否则 false（供 RadioButton.IsChecked 使用）。
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Compares as text, ignoring case, so "word" matches Word. A null or blank value or
            // parameter gives false.
            var current = value?.ToString();
            var target = parameter?.ToString();
            if (string.IsNullOrWhiteSpace(current) || string.IsNullOrWhiteSpace(target))
                return false;
            return string.Equals(current, target, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 不支持从 bool 反推筛选类型；仅当选中时返回目标筛选类型，取消选中时不回写。
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Enum.TryParse here is case-sensitive, unlike Convert, so the parameter "word" checks
            // the button but writes back All. Unchecking writes nothing back.
            if (value is true)
            {
                var t = parameter?.ToString();
                if (string.IsNullOrWhiteSpace(t))
                    return OfficeFilterType.All;
                return Enum.TryParse<OfficeFilterType>(t, out var f) ? f : OfficeFilterType.All;
            }
            return Binding.DoNothing;
        }
    }
}
