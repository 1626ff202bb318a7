namespace Brireria.UI.Program.qt.widgets;

/// <summary>
/// Hand images sent to the analog clock preview as JSON (full paths under AnalogClock.BackgroundImgPath).
/// </summary>
public class AnalogClockHandImage
{
    public string HourHandImg { get; set; } = string.Empty;

    public string MinuteHandImg { get; set; } = string.Empty;

    public string SecondHandImg { get; set; } = string.Empty;
}

/// <summary>
/// Hour / minute marker style sent to the analog clock preview as JSON.
/// </summary>
public class AnalogClockScale
{
}
