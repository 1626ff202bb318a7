/*
 * Paints progress as a left-to-right brush: the theme color fills up to the progress fraction,
 * then switches sharply to transparent for the rest. The value must be a boxed long and the
 * parameter must parse as a long maximum. When either fails, or progress lies outside 0 to the
 * maximum, a plain light gray brush is returned.
 */
using Brireria.Base.Utils.Helper;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Brireria.UI.Common.Converters;

public class ProgressToGradientConverter : IValueConverter
{
    // 转换方法：将进度值转换为渐变色的 LinearGradientBrush
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // 确保进度值是整数类型
        if (value is long progress)
        {
            // 获取进度条的最大值（可以通过 parameter 参数传递）
            long maxProgress;
            // A missing parameter and a non-numeric one both lead to the gray fallback.
            if (parameter != null && long.TryParse(parameter.ToString(), out maxProgress))
            {
                // 确保进度在合理范围内（0 到 maxProgress）
                if (progress >= 0 && progress <= maxProgress)
                {
                    // 创建线性渐变色
                    var gradientBrush = new LinearGradientBrush
                    {
                        StartPoint = new Point(0, 0),
                        EndPoint = new Point(1, 0) // 横向渐变
                    };

                    // 从资源字典中获取颜色资源（资源键为 "ThemeColor6"）
                    var progressColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("ThemeColor6");
                    // If the "ThemeColor6" lookup comes back null, light gray stands in as the
                    // fill color.
                    if (progressColor == null)
                    {
                        progressColor = new SolidColorBrush(Colors.LightGray);
                    }

                    // 获取进度对应的颜色（从资源中提取）
                    Color progressColorValue = progressColor.Color;

                    // 计算进度条的相对宽度
                    double relativeProgress = (double)progress / maxProgress;

                    // 添加渐变停靠点
                    gradientBrush.GradientStops.Add(new GradientStop(progressColorValue, 0.0)); // 起始色
                    // Two stops share one offset with different colors, so the boundary is a hard
                    // edge rather than a fade. Example: progress 30 with maximum 120 gives 0.25,
                    // so the first quarter is filled.
                    gradientBrush.GradientStops.Add(new GradientStop(progressColorValue, relativeProgress)); // 进度色
                    gradientBrush.GradientStops.Add(new GradientStop(Colors.Transparent, relativeProgress)); // 进度后透明
                    gradientBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0)); // 结束色透明

                    // A new brush is created on every conversion.
                    return gradientBrush;
                }
            }
        }

        // 如果进度值无效或超出范围，返回默认的背景色
        return new SolidColorBrush(Colors.LightGray); // 默认背景色（浅灰色）
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // 这个转换器不需要反向转换，直接抛出异常
        throw new NotImplementedException();
    }
}
