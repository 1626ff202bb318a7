/*
 * Describes one time zone by its TZDB id, with display names in several languages. Offset and
 * UTCOffset compute the zone's current offset through NodaTime on each read, so they follow
 * daylight-saving changes. Both fall back to the value last stored through Offset when the id is
 * unknown. Name joins the UTC offset with the name property chosen for the current application
 * language.
 */
using Config;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using NodaTime;

namespace Brireria.Base.Utils.Models
{
    public class CustomeTimeZone
    {
        /// <summary>
        /// Maps the language enum's name to the property holding that language's name. A language
        /// that is not listed falls back to the TimeZoneID property.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> languageToNameFieldMap = new System.Collections.Generic.Dictionary<string, string>
        {
        { "ZH", "ChineseName" },
        { "TW", "TWName" },
        { "JP", "JPName" },
        { "ES", "ESName" },
        { "FR", "FRName" },
        { "KR", "KRName" },
        { "EN", "ENName" },
        { "AR", "ArabicName" },
        { "IT", "ItalianName" },
        { "PT", "PTName" },
        { "DE", "DEName" },
        { "TR", "TRName" }
        };
        private string offSet;
        private string uctOffset;
        public string TimeZoneID { get; set; }

        public string ChineseName { get; set; }

        public string TWName { get; set; }

        public string Offset
        {
            // The setter only stores a fallback; the getter uses it only when the zone lookup
            // fails.
            get => GetOffset("GMT");
            set => offSet = value;
        }

        private string GetOffset(string prefix)
        {
            DateTimeZone timeZone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(TimeZoneID);
            if (timeZone == null)
            {
                NLogHelper.LogDebug("获取时区失败:" + TimeZoneID);
                return offSet;
            }
            var now = SystemClock.Instance.GetCurrentInstant();
            var zoneInterval = timeZone.GetZoneInterval(now);

            // WallOffset includes any daylight saving in force. An offset of five and a half hours
            // gives "GMT+05:30".
            return prefix + zoneInterval.WallOffset.ToString("+HH:mm", null);
        }
        public string NormalOffset { get => offSet; }
        public string UTCOffset
        {
            // Same computation and same fallback as Offset, with a UTC prefix instead.
            get => GetOffset("UTC");
            set => uctOffset = value;
        }

        public bool SupportDaylightTime { get; set; }

        public string JPName { get; set; }

        public string ESName { get; set; }

        public string FRName { get; set; }

        public string KRName { get; set; }

        public string ENName { get; set; }
        public string ItalianName { get; set; }

        public string ArabicName { get; set; }

        public string PTName { get; set; }

        public string DEName { get; set; }

        public string TRName { get; set; }

        public string Name
        {
            get
            {
                string propertyName = languageToNameFieldMap.GetValueOrDefault(CommonAppConfig.AppCurrentLanguage.ToString(), "TimeZoneID");
                // The enum value's name must match a key exactly, such as ZH. If the mapped
                // property is null, the id is used instead. For example, offset +08:00 and name X
                // give "(UTC+08:00) X".
                string curLanName = (string)GetType().GetProperty(propertyName)?.GetValue(this) ?? TimeZoneID;

                return "(" + UTCOffset + ") " + curLanName;
            }
        }
    }
}
