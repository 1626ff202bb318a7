/*
 * Carries the device's clock and zone as JSON: UTC time in milliseconds, zone id, GMT text, and
 * offset settings. The class is marked DataContract, so Json.NET serializes only members with
 * JsonProperty or DataMember. The plain fields zoneOffset and dstEnable are therefore never read
 * from or written to JSON. utcTimeMillis and timeZone do travel, through the properties they back.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    [DataContract]
    public class TimeAndZone
    {
        /// <summary>
        /// utc  Long 系统当前时间（单位：毫秒）
        /// </summary>
        public long utcTimeMillis;
        /// <summary>
        /// timeZone  String 时区取值：Asia/Shanghai
        /// </summary>
        public string timeZone;
        /// <summary>
        ///zoneOffset  int 时区偏移量，单位：毫秒
        /// </summary> 
        public string zoneOffset;

        /// <summary>
        /// daylightSavingsTime 是否夏令时
        /// </summary>
        public bool dstEnable;


        [JsonProperty("utcTimeMillis")]
        public long UtcTimeMillis
        { get => utcTimeMillis; set => utcTimeMillis = value; }

        [JsonProperty("timeZone")]
        public string TimeZone
        { get => timeZone; set => timeZone = value; }

        private string _gmt;
        [JsonProperty("gmt")]
        public string Gmt
        { get => _gmt; set => _gmt = value; }
        /// <summary>
        /// The offset members are stored as given: BeginTime and EndTime are strings with no format
        /// check, and TimeOffsetValue is a long with no range check.
        /// </summary>
        private bool _isTimeOffsetEnable;
        [JsonProperty("isTimeOffsetEnable")]
        public bool IsTimeOffsetEnable
        {
            get => _isTimeOffsetEnable;
            set => _isTimeOffsetEnable = value;
        }

        private string _beginTime;
        [JsonProperty("beginTime")]
        public string BeginTime
        {
            get => _beginTime;
            set => _beginTime = value;
        }

        private string _endTime;
        [JsonProperty("endTime")]
        public string EndTime
        {
            get => _endTime;
            set => _endTime = value;
        }

        private long _timeOffsetValue;
        [JsonProperty("timeOffsetValue")]
        public long TimeOffsetValue
        {
            get => _timeOffsetValue;
            set => _timeOffsetValue = value;
        }


    }
}
