/*
 * Edits a duration as separate hour, minute and second values and keeps them in step with a
 * TimeSpan and with a numeric Value string in milliseconds or seconds. OnPropertyChanged is the
 * hub for this. A change to Hour, Minute or Second is clamped by the matching Process method and
 * folded into TimeSpan by SetTimeSpanValue, a TimeSpan change is rewritten into Value, and a
 * parsed Value is split back into TimeSpan and the three parts. Writes are guarded by inequality
 * checks so the nested property notifications they raise settle instead of looping. The template's
 * three text boxes and two arrow buttons feed activeSegment, which the UpDownTime command uses to
 * pick the part to step, while the mouse wheel steps whichever box holds keyboard focus; both wrap
 * within the bounds from the Get...WheelBounds methods.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;


namespace Brireria.UI.Common.Component.Controls;

/// <summary>
/// 时间选择器
/// </summary>
public class TimeSpanPicker : Control
{
    /// <summary>
    /// Identifies which of the three parts the arrow command changes.
    /// </summary>
    private enum TimeSegment
    {
        Hour,
        Minute,
        Second
    }

    /// <summary>
    /// Replaced in OnApplyTemplate by the template part of the same name, which leaves it null when
    /// the template has no such TextBox.
    /// </summary>
    private TextBox hourTbx = new();

    private TextBox minTbx = new();

    private TextBox secTbx = new();

    /// <summary>
    /// Segment stepped by UpDownTime. It starts as Second, is set from InitFocus once the template
    /// is applied, follows clicks and focus within the boxes, and returns to Second when keyboard
    /// focus leaves the control.
    /// </summary>
    private TimeSegment activeSegment = TimeSegment.Second;

    /// <summary>
    /// 脚标，比如 ms
    /// </summary>
    public static readonly DependencyProperty UnitTextProperty =
        DependencyProperty.Register("UnitText", typeof(string), typeof(TimeSpanPicker), new PropertyMetadata(null));

    public string UnitText
    {
        get => (string)GetValue(UnitTextProperty);
        set { SetValue(UnitTextProperty, value); }
    }

    /// <summary>
    /// 是否只读
    /// </summary>
    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TimeSpanPicker), new PropertyMetadata(false));


    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    /// <summary>
    /// 时间段，最大时间 23:59:59
    /// </summary>
    public static readonly DependencyProperty TimeSpanProperty =
        DependencyProperty.Register("TimeSpan", typeof(TimeSpan), typeof(TimeSpanPicker),
            new PropertyMetadata(new TimeSpan(0, 0, 1), TimeSpanvalueChangedCallback));

    /// <summary>
    /// Defaults to one second. SetTimeSpanValue keeps the values it writes between MinTimeSpan and
    /// MaxTimeSpan, and every change is rewritten into Value in OnPropertyChanged.
    /// </summary>
    public TimeSpan TimeSpan
    {
        get => (TimeSpan)GetValue(TimeSpanProperty);
        set => SetValue(TimeSpanProperty, value);
    }

    private static void TimeSpanvalueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// 控件最大时间
    /// </summary>
    public static readonly DependencyProperty MaxTimeSpanProperty =
        DependencyProperty.Register("MaxTimeSpan", typeof(TimeSpan), typeof(TimeSpanPicker),  new PropertyMetadata(new TimeSpan(23, 59, 59)));

    /// <summary>
    /// Its Hours, Minutes and Seconds components bound each part separately in the Process and
    /// wheel-bound methods, and the whole span caps the total. A zero span makes the per-part caps
    /// fall back to MaxHourValue and 59.
    /// </summary>
    public TimeSpan MaxTimeSpan
    {
        get => (TimeSpan)GetValue(MaxTimeSpanProperty);
        set => SetValue(MaxTimeSpanProperty, value);
    }

    /// <summary>
    /// 控件最小时间
    /// </summary>
    public static readonly DependencyProperty MinTimeSpanProperty =
        DependencyProperty.Register("MinTimeSpan", typeof(TimeSpan), typeof(TimeSpanPicker), new PropertyMetadata(new TimeSpan(0, 0, 1)));

    /// <summary>
    /// Its components give per-part floors in the Process and wheel-bound methods, and
    /// SetTimeSpanValue uses the whole span as the lower limit of the total. A zero span means no
    /// per-part floor.
    /// </summary>
    public TimeSpan MinTimeSpan
    {
        get => (TimeSpan)GetValue(MinTimeSpanProperty);
        set => SetValue(MinTimeSpanProperty, value);
    }

    /// <summary>
    /// 时间单位，ms 毫秒，s 秒，默认 ms
    /// </summary>
    public static readonly DependencyProperty ValueUnitProperty =
        DependencyProperty.Register("ValueUnit", typeof(string), typeof(TimeSpanPicker), new FrameworkPropertyMetadata("ms", ValueChangedCallback));

    /// <summary>
    /// Only the exact string "ms" selects milliseconds. Any other value, null included, makes Value
    /// count whole seconds.
    /// </summary>
    public string ValueUnit
    {
        get => (string)GetValue(ValueUnitProperty);
        set => SetValue(ValueUnitProperty, value);
    }

    /// <summary>
    /// 时间数值，默认单位 ms
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(string), typeof(TimeSpanPicker), new FrameworkPropertyMetadata("0", ValueChangedCallback));


    /// <summary>
    /// Read back with int.TryParse, so text it rejects, such as "1.5", changes none of the other
    /// properties.
    /// </summary>
    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// 数值改变事件
    /// </summary>
    public static readonly DependencyProperty ValueChangedCommandProperty =
        DependencyProperty.Register("ValueChangedCommand", typeof(ICommand), typeof(TimeSpanPicker));

    public ICommand ValueChangedCommand
    {
        get => (ICommand)GetValue(ValueChangedCommandProperty);
        set => SetValue(ValueChangedCommandProperty, value);
    }

    /// <summary>
    /// 最大小时
    /// </summary>
    public static readonly DependencyProperty MaxHourValueProperty =
        DependencyProperty.Register("MaxHourValue", typeof(int), typeof(TimeSpanPicker), new PropertyMetadata(595));

    /// <summary>
    /// Upper limit for Hour. It is combined with MaxTimeSpan's Hours component by taking the
    /// smaller of the two.
    /// </summary>
    public int MaxHourValue
    {
        get => (int)GetValue(MaxHourValueProperty);
        set => SetValue(MaxHourValueProperty, value);
    }

    /// <summary>
    /// 小时
    /// </summary>
    public static readonly DependencyProperty HourProperty =
        DependencyProperty.Register("Hour", typeof(int), typeof(TimeSpanPicker), new PropertyMetadata(0));

    public int Hour
    {
        get => (int)GetValue(HourProperty);
        set => SetValue(HourProperty, value);
    }

    /// <summary>
    /// 分钟
    /// </summary>
    public static readonly DependencyProperty MinuteProperty =
        DependencyProperty.Register("Minute", typeof(int), typeof(TimeSpanPicker), new PropertyMetadata(0));

    public int Minute
    {
        get => (int)GetValue(MinuteProperty);
        set => SetValue(MinuteProperty, value);
    }


    /// <summary>
    /// Clamps a requested hour between floor and cap, then checks the whole time with the current
    /// Minute and Second against MaxTimeSpan, falling back to MaxTimeSpan.Hours if it is exceeded.
    /// With the default bounds, a request of 30 is clamped to min(23, 595) = 23, and 23:M:S never
    /// exceeds 23:59:59, so 23 is returned.
    /// </summary>
    private int ProcessHourValue(int hour)
    {
        int maxHour = MaxTimeSpan != TimeSpan.Zero ? Math.Min(MaxTimeSpan.Hours, MaxHourValue) : MaxHourValue;
        int minHour = MinTimeSpan != TimeSpan.Zero ? Math.Max(MinTimeSpan.Hours, 0) : 0;
        // Raising the cap to the floor keeps the clamp well defined when MinTimeSpan's hours
        // exceed the cap; the floor then wins.
        maxHour = Math.Max(maxHour, minHour);
        int newHour = Math.Min(Math.Max(hour, minHour), maxHour);
        if (new TimeSpan(newHour, Minute, Second) > MaxTimeSpan)
        {
            return MaxTimeSpan.Hours;
        }

        return newHour;
    }

    /// <summary>
    /// This follows the same clamp-then-check rule as the hour. The minute floor comes from the
    /// Minutes component of MinTimeSpan only while Hour is not above its hour; the total time check applies the maximum.
    /// </summary>
    private int ProcessMinuteValue(int minute)
    {
        int maxMin = 59;
        int minMin = MinTimeSpan != TimeSpan.Zero && Hour <= MinTimeSpan.Hours ? Math.Max(MinTimeSpan.Minutes, 0) : 0;
        maxMin = Math.Max(maxMin, minMin);
        int newMin = Math.Min(Math.Max(minute, minMin), maxMin);
        if (new TimeSpan(Hour, newMin, Second) > MaxTimeSpan)
        {
            return MaxTimeSpan.Minutes;
        }

        return newMin;
    }

    /// <summary>
    /// Clamps seconds the same way, but the floor from MinTimeSpan counts only at 0 hours 0
    /// minutes. With the default MinTimeSpan of one second, Hour 0, Minute 0 and a request of 0
    /// give 1, while at Minute 1 the same request gives 0.
    /// </summary>
    private int ProcessSecondValue(int second)
    {
        int maxSec = 59;
        int minSec = 0;

        // 如果小时和分钟都不是 0（意味着已经超出最小值），把秒的底线设为 0
        if (Hour != 0 || Minute != 0)
        {
            minSec = 0;
        }
        else
        {
            // 如果小时和分钟都为 0，底线就是 MinTimeSpan 的秒数
            minSec = MinTimeSpan != TimeSpan.Zero ? Math.Max(MinTimeSpan.Seconds, 0) : 0;
        }

        maxSec = Math.Max(maxSec, minSec);

        int newSec = Math.Min(Math.Max(second, minSec), maxSec);
        // The total check uses the current Hour and Minute. At 23:59 with a MaxTimeSpan of
        // 23:59:30, a request of 45 returns 30.
        if (new TimeSpan(Hour, Minute, newSec) > MaxTimeSpan)
        {
            return MaxTimeSpan.Seconds;
        }

        return newSec;
    }

    /// <summary>
    /// 秒
    /// </summary>
    public static readonly DependencyProperty SecondProperty =
        DependencyProperty.Register("Second", typeof(int), typeof(TimeSpanPicker), new PropertyMetadata(0));

    public int Second
    {
        get => (int)GetValue(SecondProperty);
        set => SetValue(SecondProperty, value);
    }

    /// <summary>
    /// 控件加载后，初始聚焦的位置 S秒 M分 H时
    /// </summary>
    public static readonly DependencyProperty InitFocusProperty =
        DependencyProperty.Register("InitFocus", typeof(string), typeof(TimeSpanPicker), new PropertyMetadata("S"));

    public string InitFocus
    {
        get => (string)GetValue(InitFocusProperty);
        set => SetValue(InitFocusProperty, value);
    }

    /// <summary>
    /// Points the default style lookup at this type, so a theme style keyed by TimeSpanPicker
    /// supplies the template.
    /// </summary>
    static TimeSpanPicker()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeSpanPicker), new FrameworkPropertyMetadata(typeof(TimeSpanPicker)));
    }


    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // The as casts leave a field null when the template lacks that part or it has another
        // type.
        hourTbx = GetTemplateChild("hourTbx") as TextBox;
        minTbx = GetTemplateChild("minTbx") as TextBox;
        secTbx = GetTemplateChild("secTbx") as TextBox;
        buttonUp = GetTemplateChild("PART_ButtonUp") as Button;
        buttonDown = GetTemplateChild("PART_ButtonDown") as Button;
        // Without all three boxes no handlers are attached and InitFocus is not read.
        // activeSegment then stays Second and the wheel handler declines every event.
        if (hourTbx is null || minTbx is null || secTbx is null)
        {
            return;
        }

        // Both focus and mouse-down update activeSegment. The preview keyboard-focus handler runs
        // first and decides whether the GotFocus that follows may change it.
        hourTbx.GotFocus += TextBox_GotFocus;
        minTbx.GotFocus += TextBox_GotFocus;
        secTbx.GotFocus += TextBox_GotFocus;
        hourTbx.PreviewGotKeyboardFocus += TextBox_PreviewGotKeyboardFocus;
        minTbx.PreviewGotKeyboardFocus += TextBox_PreviewGotKeyboardFocus;
        secTbx.PreviewGotKeyboardFocus += TextBox_PreviewGotKeyboardFocus;
        hourTbx.PreviewMouseDown += TextBox_PreviewMouseDown;
        minTbx.PreviewMouseDown += TextBox_PreviewMouseDown;
        secTbx.PreviewMouseDown += TextBox_PreviewMouseDown;

        // Only "S", "M" and "H" are recognised; anything else, null included, selects seconds.
        activeSegment = InitFocus switch
        {
            "S" => TimeSegment.Second,
            "M" => TimeSegment.Minute,
            "H" => TimeSegment.Hour,
            _ => TimeSegment.Second
        };
    }

    /// <summary>
    /// Records the box that received focus as the active segment. It skips this while
    /// isArrowAdjustingSegment is set, meaning the pointer was over an arrow button when focus
    /// arrived, so the segment the arrow is about to step is kept.
    /// </summary>
    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
        if (isArrowAdjustingSegment)
        {
            return;
        }

        if (sender is not null and TextBox tb)
        {
            if (tb == hourTbx)
            {
                activeSegment = TimeSegment.Hour;
            }
            else if (tb == minTbx)
            {
                activeSegment = TimeSegment.Minute;
            }
            else if (tb == secTbx)
            {
                activeSegment = TimeSegment.Second;
            }
        }
    }

    /// <summary>
    /// Set in the preview focus handler while the pointer is over an arrow button. Cleared after
    /// each arrow command and when focus leaves the control.
    /// </summary>
    private bool isArrowAdjustingSegment = false;

    private void TextBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (IsArrowButtonMouseOver())
        {
            isArrowAdjustingSegment = true;
        }
        else
        {
            isArrowAdjustingSegment = false;
        }
    }

    /// <summary>
    /// A mouse press selects the segment directly, without the arrow-flag check. Clicking a box
    /// therefore makes it active even when that box already holds focus and no GotFocus follows.
    /// </summary>
    private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not TextBox tb)
        {
            return;
        }

        if (tb == hourTbx)
        {
            activeSegment = TimeSegment.Hour;
        }
        else if (tb == minTbx)
        {
            activeSegment = TimeSegment.Minute;
        }
        else if (tb == secTbx)
        {
            activeSegment = TimeSegment.Second;
        }
    }

    /// <summary>
    /// Leaving the control resets the segment to Second, not to InitFocus, and clears the arrow
    /// flag.
    /// </summary>
    protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnIsKeyboardFocusWithinChanged(e);
        if (e.NewValue is bool b && !b)
        {
            activeSegment = TimeSegment.Second;
            isArrowAdjustingSegment = false;
        }
    }

    private Button buttonUp;
    private Button buttonDown;
    private bool IsArrowButtonMouseOver()
    {
        // Either button may be missing from the template; a null button counts as not hovered.
        return (buttonUp != null && buttonUp.IsMouseOver) || (buttonDown != null && buttonDown.IsMouseOver);
    }

    /// <summary>
    /// Each branch reads the current Hour, Minute and Second, and the setters it calls re-enter
    /// this method. The compare-before-assign checks are what end that recursion.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        // These often-changing UI-state properties are skipped by name before the comparisons
        // below.
        if (e.Property.Name == "IsSelectionActive" || e.Property.Name == "IsMouseOver" || e.Property.Name == "IsKeyboardFocusWithin")
        {
            return;
        }

        if (e.Property == HourProperty)
        {
            if (e.NewValue is null || e.NewValue == e.OldValue)
            {
                return;
            }

            // The clamped value is written back only when it differs. The nested Hour change this
            // raises sees an already clamped value.
            int newHour = ProcessHourValue((int)e.NewValue);
            if (Hour != newHour)
            {
                Hour = newHour;
            }

            // TimeSpan is rebuilt after the write so that it uses the clamped hour.
            SetTimeSpanValue(Hour, Minute, Second);
        }
        else if (e.Property == MinuteProperty)
        {
            if (e.NewValue is null || e.NewValue == e.OldValue)
            {
                return;
            }

            int newMin = ProcessMinuteValue((int)e.NewValue);
            if (Minute != newMin)
            {
                Minute = newMin;
            }

            SetTimeSpanValue(Hour, Minute, Second);
        }
        else if (e.Property == SecondProperty)
        {
            if (e.NewValue is null || e.NewValue == e.OldValue)
            {
                return;
            }

            int newSec = ProcessSecondValue((int)e.NewValue);
            if (Second != newSec)
            {
                Second = newSec;
            }

            SetTimeSpanValue(Hour, Minute, Second);
        }
        else if (e.Property == TimeSpanProperty)
        {
            // For example, 1:02:03 becomes "3723000" with the ms unit and "3723" otherwise.
            // Assigning Value then re-enters the Value branch, which finds the same total and
            // changes nothing.
            if (e.NewValue is not null && e.NewValue != e.OldValue)
            {
                TimeSpan newTimeSpan = (TimeSpan)e.NewValue;
                // 根据 ValueUnit 参数修改 Value 数值
                string newValue = "ms" == ValueUnit ? newTimeSpan.TotalMilliseconds.ToString() : newTimeSpan.TotalSeconds.ToString();
                if (Value != newValue)
                {
                    Value = newValue;
                }
            }
        }
        else if (e.Property == ValueProperty)
        {
            if (e.NewValue is null || e.NewValue == e.OldValue)
            {
                return;
            }

            // Non-numeric text, text beyond the int range, or text with a decimal part stops here
            // without touching the other properties.
            if (!int.TryParse(e.NewValue.ToString(), out int val))
            {
                return;
            }

            // Milliseconds may be negative, but seconds are floored at zero. For example, "90061"
            // with a seconds unit is 1 day 1:01:01, giving Hour 25, Minute 1 and Second 1, and
            // with the default bounds the Hour write is then clamped to 23.
            TimeSpan time = "ms" == ValueUnit ? new TimeSpan(0, 0, 0, 0, val) : new TimeSpan(0, 0, Math.Max(val, 0));
            // Rebuilds the span from its whole-millisecond count.
            time = new TimeSpan(0, 0, 0, 0, (int)time.TotalMilliseconds);
            // TimeSpan is set first, and its own branch rewrites Value from it. The Hour, Minute
            // and Second writes that follow may clamp and rebuild TimeSpan again.
            if ((int)TimeSpan.TotalMilliseconds != (int)time.TotalMilliseconds)
            {
                TimeSpan = time;
            }

            // Whole days are folded into the hour count because Hours alone stops at 23.
            if (Hour != time.Hours + time.Days * 24)
            {
                Hour = time.Hours + time.Days * 24;
            }

            if (Minute != time.Minutes)
            {
                Minute = time.Minutes;
            }

            if (Second != time.Seconds)
            {
                Second = time.Seconds;
            }
        }
        else if (e.Property == MaxTimeSpanProperty || e.Property == MinTimeSpanProperty)
        {
            // All three are computed from the current values before any is written. Each write
            // then runs its own clamp again through the branches above.
            int newHour = ProcessHourValue(Hour);
            int newMin = ProcessMinuteValue(Minute);
            int newSec = ProcessSecondValue(Second);

            if (Hour != newHour || Minute != newMin || Second != newSec)
            {
                Hour = newHour;
                Minute = newMin;
                Second = newSec;
                SetTimeSpanValue(Hour, Minute, Second);
            }
        }
    }

    /// <summary>
    /// A total outside the range is replaced by the bound it crossed. TimeSpan is written only when
    /// the whole milliseconds differ, which stops the write-back loop through Value.
    /// </summary>
    private void SetTimeSpanValue(int hour, int min, int sec)
    {
        TimeSpan newTimeSpan = new TimeSpan(hour, min, sec);
        if (MinTimeSpan > newTimeSpan || newTimeSpan > MaxTimeSpan)
        {
            newTimeSpan = newTimeSpan > MaxTimeSpan ? MaxTimeSpan : MinTimeSpan;
        }

        if ((int)TimeSpan.TotalMilliseconds != (int)newTimeSpan.TotalMilliseconds)
        {
            TimeSpan = newTimeSpan;
        }
    }

    /// <summary>
    /// Each read builds a new command that can always execute. Its parameter is expected to be the
    /// string "Up" or "Down".
    /// </summary>
    public ICommand UpDownTime
    {
        get
        {
            return new DelegateCommand<object>(OnUpDownTime, arg => true);
        }
    }

    /// <summary>
    /// Steps the active segment by one with wrap-around, so Down on minute 0 with default bounds
    /// gives 59; the assignment then passes through the clamping in OnPropertyChanged. A null or
    /// unrecognised string only clears the arrow flag, and a parameter that is not a string makes
    /// the cast throw.
    /// </summary>
    private void OnUpDownTime(object obj)
    {
        if (obj is null)
        {
            isArrowAdjustingSegment = false;
            return;
        }

        string button = (string)obj;

        if (button != "Up" && button != "Down")
        {
            isArrowAdjustingSegment = false;
            return;
        }

        int delta = button == "Up" ? 1 : -1;

        switch (activeSegment)
        {
            case TimeSegment.Hour:
                GetHourWheelBounds(out int hourMin, out int hourMax);
                Hour = ApplyWrapDelta(Hour, delta, hourMin, hourMax);
                break;
            case TimeSegment.Minute:
                GetMinuteWheelBounds(out int minuteMin, out int minuteMax);
                Minute = ApplyWrapDelta(Minute, delta, minuteMin, minuteMax);
                break;
            default:
                GetSecondWheelBounds(out int secondMin, out int secondMax);
                Second = ApplyWrapDelta(Second, delta, secondMin, secondMax);
                break;
        }

        // Clearing the flag ends the arrow interaction, so later focus changes update the segment
        // again.
        isArrowAdjustingSegment = false;
    }

    /// <summary>
    /// A handled wheel event skips the base handler.
    /// </summary>
    protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
    {
        if (TryHandleSegmentMouseWheel(e))
        {
            return;
        }

        base.OnPreviewMouseWheel(e);
    }

    /// <summary>
    /// 在隧道阶段根据 <see cref="Keyboard.FocusedElement"/> 判断当前聚焦的时、分、秒输入框，并按滚轮方向循环调整对应数值。
    /// </summary>
    private bool TryHandleSegmentMouseWheel(MouseWheelEventArgs e)
    {
        // Declines when the control cannot be edited, the wheel did not move, or a template box is
        // missing. A declined event goes on to the base handler.
        if (!IsEnabled || IsReadOnly || e.Delta == 0 || hourTbx is null || minTbx is null || secTbx is null)
        {
            return false;
        }

        if (!IsMouseOver)
        {
            return false;
        }

        if (Keyboard.FocusedElement is not TextBox focused)
        {
            return false;
        }

        if (focused != hourTbx && focused != minTbx && focused != secTbx)
        {
            return false;
        }

        // 一格一步；Delta 为 240 时为两步
        int absOneClickUnits = Math.Max(1, Math.Abs(e.Delta / 120));
        // The sign gives the direction and at least one step is taken. A partial notch of 60 still
        // moves by 1, and -360 moves down by 3.
        int delta = Math.Sign(e.Delta) * absOneClickUnits;

        if (focused == hourTbx)
        {
            GetHourWheelBounds(out int hourMin, out int hourMax);
            Hour = ApplyWrapDelta(Hour, delta, hourMin, hourMax);
        }
        else if (focused == minTbx)
        {
            GetMinuteWheelBounds(out int minuteMin, out int minuteMax);
            Minute = ApplyWrapDelta(Minute, delta, minuteMin, minuteMax);
        }
        else if (focused == secTbx)
        {
            GetSecondWheelBounds(out int secondMin, out int secondMax);
            Second = ApplyWrapDelta(Second, delta, secondMin, secondMax);
        }
        else
        {
            return false;
        }

        // Marking the event handled stops it before it reaches the focused box or bubbles to an
        // enclosing scroll viewer.
        e.Handled = true;
        return true;
    }

    /// <summary>
    /// Maps the value into min..max with wrap-around; the second modulo turns a negative remainder
    /// positive. With min 0 and max 59, 59 + 1 gives 60 % 60 = 0, and 0 - 1 gives (-1 % 60 + 60) %
    /// 60 = 59. If min exceeds max, the value is returned unchanged.
    /// </summary>
    private static int ApplyWrapDelta(int value, int delta, int min, int max)
    {
        if (min > max)
        {
            return value;
        }

        int range = max - min + 1;
        return min + ((value - min + delta) % range + range) % range;
    }

    /// <summary>
    /// Uses the same cap and floor as ProcessHourValue, with the cap raised to the floor when it is
    /// lower.
    /// </summary>
    private void GetHourWheelBounds(out int min, out int max)
    {
        max = MaxTimeSpan != TimeSpan.Zero ? Math.Min(MaxTimeSpan.Hours, MaxHourValue) : MaxHourValue;
        min = MinTimeSpan != TimeSpan.Zero ? Math.Max(MinTimeSpan.Hours, 0) : 0;
        if (max < min)
        {
            max = min;
        }
    }

    /// <summary>
    /// Bounds come from the Minutes components alone, whatever the current hour. The default bounds
    /// give 0 to 59.
    /// </summary>
    private void GetMinuteWheelBounds(out int min, out int max)
    {
        max = MaxTimeSpan != TimeSpan.Zero ? Math.Min(MaxTimeSpan.Minutes, 59) : 59;
        min = MinTimeSpan != TimeSpan.Zero ? Math.Max(MinTimeSpan.Minutes, 0) : 0;
        if (max < min)
        {
            max = min;
        }
    }

    /// <summary>
    /// With the default bounds at 0 hours 0 minutes the range is 1 to 59, so stepping down from 1
    /// wraps to 59; at any other time it is 0 to 59.
    /// </summary>
    private void GetSecondWheelBounds(out int min, out int max)
    {
        max = MaxTimeSpan != TimeSpan.Zero ? Math.Min(MaxTimeSpan.Seconds, 59) : 59;
        if (Hour != 0 || Minute != 0)
        {
            min = 0;
        }
        else
        {
            min = MinTimeSpan != TimeSpan.Zero ? Math.Max(MinTimeSpan.Seconds, 0) : 0;
        }

        if (max < min)
        {
            max = min;
        }
    }
}
