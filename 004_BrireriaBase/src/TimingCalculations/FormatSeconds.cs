namespace Base.TimingCalculations.Windows
{
    /// <summary>
    /// 秒数格式化为时长文本
    /// </summary>
    public static class FormatSeconds
    {
        /// <summary>
        /// 不足一小时为 "mm:ss"，否则为 "hh:mm:ss"；负数按 0 处理。
        /// </summary>
        public static string FormatSecondsConvert(long seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }
            long hours = seconds / 3600;
            long minutes = seconds % 3600 / 60;
            long secs = seconds % 60;
            // Hours are not capped. For example, 90061 s gives "25:01:01" and 59 s gives "00:59".
            return hours > 0 ? $"{hours:00}:{minutes:00}:{secs:00}" : $"{minutes:00}:{secs:00}";
        }
    }
}
