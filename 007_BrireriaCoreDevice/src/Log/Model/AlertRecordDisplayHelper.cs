/*
 * Turns stored alert records into the source and content strings shown for each alert. Each public
 * method branches on the record's Type. Device alarms are decoded from the numeric Detail plus a
 * JSON array in Value. Program alarms are read from a JSON array or object in Value, with ExtJson
 * as a second source. Any other type shows Value as it is. Texts come from resource lookups by key
 * with built-in default strings, and every JSON parse is wrapped so a failure is logged and yields
 * a default or raw text instead of escaping. GetContentDisplayTextWithParseError also flags
 * records it cannot interpret and swaps their content for a shared error text.
 */
using System;
using Brireria.Base.Log;
using Newtonsoft.Json.Linq;

namespace Brireria.Core.Device.Log.Model {
    /// <summary>
    /// 告警记录显示帮助类（解析告警记录的显示内容）
    /// </summary>
    public static class AlertRecordDisplayHelper {
        /// <summary>无法解析错误文本（缓存的字段，避免重复获取）</summary>
        private static readonly string _parseErrorText = Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("ParseError_Message", "无法解析，请联系技术支持");

        /// <summary>无法解析错误文本（通过静态属性访问缓存的字段）</summary>
        public static string ParseErrorText => _parseErrorText;

        /// <summary>
        /// 获取来源显示文本
        /// </summary>
        /// <param name="item">告警记录项</param>
        /// <returns>来源显示文本</returns>
        public static string GetSourceDisplayText(AlertRecordItem item) {
            // Type is compared as an int against AlertRecordType values. Device alarms are named
            // from Detail alone, so Value is never read on this path.
            if (item.Type == (int)AlertRecordType.DeviceAlarm) {
                return GetDeviceAlarmSourceText(item.Detail);
            } else if (item.Type == (int)AlertRecordType.ProgramAlarm) {
                // 优先尝试从value字段解析（支持数组和对象格式）
                if (!string.IsNullOrEmpty(item.Value)) {
                    // Value is tried first as an array and then as an object. An array with no
                    // elements skips both and falls through to the ExtJson lookup below. An object
                    // or a non-empty array always returns here, even when it has no type.
                    try {
                        // 先尝试解析为JSON数组
                        var jsonArray = JArray.Parse(item.Value);
                        if (jsonArray.Count > 0) {
                            // A first element that is not an object, or that has no type, gives a
                            // null type, which GetComponentTypeName maps to the generic
                            // program-alarm text. Example: [{"type":"TABLE"}] yields the database
                            // component name.
                            var type = (jsonArray[0] as JObject)?["type"]?.ToString();
                            return GetComponentTypeName(type);
                        }
                    } catch (Exception ex) {
                        // 如果解析失败，尝试解析为JSON对象
                        NLogHelper.LogError(LogModuleType.Device, $"GetSourceDisplayText: 解析value字段为JSON数组失败，尝试作为JSON对象解析 - Value: {item.Value?.Substring(0, Math.Min(item.Value.Length, 200))}", ex);
                        // Any array parse failure is logged before this second attempt, including
                        // a value that simply holds an object.
                        try {
                            var jsonObj = JObject.Parse(item.Value);
                            // A parsed object without a type still returns here with the generic
                            // text, and ExtJson is not consulted.
                            var type = jsonObj["type"]?.ToString();
                            return GetComponentTypeName(type);
                        } catch (Exception ex2) {
                            // Both attempts failed, so control continues to the ExtJson lookup
                            // after this block.
                            NLogHelper.LogError(LogModuleType.Device, $"GetSourceDisplayText: 解析value字段为JSON对象也失败 - Value: {item.Value?.Substring(0, Math.Min(item.Value?.Length ?? 0, 200))}", ex2);
                        }
                    }
                }
                
                // 如果value解析失败，尝试从extJson中获取type
                return GetProgramAlarmSourceText(item.ExtJson);
            } else {
                // Types other than the two alarm kinds have no source text.
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取内容显示文本
        /// </summary>
        /// <param name="item">告警记录项</param>
        /// <returns>内容显示文本</returns>
        public static string GetContentDisplayText(AlertRecordItem item) {
            // Content follows the same three-way split as the source text, but unlike
            // GetContentDisplayTextWithParseError it never flags or replaces unparseable records.
            if (item.Type == (int)AlertRecordType.DeviceAlarm) {
                return GetDeviceAlarmContentText(item.Detail, item.Value);
            } else if (item.Type == (int)AlertRecordType.ProgramAlarm) {
                return GetProgramAlarmContentText(item.ExtJson, item.Value);
            } else {
                return item.Value ?? string.Empty;
            }
        }

        /// <summary>
        /// 获取内容显示文本（带解析失败标识）
        /// </summary>
        /// <param name="item">告警记录项</param>
        /// <returns>内容显示文本和是否解析失败的标识</returns>
        public static (string content, bool isParseFailed) GetContentDisplayTextWithParseError(AlertRecordItem item) {
            // The flag starts false, so only the two checks below can set it, and records of any
            // other type are never flagged.
            bool isParseFailed = false;
            string content = string.Empty;
            
            if (item.Type == (int)AlertRecordType.DeviceAlarm) {
                // The content is still computed here, but a failed source lookup overwrites it at
                // the end.
                content = GetDeviceAlarmContentText(item.Detail, item.Value);
                // 检查content是否为默认值（表示解析失败）
                string sourceText = GetDeviceAlarmSourceText(item.Detail);
                // 如果来源文本无法识别（如"设备告警(detail)"格式），表示解析失败
                
                if (string.IsNullOrEmpty(sourceText) || sourceText.Contains("设备告警(")) {
                    // The fallback branch of GetDeviceAlarmSourceText builds a "设备告警(n)" text.
                    // With the default resource text, a Detail outside the known alarm types is
                    // treated as a parse failure: for example, 99 gives "设备告警(99)".
                    isParseFailed = true;
                }
            } else if (item.Type == (int)AlertRecordType.ProgramAlarm) {
                content = GetProgramAlarmContentText(item.ExtJson, item.Value);
                // 检查是否解析失败（value和extJson都为空，或解析失败）
                if (string.IsNullOrEmpty(item.Value) && string.IsNullOrEmpty(item.ExtJson)) {
                    // Only a record with both Value and ExtJson null or empty is flagged.
                    // Malformed JSON in either field is not flagged, and its content stays
                    // whatever GetProgramAlarmContentText fell back to, such as the raw Value.
                    isParseFailed = true;
                }
            } else {
                content = item.Value ?? string.Empty;
            }
            
            // 如果解析失败，使用统一的错误提示文本
            if (isParseFailed) {
                // ParseErrorText reads a static field that is filled once when the class is
                // initialized, so every flagged record shows the text found at that time.
                content = ParseErrorText;
            }
            
            return (content, isParseFailed);
        }

        // 设备告警来源文本
        private static string GetDeviceAlarmSourceText(int detail) {
            // Maps each known DeviceAlarmType to a resource-backed name. Any other detail falls to
            // a format that embeds the raw number, which GetContentDisplayTextWithParseError looks
            // for to detect failure.
            return detail switch {
                (int)DeviceAlarmType.DiskUsage => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_Storage", "存储"),
                (int)DeviceAlarmType.MotherboardTemperature => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_MainboardTemp", "主板温度"),
                (int)DeviceAlarmType.ChassisFanSpeed => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_ChassisFan", "机箱风扇"),
                (int)DeviceAlarmType.CPUTemperature => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_CPUTemperature", "CPU温度"),
                (int)DeviceAlarmType.MemoryUsage => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_MemoryUsage", "内存使用率"),
                (int)DeviceAlarmType.FPGAStatus => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_FPGAStatus", "FPGA状态"),
                (int)DeviceAlarmType.NetworkPortDisconnected => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_NetworkCableDisconnect", "网线断连"),
                _ => string.Format(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_DeviceAlarm", "设备告警({0})"), detail)
            };
        }

        // 设备告警内容文本
        private static string GetDeviceAlarmContentText(int detail, string value) {
            // The helper parsers catch their own JSON errors, so this catch handles only what
            // escapes them and falls back to the raw value.
            try {
                // The temperature prefixes are passed as fixed text rather than resource lookups,
                // so they appear as written in the formatted message. FPGA status ignores value
                // entirely, and an unknown detail shows the value unchanged.
                return detail switch {
                    (int)DeviceAlarmType.DiskUsage => ParseStorageAlarm(value),
                    (int)DeviceAlarmType.MotherboardTemperature => ParseTemperatureAlarm(value, "主板温度"),
                    (int)DeviceAlarmType.ChassisFanSpeed => ParseFanAlarm(value),
                    (int)DeviceAlarmType.CPUTemperature => ParseTemperatureAlarm(value, "CPU温度"),
                    (int)DeviceAlarmType.MemoryUsage => ParseMemoryAlarm(value),
                    (int)DeviceAlarmType.FPGAStatus => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_FPGAInitFailed", "FPGA初始化失败"),
                    (int)DeviceAlarmType.NetworkPortDisconnected => ParseNetworkAlarm(value),
                    _ => value ?? string.Empty
                };
            } catch (Exception ex) {
                // Logged values are cut to at most 200 characters, and the Math.Min bound keeps
                // Substring in range for shorter strings.
                NLogHelper.LogError(LogModuleType.Device, $"GetDeviceAlarmContentText: 解析设备告警内容失败 - Detail: {detail}, Value: {value?.Substring(0, Math.Min(value?.Length ?? 0, 200))}", ex);
                return value ?? string.Empty;
            }
        }

        // 节目告警来源文本
        private static string GetProgramAlarmSourceText(string extJson) {
            // With no ExtJson there is nothing to name, so the generic program-alarm text is used.
            // The same text is returned on a parse failure and, through GetComponentTypeName, for
            // a missing or unknown type.
            if (string.IsNullOrEmpty(extJson)) {
                return Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_ProgramAlarm", "节目告警");
            }
            try {
                var json = JObject.Parse(extJson);
                var type = json["type"]?.ToString();
                return GetComponentTypeName(type);
            } catch (Exception ex) {
                NLogHelper.LogError(LogModuleType.Device, $"GetProgramAlarmSourceText: 解析extJson失败 - ExtJson: {extJson?.Substring(0, Math.Min(extJson?.Length ?? 0, 200))}", ex);
                return Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_ProgramAlarm", "节目告警");
            }
        }

        // 组件类型名称
        private static string GetComponentTypeName(string type) {
            // Matching is exact and case-sensitive on the type string. A null or unlisted type
            // returns the generic program-alarm text, so this method never returns an empty name.
            return type switch {
                "HDMI_IN" => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_HDMIComponent", "HDMI IN组件"),
                "TABLE" => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_DatabaseComponent", "数据库组件"),
                "STREAM_VIDEO" => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_StreamComponent", "流媒体组件"),
                "HTML" => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_WebComponent", "网页组件"),
                "SIMPLE_WEATHER" => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_WeatherComponent", "天气组件"),
                "RT_MEDIA" => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_EnvironmentComponent", "环境监测组件"),
                "SIMPLE_RSS" => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_RSSComponent", "RSS组件"),
                _ => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_ProgramAlarm", "节目告警")
            };
        }

        // 节目告警内容文本
        private static string GetProgramAlarmContentText(string extJson, string value) {
            // json stays null until a source parses to an object. The order tried is Value as an
            // array (first element only), then Value as an object, then ExtJson.
            JObject json = null;
            
            // 优先使用value字段（如果存在，支持数组和对象格式）
            if (!string.IsNullOrEmpty(value)) {
                try {
                    // 先尝试解析为JSON数组
                    var jsonArray = JArray.Parse(value);
                    // A non-empty array whose first element is not an object leaves json null
                    // without throwing, so ExtJson is tried next.
                    if (jsonArray.Count > 0 && jsonArray[0] is JObject jsonObject) {
                        json = jsonObject;
                    }
                } catch (Exception ex) {
                    NLogHelper.LogError(LogModuleType.Device, $"GetProgramAlarmContentText: 解析value字段为JSON数组失败，尝试作为JSON对象解析 - Value: {value?.Substring(0, Math.Min(value?.Length ?? 0, 200))}", ex);
                    // Reached for any value that is not a JSON array, including plain text, which
                    // fails here too and is logged.
                    try {
                        json = JObject.Parse(value);
                    } catch (Exception ex2) {
                        NLogHelper.LogError(LogModuleType.Device, $"GetProgramAlarmContentText: 解析value字段为JSON对象也失败 - Value: {value?.Substring(0, Math.Min(value?.Length ?? 0, 200))}", ex2);
                    }
                }
            }
            
            // 如果value解析失败，尝试使用extJson字段
            if (json == null && !string.IsNullOrEmpty(extJson)) {
                // ExtJson is consulted only when nothing usable came from Value, so a parsed Value
                // object always takes precedence over ExtJson.
                try {
                    json = JObject.Parse(extJson);
                } catch (Exception ex) {
                    NLogHelper.LogError(LogModuleType.Device, $"GetProgramAlarmContentText: 解析extJson失败 - ExtJson: {extJson?.Substring(0, Math.Min(extJson?.Length ?? 0, 200))}", ex);
                }
            }
            
            // 如果value和extJson都解析失败，返回value原文（兜底）
            if (json == null) {
                // When neither source parsed, the raw Value is shown, or an empty string if Value
                // is null.
                return value ?? string.Empty;
            }
            
            // Field reads can still throw, for instance when errorCode holds a non-numeric string
            // that ToObject<int> cannot convert. The catch below then returns the raw Value.
            try {
                var type = json["type"]?.ToString();
                // A missing errorCode becomes -1, which matches no known pair and so shows as the
                // error-code text carrying -1.
                var errorCode = json["errorCode"]?.ToObject<int>() ?? -1;
                // pageName defaults to the literal text "页面" rather than a resource lookup.
                var pageName = json["pageName"]?.ToString() ?? "页面";
                var programName = json["programName"]?.ToString(); // 获取节目名称

                var errorText = GetProgramErrorTextForDisplay(type, errorCode);
                // The format takes the program name, a newline, the page name and the error text,
                // in that order. Example with the default format: programName "Show", pageName
                // "P1", type HTML and errorCode 7 give "Show", a line break, then "P1：" followed
                // by the web request failure text.
                var formatText = Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_ProgramErrorFormat", "{0}{1}{2}：{3}");
                var newLine = Environment.NewLine;

                // 格式：{节目名称}\r\n{页面名称}：{errorText}
                // 如果节目名称存在，显示在第一行；如果不存在，则直接显示页面名称
                if (!string.IsNullOrEmpty(programName)) {
                    return string.Format(formatText, $"{programName}", newLine, pageName, errorText);
                } else {
                    // Without a program name the first argument is empty, so with the default
                    // format the result starts with the newline before the page name.
                    return string.Format(formatText, "", newLine, pageName, errorText);
                }
            } catch (Exception ex) {
                NLogHelper.LogError(LogModuleType.Device, $"GetProgramAlarmContentText: 格式化节目告警内容文本失败 - Type: {json?["type"]}, ErrorCode: {json?["errorCode"]}, PageName: {json?["pageName"]}, ProgramName: {json?["programName"]}", ex);
                // The fallback is the raw Value, which is an empty string when the JSON came from
                // ExtJson and Value was null.
                return value ?? string.Empty;
            }
        }

        // 节目告警错误文本
        private static string GetProgramErrorTextForDisplay(string type, int errorCode) {
            // Both the component type and the error code must match a listed pair. A known code
            // under another type, such as ("HTML", 3), falls to the generic error-code text, which
            // is "错误代码:3" with the default format.
            return (type, errorCode) switch {
                ("HDMI_IN", 0) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_HDMINotConnected", "HDMI IN 未接入"),
                ("TABLE", 1) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_DatabaseAccessError", "数据库访问异常"),
                ("TABLE", 2) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_DatabaseConnectionError", "数据库连接异常"),
                ("STREAM_VIDEO", 3) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_StreamNetworkError", "流媒体网络错误"),
                ("STREAM_VIDEO", 4) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_StreamProtocolNotSupported", "流媒体传输协议不支持"),
                ("STREAM_VIDEO", 5) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_StreamDecodeError", "流媒体解码错误"),
                ("STREAM_VIDEO", 14) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_StreamAddressEmpty", "流媒体地址为空"),
                ("HTML", 6) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_WebNetworkError", "网页网络错误"),
                ("HTML", 7) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_WebRequestFailed", "网页请求失败"),
                ("HTML", 15) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_WebAddressEmpty", "网页地址为空"),
                ("SIMPLE_WEATHER", 9) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_WeatherNetworkError", "天气网络错误"),
                ("SIMPLE_WEATHER", 10) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_WeatherRequestFailed", "天气请求失败"),
                ("RT_MEDIA", 11) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_EnvironmentMonitoringError", "环境监测异常"),
                ("SIMPLE_RSS", 16) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_RSSAddressEmpty", "RSS地址为空"),
                ("SIMPLE_RSS", 17) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_RSSRequestFailed", "RSS请求失败"),
                _ => string.Format(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_ErrorCode", "错误代码:{0}"), errorCode)
            };
        }

        // 节目告警错误文本
        private static string GetProgramErrorText(string type, int errorCode) {
            // Holds the same type and code pairs as GetProgramErrorTextForDisplay, but several
            // entries read Monitor_Widget_ErrorInfo keys instead of AlertRecord keys. The two
            // methods can therefore show different text for the same pair.
            return (type, errorCode) switch {
                ("HDMI_IN", 0) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo0", "HDMI IN 未接入"),
                ("TABLE", 1) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo1", "数据库访问异常"),
                ("TABLE", 2) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo2", "数据库连接异常"),
                ("STREAM_VIDEO", 3) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo3", "流媒体网络错误"),
                ("STREAM_VIDEO", 4) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo4", "流媒体传输协议不支持"),
                ("STREAM_VIDEO", 5) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo5", "流媒体解码错误"),
                ("STREAM_VIDEO", 14) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo14", "流媒体地址为空"),
                ("HTML", 6) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo6", "网页网络错误"),
                ("HTML", 7) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_WebRequestFailed", "网页请求失败"),
                ("HTML", 15) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_WebAddressEmpty", "网页地址为空"),
                ("SIMPLE_WEATHER", 9) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo9", "天气网络错误"),
                ("SIMPLE_WEATHER", 10) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo10", "天气请求失败"),
                ("RT_MEDIA", 11) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Monitor_Widget_ErrorInfo11", "环境监测异常"),
                ("SIMPLE_RSS", 16) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_RSSAddressEmpty", "RSS地址为空"),
                ("SIMPLE_RSS", 17) => Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_RSSRequestFailed", "RSS请求失败"),
                _ => string.Format(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_ErrorCode", "错误代码:{0}"), errorCode)
            };
        }

        // 辅助方法
        private static string ParseStorageAlarm(string value) {
            // The storage, fan, memory and network parsers all expect Value to be a JSON array of
            // objects, each with a currentData object holding value (and unit, for storage). An
            // empty or unreadable value gives the plain default message.
            var defaultMessage = Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_StorageInsufficient", "存储容量不足");
            if (string.IsNullOrEmpty(value)) {
                return defaultMessage;
            }
            try {
                var jsonArray = JArray.Parse(value);
                // Only the first element is read. Example:
                // [{"currentData":{"value":"512","unit":"G"}}] formats with 512 and G. A missing
                // unit defaults to "M", while a missing value is passed as null.
                if (jsonArray.Count > 0) {
                    var firstItem = jsonArray[0];
                    var currentDataValue = firstItem["currentData"]?["value"]?.ToString();
                    var unit = firstItem["currentData"]?["unit"]?.ToString() ?? "M";
                    return string.Format(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_StorageInsufficient", "存储容量不足（当前：{0}{1}）"), currentDataValue, unit);
                }
            } catch (Exception ex) {
                NLogHelper.LogError(LogModuleType.Device, $"ParseStorageAlarm: 解析存储告警失败 - Value: {value?.Substring(0, Math.Min(value?.Length ?? 0, 200))}", ex);
            }
            // An empty array and a parse failure both end here with the default message.
            return defaultMessage;
        }

        private static string ParseTemperatureAlarm(string value, string prefix) {
            // Unlike the other parsers, the default here is itself a format. It is filled with the
            // prefix and a reading of "0" whenever no reading is available.
            var defaultMessage = Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_TemperatureAbnormal", "{0}异常（{1}°C）");
            if (string.IsNullOrEmpty(value)) {
                return string.Format(defaultMessage, prefix, "0");
            }
            try {
                var jsonArray = JArray.Parse(value);
                if (jsonArray.Count > 0) {
                    var firstItem = jsonArray[0];
                    var currentDataValue = firstItem["currentData"]?["value"]?.ToString() ?? "0";
                    // Example: prefix "CPU温度" with [{"currentData":{"value":"85"}}] gives
                    // "CPU温度异常（85°C）" with the default format.
                    return string.Format(defaultMessage, prefix, currentDataValue);
                }
            } catch (Exception ex) {
                NLogHelper.LogError(LogModuleType.Device, $"ParseTemperatureAlarm: 解析温度告警失败 - Prefix: {prefix}, Value: {value?.Substring(0, Math.Min(value?.Length ?? 0, 200))}", ex);
            }
            // Empty arrays and parse failures report a reading of 0 rather than leaving the
            // reading out.
            return string.Format(defaultMessage, prefix, "0");
        }

        private static string ParseFanAlarm(string value) {
            var defaultMessage = Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_FanSpeedLow", "箱体风扇转速异常");
            if (string.IsNullOrEmpty(value)) {
                return defaultMessage;
            }
            try {
                var jsonArray = JArray.Parse(value);
                if (jsonArray.Count > 0) {
                    var firstItem = jsonArray[0];
                    // A missing reading formats as "0". With the default text, a value of 1500
                    // reads "箱体风扇转速异常（1500r/min）".
                    var currentDataValue = firstItem["currentData"]?["value"]?.ToString() ?? "0";
                    return string.Format(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_FanSpeedLow", "箱体风扇转速异常（{0}r/min）"), currentDataValue);
                }
            } catch (Exception ex) {
                NLogHelper.LogError(LogModuleType.Device, $"ParseFanAlarm: 解析风扇告警失败 - Value: {value?.Substring(0, Math.Min(value?.Length ?? 0, 200))}", ex);
            }
            return defaultMessage;
        }

        private static string ParseMemoryAlarm(string value) {
            var defaultMessage = Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_MemoryUsageExceeded", "内存使用率异常");
            if (string.IsNullOrEmpty(value)) {
                return defaultMessage;
            }
            try {
                var jsonArray = JArray.Parse(value);
                if (jsonArray.Count > 0) {
                    var firstItem = jsonArray[0];
                    // Example: [{"currentData":{"value":"92"}}] formats as "内存使用率异常（92%）" with the
                    // default format.
                    var currentDataValue = firstItem["currentData"]?["value"]?.ToString() ?? "0";
                    return string.Format(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_MemoryUsageExceeded", "内存使用率异常（{0}%）"), currentDataValue);
                }
            } catch (Exception ex) {
                NLogHelper.LogError(LogModuleType.Device, $"ParseMemoryAlarm: 解析内存告警失败 - Value: {value?.Substring(0, Math.Min(value?.Length ?? 0, 200))}", ex);
            }
            return defaultMessage;
        }

        private static string ParseNetworkAlarm(string value) {
            var defaultMessage = Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_NetworkPortDisconnected", "网口断连");
            if (string.IsNullOrEmpty(value)) {
                return defaultMessage;
            }
            try {
                var jsonArray = JArray.Parse(value);
                var ports = new System.Text.StringBuilder();
                // Unlike the other parsers, every element is scanned. Port names that are missing
                // or empty are skipped, and the rest are joined with "、".
                for (int i = 0; i < jsonArray.Count; i++) {
                    var item = jsonArray[i];
                    var portName = item["currentData"]?["value"]?.ToString();
                    if (!string.IsNullOrEmpty(portName)) {
                        if (ports.Length > 0) {
                            ports.Append("、");
                        }
                        ports.Append(portName);
                    }
                }
                // Example: elements with the values eth0, an empty string and eth1 give
                // "网口断连：eth0、eth1" with the default format. If no element had a name, the plain
                // default is returned.
                if (ports.Length > 0) {
                    return string.Format(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("AlertRecord_NetworkPortDisconnected", "网口断连：{0}"), ports.ToString());
                }
            } catch (Exception ex) {
                NLogHelper.LogError(LogModuleType.Device, $"ParseNetworkAlarm: 解析网络告警失败 - Value: {value?.Substring(0, Math.Min(value?.Length ?? 0, 200))}", ex);
            }
            return defaultMessage;
        }
    }
}
