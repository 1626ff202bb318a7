/*
 * Builds the same hard-edged left-to-right fill brush from a percentage: an int from 1 to 99 fills
 * that share of the width with the "ThemeColor6" color and leaves the rest transparent. Any other
 * value returns the "PublishRowBackground" resource brush.
 */
using Brireria.Base.Utils.Helper;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Brireria.UI.Common.Converters;

// 自定义转换器：将进度值转换为渐变背景色
public class ProgressToGradientConverterV1 : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is int progress)
        {
            // Both bounds are exclusive, so 0 and 100 also take the resource fallback instead of
            // an empty or full bar.
            if (progress > 0 && progress < 100)
            {
                // 创建线性渐变色
                var gradientBrush = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0) // 横向渐变
                };

                var publishRowBackground = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("ThemeColor6");
                if (publishRowBackground == null)
                {
                    // Light gray is used only when the theme color lookup returns null.
                    publishRowBackground = new SolidColorBrush(Colors.LightGray);
                }

                Color publishRowBgColor = publishRowBackground.Color;

                // 计算进度条宽度在总宽度中的相对位置
                double relativeProgress = progress / 100.0;

                // 渐变停靠点
                gradientBrush.GradientStops.Add(new GradientStop(publishRowBgColor, 0.0)); // 起始色
                // Example: progress 40 puts both boundary stops at 0.4, filling 40 percent of the
                // width.
                gradientBrush.GradientStops.Add(new GradientStop(publishRowBgColor, relativeProgress)); // 进度色
                gradientBrush.GradientStops.Add(new GradientStop(Colors.Transparent, relativeProgress)); // 进度后透明
                gradientBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0)); // 结束色透明

                return gradientBrush;
            }
        }

        // 如果进度不合法，返回默认行背景色
        return ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("PublishRowBackground");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
