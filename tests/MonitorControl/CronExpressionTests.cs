using Brireria.UI.MonitorControl.DataConvert;

namespace Brireria.Tests.MonitorControl;

// The timed pages (restart, screen state, input source, power, brightness) save a time point as a
// cron through CronExpressionGenerat and read it back in this order: IsOnce, IsEveryDay,
// IsWeekCheck, else IsMonthCheck (ScheduledRestartConvert/BrightConvert.CornAnalysis). The
// converters themselves use ResourceDictionaryManager (WPF), so the cron rules are tested here.
public class CronExpressionTests
{
    private static string ReadBackKind(string cron, out bool[] days)
    {
        days = [];
        if (CronExpressionGenerat.IsOnce(cron)) return "once";
        if (CronExpressionGenerat.IsEveryDay(cron)) return "daily";
        if (CronExpressionGenerat.IsWeekCheck(cron, ref days)) return "weekly";
        CronExpressionGenerat.IsMonthCheck(cron, ref days);
        return "monthly";
    }

    private static int[] Checked(bool[] days) => days.Select((on, i) => on ? i + 1 : 0).Where(d => d > 0).ToArray();

    // Arguments as ScheduledRestartConvert.UIToScreen passes them per repeat type.
    [Theory]
    [InlineData("*", "*", "?", "*", "5 30 8 * * ? *", "daily", "")]
    [InlineData("?", "*", "2,4", "*", "5 30 8 ? * 2,4 *", "weekly", "2,4")]
    [InlineData("14", "12", "?", "2026", "5 30 8 14 12 ? 2026", "once", "")]
    [InlineData("1,31", "*", "?", "*", "5 30 8 1,31 * ? *", "monthly", "1,31")]
    public void SavedTimePointReadsBackAsSameTimeAndDays(string day, string month, string week, string year, string cron, string kind, string days)
    {
        var saved = CronExpressionGenerat.GeneratCronExpression("08:30:05", day, month, week, year);

        Assert.Equal(cron, saved);
        Assert.Equal(new TimeSpan(8, 30, 5), CronExpressionGenerat.GetGetTimeSpan(saved));
        Assert.Equal("08:30:05", CronExpressionGenerat.GetTimeString(saved));
        Assert.Equal(kind, ReadBackKind(saved, out var read));
        Assert.Equal(days, string.Join(",", Checked(read)));
    }

    // Weekday fields a terminal may hold: all days, a range, a six-field cron without year, and
    // day names.
    [Theory]
    [InlineData("0 0 3 ? * * *", "1,2,3,4,5,6,7")]
    [InlineData("0 0 3 ? * 2-6 *", "2,3,4,5,6")]
    [InlineData("0 30 2 ? * 1,7", "1,7")]
    [InlineData("0 0 3 ? * MON-WED *", "2,3,4")]
    [InlineData("0 0 3 ? * MON,WED *", "2,4")]
    public void TerminalWeekdayFieldsReadBackAsWeekly(string cron, string days)
    {
        Assert.Equal("weekly", ReadBackKind(cron, out var read));
        Assert.Equal(days, string.Join(",", Checked(read)));
    }

    [Theory]
    [InlineData("")]
    [InlineData("24:00:00")]
    public void BadTimeFallsBackToMidnightDaily(string time)
    {
        Assert.Equal("0 0 0 * * ? *", CronExpressionGenerat.GeneratCronExpression(time, "?", "*", "2", "*"));
    }
}
