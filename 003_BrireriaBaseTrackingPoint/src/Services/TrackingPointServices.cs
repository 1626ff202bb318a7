/*
 * Sends one tracking event per Track call. It fills environment fields into the caller's
 * properties and wraps them in a TrackingEvent with a millisecond UTC timestamp. The event is then
 * encoded as a one-element JSON array, gzipped, Base64-encoded and URL-escaped. Finally it is
 * posted as form data to the configured URL. Send errors, including a bad status code, are logged
 * rather than thrown.
 */
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Config;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models;
using Brireria.Base.TrackingPoint.Models.Enums;
using Config;
using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Services
{
    /// <summary>
    /// 埋点服务实现
    /// </summary>
    public class TrackingPointServices : ITrackingPointServices
    {
        /// <summary>
        /// One client per service instance with a 10-second timeout; a slower post throws, and
        /// SendTrackingData catches and logs that exception.
        /// </summary>
        private readonly HttpClient _httpClient;

        public TrackingPointServices()
        {
            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(10)
            };
        }

        /// <summary>
        /// 追踪埋点事件
        /// </summary>
        public void Track<T>(TrackingEventName eventName, T properties)
            where T : BaseTrackingProperties
        {
            // Track never propagates exceptions: failures while building, encoding or sending are
            // logged under the event name and swallowed.
            try
            {
                NLogHelper.LogInfo(Log.LogModuleType.TrackingPoint, $"Track 开始: {eventName}");
                // The passed properties object is modified in place, so the caller's instance
                // keeps the filled MAC, IP, OS, version, work mode and demo values.
                var trackingEvent = BuildTrackingEvent(properties, eventName);
                if (properties is Models.Properties.ExpressStartProperties expressStart)
                {
                    // Assigned after building so express_time equals the event's own time field.
                    expressStart.ExpressTime = trackingEvent.Time;
                }
                if (eventName == TrackingEventName.pjlpc_ai_creation)
                {
                    if (properties is Models.Properties.CloudAiCreationProperties aiProps)
                    {
                        NLogHelper.LogDebug(Log.LogModuleType.TrackingPoint, $"pjlpc_ai_creation 上报: operation_type_var={aiProps.OperationTypeVar}, program_name={aiProps.ProgramName}");
                    }
                }
                // Newtonsoft serializes Properties by its runtime type, so subclass fields such as
                // program_name appear in the JSON next to the base fields.
                var encodedData = EncodeData(trackingEvent);
                SendTrackingData(encodedData);
                NLogHelper.LogInfo(Log.LogModuleType.TrackingPoint, $"Track 结束: {eventName}");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(Log.LogModuleType.TrackingPoint, $"发送埋点失败: {eventName}", ex);
            }
        }

        /// <summary>
        /// 构建埋点事件
        /// </summary>
        private static TrackingEvent BuildTrackingEvent(BaseTrackingProperties baseTrackingProperties, TrackingEventName trackingEventName)
        {
            var macAddresses = SystemInfoHelper.GetMacAddresses();
            var ipAddresses = SystemInfoHelper.GetIpAddresses();
            var operatingSystem = SystemInfoHelper.GetOperatingSystem();
            var expressVersionCode = CommonAppConfig.VersionName;
            var expressWorkMode = CommonAppConfig.AppCurrentWorkModel.GetAppWorkModelName();
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            // A null MAC list becomes an empty list, so mac_var serializes as [] rather than null.
            baseTrackingProperties.MacVar = macAddresses ?? new List<string>();
            // Two addresses become one comma-separated string with no spaces; an empty list gives
            // "".
            baseTrackingProperties.IpVar = ipAddresses.Count > 0 
                ? string.Join(",", ipAddresses) 
                : string.Empty;
            baseTrackingProperties.OsVar = operatingSystem ?? string.Empty;
            baseTrackingProperties.ExpressVersionCode = expressVersionCode;
            baseTrackingProperties.ExpressWorkMode = expressWorkMode ?? string.Empty;
            // The IsHighLevelLogin flag is turned into the is_demo_var string by
            // OperationTypeConverter.
            baseTrackingProperties.IsDemoVar = OperationTypeConverter.ToYesNoString(CommonAppConfig.IsHighLevelLogin);

            return new TrackingEvent
            {
                DistinctId = GetDistinctId(baseTrackingProperties),
                Time = timestamp,
                Event = trackingEventName,
                Type = TrackingEventType.track,
                Properties = baseTrackingProperties
            };
        }

        /// <summary>
        /// 获取 DistinctId
        /// </summary>
        private static string GetDistinctId(BaseTrackingProperties baseTrackingProperties)
        {
            // Uses IsNullOrEmpty, so a whitespace-only id on the properties is still returned. The
            // config id below is skipped when it is blank.
            if (!string.IsNullOrEmpty(baseTrackingProperties.DistinctId))
            {
                return baseTrackingProperties.DistinctId;
            }

            if (!string.IsNullOrWhiteSpace(CommonAppConfig.UserDistinctId))
            {
                return CommonAppConfig.UserDistinctId;
            }

            // Last fallback when neither the properties nor the config supply an id.
            return SystemInfoHelper.GetFirstMacAddress();
        }

        /// <summary>
        /// 编码数据（JSON -> GZIP -> Base64 -> URL编码）
        /// </summary>
        private string EncodeData(TrackingEvent trackingEvent)
        {
            // The body is a JSON array, so the single event is wrapped in a list of one.
            var eventList = new List<TrackingEvent>(1) { trackingEvent };
            var jsonString = JsonConvert.SerializeObject(eventList, Formatting.None);
            var jsonBytes = Encoding.UTF8.GetBytes(jsonString);
            
            byte[] compressedBytes;
            using (var memoryStream = new MemoryStream())
            {
                // The inner using disposes the gzip stream before ToArray runs. That flushes the
                // compressed trailer; read earlier, the bytes would be incomplete.
                using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    gzipStream.Write(jsonBytes, 0, jsonBytes.Length);
                }
                compressedBytes = memoryStream.ToArray();
            }

            var base64String = Convert.ToBase64String(compressedBytes);
            // Base64 output can contain '+', '/' and '=', which would be misread inside form data
            // unless escaped.
            var urlEncodedString = Uri.EscapeDataString(base64String);
            
            return urlEncodedString;
        }

        /// <summary>
        /// 发送埋点数据
        /// </summary>
        private void SendTrackingData(string encodedData)
        {
            try
            {
                // The body is assembled by hand, which works because encodedData is already
                // escaped.
                var formData = $"gzip=1&data_list={encodedData}";
                var url = TrackingPointConfig.Instance.TrackingUrl;

                var content = new StringContent(formData, Encoding.UTF8, "application/x-www-form-urlencoded");

                // Blocks the calling thread on the async post for up to the 10-second timeout.
                var response = _httpClient.PostAsync(url, content).GetAwaiter().GetResult();
                
                // A non-success status is only logged; the event is not retried or queued.
                if (!response.IsSuccessStatusCode)
                {
                    NLogHelper.LogError(Log.LogModuleType.TrackingPoint, $"埋点发送失败，状态码: {response.StatusCode}", null);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(Log.LogModuleType.TrackingPoint, "发送埋点数据异常", ex);
            }
        }
    }
}
