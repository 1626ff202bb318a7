/*
 * Keeps a duration in milliseconds in Value and shows it in the template's text box as seconds.
 * The number of decimal places comes from PointCount, or is inferred from Increment when
 * PointCount is negative. Typed characters, Backspace/Delete and pastes are each turned into the
 * text they would produce, and IsAcceptableSecondsInput checks that text before the box changes.
 * Only LostFocus parses the text, rounds it to those decimals and commits milliseconds through
 * update_TextBox_Text, which clamps to MinValue..MaxValue, sets Value and reformats the box. The
 * up/down buttons step Value by Increment through the same method, and every Value change
 * reformats the text and runs ValueChangeCommandV2.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Text.RegularExpressions;
namespace Brireria.UI.Common.Component.Controls;

/// <summary>
/// 以秒显示、以毫秒存储的数值输入控件
/// </summary>
public class NumericDoubleControl : System.Windows.Controls.Control
{
    /// <summary>
    /// Starts as a detached TextBox so update_TextBox_Text, which dereferences it without a null
    /// check, can run before OnApplyTemplate swaps in the template part.
    /// </summary>
    private TextBox? PART_TextBox = new();

    /// <summary>
    /// 秒数输入形状（含键入中间态）：仅允许非负小数片段；Value 以毫秒为单位，失焦时写回。
    /// </summary>
    private static readonly Regex SecondsInputShape = new Regex(
        @"^\d*(\.\d*)?$",
        RegexOptions.Compiled,
        TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// Points the default style key at this type, so the theme style registered for
    /// NumericDoubleControl supplies the template that holds PART_TextBox and the two buttons.
    /// </summary>
    static NumericDoubleControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericDoubleControl),
            new FrameworkPropertyMetadata(typeof(NumericDoubleControl)));
    }

    /// <summary>
    /// 获取模板部件，并挂接键入、粘贴、失焦及上下按钮事件。
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Each template part is optional; a missing or wrongly typed part just leaves its handlers
        // unattached.
        if (GetTemplateChild("PART_TextBox") is TextBox textBox)
        {
            PART_TextBox = textBox;
            // Turns the input method editor off on the box, so characters arrive one at a time
            // through PreviewTextInput where they can be filtered.
            InputMethod.SetIsInputMethodEnabled(PART_TextBox, false);
            PART_TextBox.PreviewKeyDown += textBox_PreviewKeyDown;
            PART_TextBox.PreviewTextInput += PART_TextBox_PreviewTextInput;
            PART_TextBox.LostFocus += PART_TextBox_LostFocus;
            // Pasted text does not go through PreviewTextInput, so it is checked separately by the
            // DataObject pasting handler.
            DataObject.AddPastingHandler(PART_TextBox, PART_TextBox_Pasting);
            // Text written before the template existed went to the detached box, so the current
            // Value is formatted into the real one here.
            update_TextBox_Text(Value);
        }

        if (GetTemplateChild("PART_ButtonUp") is ButtonBase btnUp)
        {
            btnUp.Click += buttonUp_Click;
        }

        if (GetTemplateChild("PART_ButtonDown") is ButtonBase btnDown)
        {
            btnDown.Click += buttonDown_Click;
        }
    }

    /// <summary>
    /// 显示文本
    /// </summary>
    public string UnitText
    {
        get { return (string)GetValue(UnitTextProperty); }
        set { SetValue(UnitTextProperty, value); }
    }

    // Using a DependencyProperty as the backing store for UnitText.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty UnitTextProperty =
        DependencyProperty.Register("UnitText", typeof(string), typeof(NumericDoubleControl), new PropertyMetadata(null));

    /// <summary>
    /// 最大值
    /// </summary>
    public long MaxValue
    {
        get { return (long)GetValue(MaxValueProperty); }
        set { SetValue(MaxValueProperty, value); }
    }

    // Using a DependencyProperty as the backing store for MaxValue.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty MaxValueProperty =
        DependencyProperty.Register("MaxValue", typeof(long), typeof(NumericDoubleControl),
        new FrameworkPropertyMetadata(10000L, MaxValueChangedCallback, null));

    /// <summary>
    /// 最大值变化时重新强制最小值与数值
    /// </summary>
    private static void MaxValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Re-coercing MinValue reruns coerceMinValueCallback against the new maximum: with a
        // requested MinValue of 5000 and MaxValue lowered to 3000, the effective MinValue becomes
        // 3000.
        var box = (NumericDoubleControl)d;
        // Coerces MinValue and Value again after a max change. Value clamping happens in
        // OnPropertyChanged below.
        box.CoerceValue(MinValueProperty);
        box.CoerceValue(ValueProperty);
    }

    /// <summary>
    /// 最小值
    /// </summary>
    public long MinValue
    {
        get { return (long)GetValue(MinValueProperty); }
        set { SetValue(MinValueProperty, value); }
    }

    // Using a DependencyProperty as the backing store for MinValue.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty MinValueProperty =
        DependencyProperty.Register("MinValue", typeof(long), typeof(NumericDoubleControl),
        new FrameworkPropertyMetadata(0L, MinValueChangedCallback, coerceMinValueCallback));

    /// <summary>
    /// Caps MinValue at MaxValue without discarding the requested base value, so a later re-coerce
    /// after MaxValue rises (say from 3000 back to 8000) restores a requested 5000.
    /// </summary>
    private static object coerceMinValueCallback(DependencyObject d, object value)
    {
        var box = (NumericDoubleControl)d;
        var min = (long)value;
        return min > box.MaxValue ? box.MaxValue : min;
    }
    /// <summary>
    /// Runs after MinValue's effective value changes; the re-coerce calls are followed by the
    /// bounds check in OnPropertyChanged, which pulls Value back into range.
    /// </summary>
    private static void MinValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (NumericDoubleControl)d;
        box.CoerceValue(MaxValueProperty);
        box.CoerceValue(ValueProperty);
    }

    /// <summary>
    /// 设置小数点几位
    /// </summary>
    public int PointCount
    {
        get { return (int)GetValue(PointCountProperty); }
        set { SetValue(PointCountProperty, value); }
    }

    // Using a DependencyProperty as the backing store for PointCount.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty PointCountProperty =
        DependencyProperty.Register("PointCount", typeof(int), typeof(NumericDoubleControl), new FrameworkPropertyMetadata(-1));
    /// <summary>
    /// Step in milliseconds for the up/down buttons; while PointCount is negative its value in
    /// seconds also fixes the decimal places, e.g. the default 100 ms gives 0.1 s, one place.
    /// </summary>
    public long Increment
    {
        get { return (long)GetValue(IncrementProperty); }
        set { SetValue(IncrementProperty, value); }
    }
    // Using a DependencyProperty as the backing store for Increment.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IncrementProperty =
        DependencyProperty.Register("Increment", typeof(long), typeof(NumericDoubleControl),
        new FrameworkPropertyMetadata(100L, null, coerceIncrementCallback));

    /// <summary>
    /// Returns the value as given, so zero or negative increments reach the buttons unchanged.
    /// </summary>
    private static object coerceIncrementCallback(DependencyObject d, object value)
    {
        return value;
    }

    /// <summary>
    /// 数值
    /// </summary>
    public long Value
    {
        get { return (long)GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(long), typeof(NumericDoubleControl),
        new FrameworkPropertyMetadata(1000L, valueChangedCallback));

    /// <summary>
    /// update_TextBox_Text sets Value again after clamping; an in-range value makes that a no-op,
    /// while an out-of-range one raises a nested change that re-enters here with the clamped value,
    /// so the command can run for both.
    /// </summary>
    private static void valueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var c = d as NumericDoubleControl;
        if (d is not NumericDoubleControl)
        {
            return;
        }
        c.update_TextBox_Text((long)e.NewValue);
        if (c == null)
        {
            return;
        }
        // Runs the bound command with a null parameter only after the text box already shows the
        // new value.
        c.ValueChangeCommandV2?.Execute(null);
    }

    private void buttonUp_Click(object sender, RoutedEventArgs e)
    {
        // Goes through update_TextBox_Text so the step is clamped: Value 9950 plus Increment 100
        // gives 10050, stored as the default MaxValue of 10000.
        update_TextBox_Text(Value + Increment);
    }
    private void buttonDown_Click(object sender, RoutedEventArgs e)
    {
        // Clamped the same way at the low end: Value 50 minus 100 gives -50, stored as the default
        // MinValue of 0.
        update_TextBox_Text(Value - Increment);
    }

    /// <summary>
    /// 设定小数位数：<see cref="PointCount"/> 非负时覆盖基于 <see cref="Increment"/> 的推断。
    /// </summary>
    private int GetEffectiveDecimalPlaces()
    {
        if (PointCount >= 0)
        {
            return PointCount;
        }

        // Converts Increment to seconds and counts the digits after the dot in its invariant text:
        // 250 gives "0.25", two places; 5 gives "0.005", three places.
        var splits = (Increment / 1000.0f).ToString(CultureInfo.InvariantCulture).Split('.');
        if (splits.Length > 1)
        {
            return splits[splits.Length - 1].Length;
        }

        // Whole-second increments such as 1000 ("1") print no dot and fall back to one decimal
        // place, not zero.
        return 1;
    }

    /// <summary>
    /// 按配置格式且在 <see cref="MinValue"/>～<see cref="MaxValue"/> 内更新 <see cref="PART_TextBox"/> 与 <see cref="Value"/>（毫秒）。
    /// </summary>
    private void update_TextBox_Text(long value)
    {
        // Clamps the upper bound first and the lower bound second; the MinValue coercion keeps
        // MinValue at or below MaxValue, so the result lies in range.
        if (value >= MaxValue)
        {
            value = MaxValue;
        }

        if (value <= MinValue)
        {
            value = MinValue;
        }

        // Setting Value re-enters valueChangedCallback and this method when the value changes; the
        // second pass finds it unchanged, so the recursion stops after one level.
        Value = value;
        var product = value / 1000.0f;
        var decimalPlaces = GetEffectiveDecimalPlaces();
        // Formats with a fixed decimal count, which rounds: 1500 ms with one place shows "1.5",
        // and 1234 ms shows "1.2".
        var txt = product.ToString($"f{decimalPlaces}", CultureInfo.InvariantCulture);
        PART_TextBox.Text = txt;
    }

    /// <summary>
    /// 与当前 <see cref="MaxValue"/>（毫秒）一致时的整数位最大位数（含四舍五入进位后的位数，如 99.5s → 3 位“100”）。
    /// </summary>
    private int GetMaxIntegerDigitCount()
    {
        var decimalPlaces = GetEffectiveDecimalPlaces();
        // Rounds MaxValue in seconds to the display decimals before taking the integer part; the
        // 1e-9 keeps a rounded whole number such as 100 from flooring to 99 if its double lies
        // just below it.
        var maxSec = System.Math.Round(MaxValue / 1000.0, decimalPlaces, MidpointRounding.AwayFromZero) + 1e-9;
        var maxInt = (long)System.Math.Floor(maxSec);
        // A maximum under one second still allows one integer digit, so "0" can be typed.
        if (maxInt <= 0)
        {
            return 1;
        }

        // Counts decimal digits by repeated division: the default 10000 ms is 10 s, which gives 2.
        var n = 0;
        while (maxInt > 0)
        {
            n++;
            maxInt /= 10;
        }

        return n;
    }

    /// <summary>
    /// 判断是否允许作为完整候选串写入（空串、纯输入中间态或可被 <see cref="PART_TextBox_LostFocus"/> 合法解析的串）。
    /// </summary>
    private bool IsAcceptableSecondsInput(string? text)
    {
        // An empty box is accepted so the user can clear it while typing; LostFocus then restores
        // the text from Value.
        if (string.IsNullOrEmpty(text))
        {
            return true;
        }

        // The shape check rejects signs, exponents, spaces and a second dot, but lets partial
        // forms such as "." and "5." through.
        if (!SecondsInputShape.IsMatch(text))
        {
            return false;
        }

        var dp = GetEffectiveDecimalPlaces();
        var maxIntDigits = GetMaxIntegerDigitCount();
        var dotIdx = text.IndexOf('.');
        string intPart = dotIdx < 0 ? text : text.Substring(0, dotIdx);
        string fracPart = dotIdx < 0 ? string.Empty : text.Substring(dotIdx + 1);

        // With defaults (two integer digits, one decimal), "123" fails here and so does "1.25" at
        // the next check.
        if (intPart.Length > maxIntDigits)
        {
            return false;
        }

        if (fracPart.Length > dp)
        {
            return false;
        }

        // A lone dot passes the length checks, so it is decided here: it is allowed only when at
        // least one decimal place is shown.
        if (text == ".")
        {
            return dp > 0;
        }

        // Any shape-valid text that still fails to parse is let through; LostFocus checks it again
        // and restores the box if needed.
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
        {
            return true;
        }

        // Converts to milliseconds with the same rounding LostFocus uses, so the range checks
        // below judge the value that would be committed.
        var rounded = System.Math.Round(parsed, dp, MidpointRounding.AwayFromZero);
        var ms = (long)System.Math.Round(rounded * 1000.0, MidpointRounding.AwayFromZero);
        // Under the default 10000 ms maximum, "12.3" is complete and over the limit, so it is
        // rejected, while "12." passes as an intermediate state.
        if (ms > MaxValue)
        {
            // 超上限时仍允许继续键入小数位的中间态，直到小数位补全；失焦时夹紧到 MaxValue
            if (text.EndsWith(".", StringComparison.Ordinal)
                || (dotIdx >= 0 && fracPart.Length < dp))
            {
                return true;
            }

            return false;
        }

        // Below MinValue is allowed while decimals are still being typed or more integer digits
        // can follow; LostFocus clamps to MinValue.
        if (ms < MinValue)
        {
            // With MinValue 2000 and two integer digits, "1" (1000 ms) passes because "15" could
            // follow, but "1.5" with its one decimal filled in is rejected.
            if (text.EndsWith(".", StringComparison.Ordinal)
                || (dotIdx >= 0 && fracPart.Length < dp)
                || intPart.Length < maxIntDigits)
            {
                return true;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Simulates how the TextBox will apply an insert: the selection is replaced, or the text goes
    /// in at the caret, with positions clamped to the current text.
    /// </summary>
    private static string BuildProposedText(TextBox tb, string insert)
    {
        var cur = tb.Text ?? string.Empty;
        var start = tb.SelectionStart;
        var len = tb.SelectionLength;
        if (start < 0)
        {
            start = 0;
        }

        if (start > cur.Length)
        {
            start = cur.Length;
        }

        if (len < 0)
        {
            len = 0;
        }

        if (start + len > cur.Length)
        {
            len = System.Math.Max(0, cur.Length - start);
        }

        // For "12.5" with the selection starting at 1 and covering 2 characters, inserting "9"
        // gives "1" + "9" + "5" = "195".
        return cur.Substring(0, start) + insert + cur.Substring(start + len);
    }

    /// <summary>
    /// Simulates Backspace or Delete on the current text, using the same selection clamping as
    /// BuildProposedText.
    /// </summary>
    private static string BuildProposedTextAfterDelete(TextBox tb, Key key)
    {
        var cur = tb.Text ?? string.Empty;
        var start = tb.SelectionStart;
        var len = tb.SelectionLength;
        if (start < 0)
        {
            start = 0;
        }

        if (start > cur.Length)
        {
            start = cur.Length;
        }

        if (len < 0)
        {
            len = 0;
        }

        if (start + len > cur.Length)
        {
            len = System.Math.Max(0, cur.Length - start);
        }

        // A non-empty selection is removed whichever of the two keys was pressed.
        if (len > 0)
        {
            return cur.Substring(0, start) + cur.Substring(start + len);
        }

        // Backspace removes the character before the caret: "12.5" with the caret at 3 becomes
        // "125", which then fails the integer-digit limit under defaults.
        if (key == Key.Back && start > 0)
        {
            return cur.Substring(0, start - 1) + cur.Substring(start);
        }

        if (key == Key.Delete && start < cur.Length)
        {
            return cur.Substring(0, start) + cur.Substring(start + 1);
        }

        // Backspace at the start or Delete at the end changes nothing, so the current text is what
        // gets validated.
        return cur;
    }

    /// <summary>
    /// Reformats the clamped current Value into the box without writing Value back, so an abandoned
    /// edit changes nothing in the bound value.
    /// </summary>
    private void RestoreTextBoxFromCurrentValue()
    {
        long v = Value;
        if (v >= MaxValue)
        {
            v = MaxValue;
        }

        if (v <= MinValue)
        {
            v = MinValue;
        }

        var seconds = v / 1000.0f;
        var dp = GetEffectiveDecimalPlaces();
        PART_TextBox!.Text = seconds.ToString($"f{dp}", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 在改写内容之前拦截：空格键，以及会形成无效串的 <c>Backspace</c> / <c>Delete</c>。
    /// </summary>
    private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Space is swallowed before it can reach the text, since a space can never form part of a
        // valid seconds string.
        if (e.Key == Key.Space)
        {
            e.Handled = true;
            return;
        }

        if (PART_TextBox == null)
        {
            return;
        }

        // Deletions change text without raising PreviewTextInput, so they are validated here by
        // simulating the result.
        if (e.Key == Key.Back || e.Key == Key.Delete)
        {
            var candidate = BuildProposedTextAfterDelete(PART_TextBox, e.Key);
            if (!IsAcceptableSecondsInput(candidate))
            {
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// 在内容改变前过滤：拒绝会在 <see cref="PART_TextBox"/> 里形成无效秒数串的输入。
    /// </summary>
    private void PART_TextBox_PreviewTextInput(object? sender, TextCompositionEventArgs e)
    {
        if (PART_TextBox == null || string.IsNullOrEmpty(e.Text))
        {
            return;
        }

        // Validates the whole text as it would read after the insert, not the typed characters
        // alone, so position and selection are taken into account.
        var candidate = BuildProposedText(PART_TextBox, e.Text);
        if (!IsAcceptableSecondsInput(candidate))
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// 整理粘贴内容：去掉首尾空白并截去首个换行之后的内容；仅含一个逗号且无小数点时把逗号视为小数点。
    /// </summary>
    private static string NormalizePastePayload(string paste)
    {
        // Example: " 1,5 \r\n2" is trimmed, cut at the first line break to "1,5", then its single
        // comma becomes a dot, giving "1.5".
        if (string.IsNullOrEmpty(paste))
        {
            return string.Empty;
        }

        var result = paste.Trim();
        for (var i = 0; i < result.Length; i++)
        {
            var c = result[i];
            // Unicode line and paragraph separators count as line breaks too; only the text before
            // the first one is kept.
            if (c == '\r' || c == '\n' || c == '\u2028' || c == '\u2029')
            {
                result = result.Substring(0, i).Trim();
                break;
            }
        }

        var dotCount = 0;
        var commaCount = 0;
        foreach (var c in result)
        {
            if (c == '.')
            {
                dotCount++;
            }
            else if (c == ',')
            {
                commaCount++;
            }
        }

        // 仅有一个逗号且无小数点时，把逗号当作小数点。
        if (dotCount == 0 && commaCount == 1)
        {
            result = result.Replace(',', '.');
        }

        return result;
    }

    /// <summary>
    /// The pasted text is spliced into the current text at the selection and checked like typed
    /// input; cancelling the command stops the paste.
    /// </summary>
    private void PART_TextBox_Pasting(object? sender, DataObjectPastingEventArgs e)
    {
        if (PART_TextBox == null)
        {
            e.CancelCommand();
            return;
        }

        // Unicode text is preferred, and ANSI text is read only when the Unicode text is missing
        // or not a string.
        var hasUnicode = e.DataObject.GetDataPresent(DataFormats.UnicodeText);
        var hasPlain = e.DataObject.GetDataPresent(DataFormats.Text);
        if (!hasUnicode && !hasPlain)
        {
            e.CancelCommand();
            return;
        }

        var raw = hasUnicode ? e.DataObject.GetData(DataFormats.UnicodeText) as string : null;
        raw ??= e.DataObject.GetData(DataFormats.Text) as string;
        if (raw == null)
        {
            e.CancelCommand();
            return;
        }

        raw = NormalizePastePayload(raw);
        var candidate = BuildProposedText(PART_TextBox, raw);
        if (!IsAcceptableSecondsInput(candidate))
        {
            e.CancelCommand();
        }
    }

    /// <summary>
    /// 仅在失焦时把文本写回 <see cref="Value"/>（避免在键入中间态写几十次绑定）。
    /// </summary>
    private void PART_TextBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        // Commit point for the box: blank, unacceptable or unparsable text just restores the text
        // from Value.
        var raw = PART_TextBox?.Text?.Trim() ?? "";
        if (string.IsNullOrEmpty(raw))
        {
            RestoreTextBoxFromCurrentValue();
            return;
        }

        if (!IsAcceptableSecondsInput(raw))
        {
            RestoreTextBoxFromCurrentValue();
            return;
        }

        if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
        {
            RestoreTextBoxFromCurrentValue();
            return;
        }

        var dp = GetEffectiveDecimalPlaces();
        // When the text already matches the formatted Value there is nothing to commit, so Value
        // is not set again.
        if (raw == (Value / 1000.0f).ToString($"f{dp}", CultureInfo.InvariantCulture))
        {
            return;
        }
        // Example with one decimal: "2.35" rounds away from zero to 2.4 and becomes 2400 ms; "12."
        // becomes 12000 ms and update_TextBox_Text clamps it to 10000, showing "10.0".
        var rounded = System.Math.Round(parsed, dp, MidpointRounding.AwayFromZero);
        var ms = (long)System.Math.Round(rounded * 1000.0, MidpointRounding.AwayFromZero);
        update_TextBox_Text(ms);
    }

    /// <summary>
    /// 值更改事件
    /// </summary>
    public ICommand? ValueChangeCommandV2
    {
        get
        {
            return (ICommand)GetValue(ValueChangeCommandProperty);
        }
        set
        {
            SetValue(ValueChangeCommandProperty, value);
        }
    }

    public static readonly DependencyProperty ValueChangeCommandProperty =
        DependencyProperty.Register("ValueChangeCommandV2", typeof(ICommand), typeof(NumericDoubleControl), new PropertyMetadata(null));
    /// <summary>
    /// The base call runs the registered change callbacks first, so for Value the text has already
    /// been reformatted when the checks below run.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        // Focus and hover properties change often and have no bearing on the value, so they return
        // early.
        if (e.Property.Name == "IsSelectionActive" || e.Property.Name == "IsMouseOver" || e.Property.Name == "IsKeyboardFocusWithin")
        {
            return;
        }
        if (e.Property == ValueProperty)
        {
            //不为null  当值改变时
            if (e.NewValue == null || e.NewValue == e.OldValue)
            {
                return;
            }

            double value;
            if (!double.TryParse(e.NewValue.ToString(), out value))
            {
                return;
            }

            // Out-of-range values are written back clamped, e.g. 12000 under a 10000 maximum
            // becomes 10000, which raises a further Value change.
            if (value > MaxValue)
            {
                value = MaxValue;
                Value = (long)value;
            }
            else if (value < MinValue)
            {
                value = MinValue;
                Value = (long)value;
            }
        };
        if (e.Property == MinValueProperty || e.Property == MaxValueProperty)
        {
            //不为null  当最大最小值改变后
            if (e.NewValue == null || e.NewValue == e.OldValue)
            {
                return;
            }

            double value;
            if (!double.TryParse(e.NewValue.ToString(), out value))
            {
                return;
            }

            // After either bound moves, MinValue is pulled down to MaxValue if needed and Value is
            // then clamped between them, e.g. MaxValue lowered to 3000 turns a Value of 5000 into
            // 3000.
            if (MinValue > MaxValue)
            {
                MinValue = MaxValue;
            }
            if (Value < MinValue)
            {
                Value = MinValue;
            }
            if (Value > MaxValue)
            {
                Value = MaxValue;
            }
        };
    }
}
