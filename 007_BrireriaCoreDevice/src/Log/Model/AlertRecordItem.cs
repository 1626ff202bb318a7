/*
 * Holds one alert log record as read from JSON through the Newtonsoft property names, plus
 * JSON-ignored display properties for data binding. TypeDisplayText looks up localized text for
 * Type each time it is read. AlarmRecoverTimeDisplayText formats AlarmRecoverTime into the
 * record's IANA zone with NodaTime, and falls back to UTC wall-clock text. ContentDisplayText is
 * computed once by AlertRecordDisplayHelper and cached together with the parse-error flag. After a
 * language switch, InvalidateLocalizedDisplay clears that cache, recomputes it and raises
 * PropertyChanged so bindings read the new text.
 */
using NodaTime;
using NodaTime.TimeZones;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 日志告警项数据
    /// </summary>
    public class AlertRecordItem : INotifyPropertyChanged
    {
        /// <summary>
        /// 记录时间：服务端记录数据库时生成的时间戳
        /// 注意：这是数据入库时间，非实际告警发生时间
        /// 实际告警时间请使用 AlarmRecoverTime 字段（字段名为"报警回复时间"但实际存储上报的实际告警时间）
        /// </summary>
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        /// <summary>
        /// 时区 ID（IANA 时区标识，如 Asia/Shanghai、America/New_York）
        /// 用于转换 AlarmRecoverTime 到对应时区的本地时间展示
        /// </summary>
        [JsonProperty("timezone")]
        public string? Timezone { get; set; }

        /// <summary>
        /// 设备当前本地时间字符串（格式：yyyy-MM-dd HH:mm:ss）
        /// </summary>
        [JsonProperty("currentTime")]
        public string? CurrentTime { get; set; }

        /// <summary>
        /// 日志类别：1-表示设备，2-表示节目
        /// </summary>
        [JsonProperty("type")]
        public int Type { get; set; }

        /// <summary>
        /// 日志类别（用于数据绑定的展示文本属性）
        /// </summary>
        [JsonIgnore]
        public string? TypeDisplayText => Type switch
        {
            1 => ResourceDictionaryManager.GetResource("Device_DeviceError", "设备告警"),
            2 => ResourceDictionaryManager.GetResource("Device_ProgramError", "节目告警"),
            _ => string.Empty
        };

        /// <summary>
        /// 日志操作类型
        /// </summary>
        [JsonProperty("action")]
        public int Action { get; set; }

        /// <summary>
        /// 日志操作子类型：当type为1，设备告警时
        /// - 设备断电=1，设备电压低于12.5V=5，恢复=0
        /// - 设备断电时间=7，设备电压低于12.5V时间=8
        /// - 整机温度过高超1.5个小时=11，整机温度过低超5分钟=12
        /// - 整机温度过高时间=23，整机温度过低时间=24
        /// - 系统CPU使用率过高超1.5小时=25，恢复时间=26
        /// - 系统RAM使用率过高超1.5小时=27，恢复时间=28
        /// - 存储空间不足超30分钟=29，恢复时间=30,清除时间=31
        /// </summary>
        [JsonProperty("detail")]
        public int Detail { get; set; }

        /// <summary>
        /// 日志类型的值：左边2字节为值类型，0x00代表数值类型，0x01代表字符类型；右边2字节为值，类型为int32_t
        /// </summary>
        [JsonProperty("value")]
        public string? Value { get; set; }

        /// <summary>
        /// 报警回复时间：【云边特殊逻辑】为设备数据报错时间
        /// - 对于设备告警日志(type=1)：表示告警恢复时间
        /// - 对于节目告警日志(type=2)：表示节目运行失败的时间
        /// - 若为0或null：表示发生但未恢复
        /// </summary>
        [JsonProperty("alarmRecoverTime")]
        public long? AlarmRecoverTime { get; set; }

        /// <summary>
        /// 告警标识
        /// </summary>
        [JsonProperty("alarmKey")]
        public string? AlarmKey { get; set; }

        /// <summary>
        /// 日志记录唯一标识（UUID 字符串）
        /// </summary>
        [JsonProperty("recordUuid")]
        public string? RecordUuid { get; set; }

        /// <summary>
        /// 云端上报状态
        /// </summary>
        [JsonProperty("cloudReportState")]
        public int CloudReportState { get; set; }

        /// <summary>
        /// 扩展字段（JSON 字符串）
        /// </summary>
        [JsonProperty("extJson")]
        public string? ExtJson { get; set; }

        /// <summary>
        /// 日志来源
        /// </summary>
        [JsonProperty("commandSource")]
        public int? CommandSource { get; set; }

        /// <summary>
        /// 告警RecoverTime时间：按指定时区格式化为 yyyy-MM-dd HH:mm:ss 的字符串
        /// 用于界面展示时直接转换为指定时区用户可读的日期时间字符串
        /// </summary>
        [JsonIgnore]
        public string AlarmRecoverTimeDisplayText
        {
            // Recomputed on every read, unlike ContentDisplayText, so a changed Timezone or
            // AlarmRecoverTime shows up without any invalidation.
            get
            {
                // Both null and 0 mean the alarm has not recovered, so the placeholder "--" is
                // shown instead of the 1970 epoch.
                if (AlarmRecoverTime == null || AlarmRecoverTime == 0)
                    return "--";

                // Any exception from the conversion is logged here rather than thrown into the
                // binding, and the UTC text is returned instead.
                try
                {
                    // A null Timezone becomes an empty string, which sends the conversion down its
                    // UTC branch.
                    return ConvertTimestampToTimezoneDateTime(AlarmRecoverTime.Value, Timezone ?? string.Empty);
                }
                catch (Exception ex)
                {
                    // 异常时返回默认格式
                    NLogHelper.LogError(LogModuleType.DEVICE,
                        $"AlarmRecoverTimeDisplayText: 时区转换失败 - Timezone: {Timezone}, Timestamp: {AlarmRecoverTime.Value}",
                        ex);
                    // FromUnixTimeMilliseconds gives an offset of zero, so .DateTime is the UTC
                    // wall-clock time and not the machine's local time.
                    return DateTimeOffset.FromUnixTimeMilliseconds(AlarmRecoverTime.Value).DateTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
        }

        /// <summary>
        /// 将13位毫秒时间戳转换为指定时区的时间
        /// </summary>
        public static string ConvertTimestampToTimezoneDateTime(long timestamp, string timezoneId)
        {
            // With no zone id the result is UTC wall-clock text. For the same timestamp,
            // "Asia/Shanghai" (UTC+8) would read 8 hours later.
            if (string.IsNullOrEmpty(timezoneId))
            {
                // 没有时区信息，默认返回UTC时间
                return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).DateTime.ToString("yyyy-MM-dd HH:mm:ss");
            }

            // Only an unknown zone id is caught here. Any other exception propagates to the
            // caller, and AlarmRecoverTimeDisplayText catches and logs those.
            try
            {
                // 1. 13位毫秒时间戳 -> Instant（UTC时间点）
                var instant = Instant.FromUnixTimeMilliseconds(timestamp);

                // 2. 创建时区
                var zone = DateTimeZoneProviders.Tzdb[timezoneId];
                // Guards a null zone with the same UTC fallback used for an empty id.
                if (zone == null)
                    return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).DateTime.ToString("yyyy-MM-dd HH:mm:ss");

                // 3. Instant -> ZonedDateTime（指定时区的时间）
                var zonedDateTime = instant.InZone(zone);

                // 4. ZonedDateTime -> DateTime，直接返回指定时区时间，不带时区后缀
                return zonedDateTime.ToDateTimeUnspecified().ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (DateTimeZoneNotFoundException)
            {
                // An id that is not in the TZDB source falls back to UTC text rather than failing.
                return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).DateTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// 告警来源显示文本（用于数据绑定）
        /// 注意：该方法依赖 AlertRecordDisplayHelper 及资源字典，
        /// 在资源未初始化 / 测试环境中调用可能抛异常，调用方应进行合理保护。
        /// </summary>
        [JsonIgnore]
        public string SourceDisplayText => AlertRecordDisplayHelper.GetSourceDisplayText(this);

        /// <summary>
        /// Cache for ContentDisplayText. It is filled on the first read and cleared only by
        /// InvalidateLocalizedDisplay.
        /// </summary>
        private string _contentDisplayText = string.Empty;

        /// <summary>
        /// 告警内容显示文本（用于数据绑定）
        /// 注意：该方法依赖 AlertRecordDisplayHelper 及资源字典，
        /// 在资源未初始化 / 测试环境中调用可能抛异常，调用方应进行合理保护。
        /// </summary>
        [JsonIgnore]
        public string ContentDisplayText
        {
            // The helper is called at most once between invalidations, so repeated binding reads
            // reuse the stored text.
            get
            {
                // The flag, not an empty _contentDisplayText, decides whether to recompute. An
                // empty result is therefore cached too.
                if (!_contentTextInitialized)
                {
                    // One helper call yields both the text and whether parsing failed, which keeps
                    // the two cached values consistent.
                    var (text, isError) = AlertRecordDisplayHelper.GetContentDisplayTextWithParseError(this);
                    _contentDisplayText = text;
                    // IsParseError reads only this field, so it stays false until
                    // ContentDisplayText has been read at least once.
                    _isParseError = isError;
                    // Set after both values are stored, so later reads return the cache.
                    _contentTextInitialized = true;
                }
                // Always the cached value, either just computed or from an earlier read.
                return _contentDisplayText;
            }
        }

        /// <summary>
        /// 告警内容是否解析异常（用于数据绑定时添加错误标记）
        /// </summary>
        [JsonIgnore]
        public bool IsParseError => _isParseError;

        // 记录 ContentDisplayText 是否已被初始化过
        private bool _contentTextInitialized = false;
        /// <summary>
        /// Filled only as a side effect of computing ContentDisplayText.
        /// </summary>
        private bool _isParseError = false;

        /// <summary>
        /// 切换语言后手动刷新本地化文本
        /// 先重置 _contentTextInitialized，再预取 ContentDisplayText 确保文案取本地化后的真实资源
        /// </summary>
        public void InvalidateLocalizedDisplay() //用于快速语言切换
        {
            // 重置缓存标志
            _contentDisplayText = string.Empty;
            // Reset along with the text so a stale error mark is not shown for recomputed content.
            _isParseError = false;
            // Clearing the flag makes the following read call the helper again, using whatever
            // language resources are now loaded.
            _contentTextInitialized = false;

            // 预取，确保资源文件已加载新语言后再触发通知
            _ = ContentDisplayText;

            // 通知 WPF 数据绑定刷新文本
            RaisePropertyChanged(nameof(TypeDisplayText));
            // Type itself has not changed. Raising it makes bindings that depend on Type
            // re-evaluate against the new language.
            RaisePropertyChanged(nameof(Type));
            // Bindings on AlarmRecoverTime re-evaluate although the value is unchanged.
            RaisePropertyChanged(nameof(AlarmRecoverTime));
            // Raised after the prefetch, so handlers reading ContentDisplayText get the already
            // recomputed text.
            RaisePropertyChanged(nameof(ContentDisplayText));
            // The flag was set again by the prefetch, so listeners see the result for the new
            // content.
            RaisePropertyChanged(nameof(IsParseError));
        }

        // ── INotifyPropertyChanged ──
        /// <summary>
        /// 属性已改变事件
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// 触发属性已改变事件
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        private void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers, nothing happens. The sender is always this record.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
