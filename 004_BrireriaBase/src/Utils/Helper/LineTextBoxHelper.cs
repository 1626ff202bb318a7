/*
 * Measures how tall each logical line of a TextBox renders once wrapped, so that a separate
 * ItemsControl can show line numbers aligned with the text. Each array entry is measured with
 * FormattedText using the TextBox's font and usable width. The results are set as a fresh LineInfo
 * collection on the ItemsControl's ItemsSource.
 */
using Brireria.Base.Utils.Models;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brireria.Base.Utils.Helper;

public class LineTextBoxHelper
{
    public static double CalculateTextHeight(TextBox textEditor, string context, Visual page)
    {
        var formattedText = new FormattedText(
            context,
            CultureInfo.CurrentCulture,
            FlowDirection.RightToLeft,
            new Typeface(textEditor.FontFamily, textEditor.FontStyle, textEditor.FontWeight, textEditor.FontStretch),
            textEditor.FontSize,
            Brushes.Black,
            new NumberSubstitution(),
            VisualTreeHelper.GetDpi(page).PixelsPerDip);
        //; 宽度=TextEditor实际宽度-左右边框厚度-左右Padding
        var textMaxWidth = textEditor.ActualWidth - (textEditor.BorderThickness.Left + textEditor.BorderThickness.Right) - textEditor.Padding.Left - textEditor.Padding.Right - 5;

        // The width also loses a further 5 units. It is floored at 10, so a box that has not been
        // laid out yet (ActualWidth 0) still wraps instead of getting a negative width.
        formattedText.MaxTextWidth = Math.Max(10, textMaxWidth); // 内容区域宽度
        formattedText.MaxTextHeight = double.MaxValue; // 最大高度
        formattedText.Trimming = TextTrimming.None;
        // A zero measured height is replaced by 16 so that a line-number row never collapses.
        return formattedText.Height == 0 ? 16 : formattedText.Height;
    }

    public static void UpdateLinesInfo(string[] contexts, TextBox textEditor, ItemsControl itemsControl, Visual page)
    {
        var lines = new ObservableCollection<LineInfo>();
        var lineNum = 1;
        foreach (var context in contexts)
        {
            lines.Add(new LineInfo()
            {
                LineNumber = $"{lineNum}",
                LineHeight = CalculateTextHeight(textEditor, context, page)
            });
            lineNum++;
        }
        itemsControl.ItemsSource = lines;
    }

    public static void UpdateFixedLinesInfo(string[] contexts, TextBox textEditor, ItemsControl itemsControl, Visual page, int fixedLineHeight = 22)
    {
        var lines = new ObservableCollection<LineInfo>();
        var lineNum = 1;
        foreach (var context in contexts)
        {
            //计算行数=总高度/单行高度
            double singleLinesH = GetSingleLinesRowHeight(textEditor, page);
            // Here LineHeight holds a row count, not a height. For example, a line measuring 50
            // with a single-row height of 16 gives Ceiling(3.125) = 4 wrapped rows.
            lines.Add(new LineInfo()
            {
                LineNumber = $"{lineNum}",
                LineHeight = Math.Ceiling(CalculateTextHeight(textEditor, context, page) / singleLinesH)
            });
            lineNum++;
        }
        itemsControl.ItemsSource = lines;
    }

    /// <summary>
    /// 获取单个文本的行高
    /// </summary>
    /// <param name="textEditor"></param>
    /// <param name="page"></param>
    /// <returns></returns>
    static double GetSingleLinesRowHeight(TextBox textEditor, Visual page)
    {
        // The height of one character stands for the height of one wrapped row.
        return CalculateTextHeight(textEditor, "x", page);
    }
}
