using Brireria.UI.MonitorControl.Models;
using System.Globalization;
using System.Windows.Data;

namespace Brireria.UI.MonitorControl.Converters
{
    /// <summary>
    /// 将输入源类型与参数比较，返回是否为单选按钮选中状态
    /// </summary>
    public class SourceToCheckConverter : IValueConverter
    {
        /// <summary>
        /// 将 RadioButton 的转换器参数与当前绑定的输入源类型做一个比较来决定其是否被选中
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checked when the bound InputSourceType equals the parameter parsed as an integer,
            // for example ConverterParameter=2 matches Automatic.
            if (value == null || parameter == null)
            {
                return false;
            }
            if (value is InputSourceType inputSourceType)
            {
                // int.Parse throws if the parameter is not numeric text.
                if ((int)inputSourceType == int.Parse(parameter.ToString()))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 在视图的 RadioButton 被选中的时候，需要通过一定逻辑反向决定被绑定值如何更新改变
        /// 参数：value 绑定源 targetType 绑定目标属性的类型 parameter 转换器的参数 cultureXML 绑定转换时期使用的区域性信息
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parameter "0" maps to HDMIFirst and "2" to Automatic; any other parameter maps to
            // Manual. A null parameter throws here.
            if (parameter.ToString() == "0")
            {
                if (value is bool b && b == true)
                {
                    return InputSourceType.HDMIFirst;
                }
            }
            if (parameter.ToString() == "2")
            {
                if (value is bool b && b == true)
                {
                    return InputSourceType.Automatic;
                }
            }
            if (value is bool b3 && b3 == true)
            {
                return InputSourceType.Manual;
            }
            // Unchecking leaves the source alone, so the button the user checked keeps its value.
            return Binding.DoNothing;
        }
    }
}
