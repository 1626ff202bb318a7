/*
 * An integer editor built from a templated text box and up and down buttons. CoerceToRange keeps
 * Value inside MinValue..MaxValue, and a change to either bound runs that coercion again.
 * OnValueChanged copies Value into the text box. Typed text reaches Value only on LostFocus, where
 * it is parsed and then clamped by the same coercion.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Brireria.UI.Common.Component.Controls;

/// <summary>
/// 整数输入控件：文本框只收数字，上下按钮按 Increment 增减，数值夹在 MinValue～MaxValue 之间，失焦时写回 Value。
/// </summary>
[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
[TemplatePart(Name = "PART_ButtonUp", Type = typeof(ButtonBase))]
[TemplatePart(Name = "PART_ButtonDown", Type = typeof(ButtonBase))]
public class NumericControl : System.Windows.Controls.Control
{
    /// <summary>
    /// Null until OnApplyTemplate finds PART_TextBox; every handler checks for that.
    /// </summary>
    private TextBox? _textBox;

    /// <summary>
    /// Two-way by default, so a bound source receives the clamped value rather than the one it
    /// wrote.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(int), typeof(NumericControl),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceToRange));

    public static readonly DependencyProperty MinValueProperty =
        DependencyProperty.Register(nameof(MinValue), typeof(int), typeof(NumericControl),
            new PropertyMetadata(0, OnRangeChanged));

    public static readonly DependencyProperty MaxValueProperty =
        DependencyProperty.Register(nameof(MaxValue), typeof(int), typeof(NumericControl),
            new PropertyMetadata(100, OnRangeChanged));

    public static readonly DependencyProperty IncrementProperty =
        DependencyProperty.Register(nameof(Increment), typeof(int), typeof(NumericControl),
            new PropertyMetadata(1));

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public int MinValue
    {
        get => (int)GetValue(MinValueProperty);
        set => SetValue(MinValueProperty, value);
    }

    public int MaxValue
    {
        get => (int)GetValue(MaxValueProperty);
        set => SetValue(MaxValueProperty, value);
    }

    public int Increment
    {
        get => (int)GetValue(IncrementProperty);
        set => SetValue(IncrementProperty, value);
    }

    static NumericControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericControl), new FrameworkPropertyMetadata(typeof(NumericControl)));
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Detaches from the previous template's text box so that applying a new template leaves no
        // handlers on the old one.
        if (_textBox != null)
        {
            _textBox.PreviewTextInput -= TextBox_PreviewTextInput;
            _textBox.LostFocus -= TextBox_LostFocus;
        }

        _textBox = GetTemplateChild("PART_TextBox") as TextBox;
        if (_textBox != null)
        {
            // IME is off so composed text can't bypass the character filter.
            InputMethod.SetIsInputMethodEnabled(_textBox, false);
            _textBox.PreviewTextInput += TextBox_PreviewTextInput;
            _textBox.LostFocus += TextBox_LostFocus;
            // Seeds the text, since OnValueChanged only fires on later changes.
            _textBox.Text = Value.ToString(CultureInfo.InvariantCulture);
        }

        if (GetTemplateChild("PART_ButtonUp") is ButtonBase up)
        {
            // Goes through the Value setter, so coercion caps it: with MaxValue 100, Value 98 and
            // Increment 5, Value becomes 100.
            up.Click += (_, _) => Value += Increment;
        }

        if (GetTemplateChild("PART_ButtonDown") is ButtonBase down)
        {
            down.Click += (_, _) => Value -= Increment;
        }
    }

    private static object CoerceToRange(DependencyObject d, object baseValue)
    {
        var control = (NumericControl)d;
        var value = (int)baseValue;
        // Max is checked first. With range 0..100, 150 becomes 100 and -5 becomes 0. If MinValue
        // exceeds MaxValue, MaxValue wins.
        if (value > control.MaxValue) return control.MaxValue;
        if (value < control.MinValue) return control.MinValue;
        return value;
    }

    private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // WPF coerces the stored base value again. Value set to 80, MaxValue lowered to 50, gives
        // 50; raising MaxValue back to 100 restores 80.
        d.CoerceValue(ValueProperty);
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (NumericControl)d;
        if (control._textBox != null)
        {
            // Also runs for values changed only by coercion, keeping the text in step.
            control._textBox.Text = ((int)e.NewValue).ToString(CultureInfo.InvariantCulture);
        }
    }

    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // A minus sign is only useful when the range reaches below zero.
        foreach (var c in e.Text)
        {
            // Only characters are filtered, not their position. A misplaced minus fails the parse
            // on focus loss, and the old value comes back.
            if (!char.IsDigit(c) && !(c == '-' && MinValue < 0))
            {
                e.Handled = true;
                return;
            }
        }
    }

    /// <summary>
    /// Text that is not a number brings back the current value; a number outside the range is
    /// clamped.
    /// </summary>
    private void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        if (_textBox == null)
        {
            return;
        }

        // NumberStyles.Integer accepts surrounding whitespace and a leading sign. Empty text or
        // text like "12a" fails and leaves Value unchanged.
        if (int.TryParse(_textBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
        {
            Value = parsed;
        }

        // Always rewritten. With Value 100, typing 250 coerces back to 100, so no change event
        // fires and only this line restores "100".
        _textBox.Text = Value.ToString(CultureInfo.InvariantCulture);
    }
}
