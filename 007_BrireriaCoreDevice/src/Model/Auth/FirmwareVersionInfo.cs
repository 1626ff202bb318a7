/*
 * Holds device identity and version details read from JSON through Newtonsoft attributes, plus the
 * list of regions the device reports. Most properties only pass through to private fields, so no
 * value is checked or converted on read or write. SystemVersionName is the one derived value:
 * StringHelper recomputes it from SystemVersion on every read, and it is never stored.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Brireria.Base.Utils.Helper;
namespace brireria.Core.Device.Model.Auth
{
    public class RegionInfo
    {
        /// <summary>
        /// Region name constant that callers can compare against Region; nothing in this class uses
        /// it.
        /// </summary>
        public const string GLOBAL = "GLOBAL";

        [JsonProperty("region")]
        public string Region { get; set; }
    }

    public class FirmwareVersionInfo
    {
        private string _fpgaVersion;
        private string _systemVersion;
        private string _terminalMainVersion;
        private string _productName;
        private string _aliasName;
        private string _registerAddress;
        private string _mac;
        private string _wlanMac;
        private string _androidVersion;
        private string _mcuVersion;
        private string _apMac;
        private string _osVersion;
        private string _pcbVersion;
        private string _platform;
        private string _publishTime;
        private string _sn;

        /// <summary>
        /// There is no initializer, so a payload without "supportRegion" leaves this null rather
        /// than an empty list; check for null before iterating.
        /// </summary>
        [JsonProperty("supportRegion")]
        public List<RegionInfo> SupportRegion { get; set; }

        [JsonProperty("fpga")]
        public string FpgaVersion
        {
            get => _fpgaVersion;
            set => _fpgaVersion = value;
        }

        /// <summary>
        /// Bound to the JSON key "model", not a key named after the property, so changing either
        /// side of this pairing changes which JSON value lands here.
        /// </summary>
        [JsonProperty("model")]
        public string SystemVersion
        {
            get => _systemVersion;
            set => _systemVersion = value;
        }

        /// <summary>
        /// Has no attribute and no setter; Newtonsoft still writes it out as "SystemVersionName"
        /// when serializing this class but ignores it when reading, and it follows any change to
        /// SystemVersion at once.
        /// </summary>
        public string SystemVersionName
        {
            get => StringHelper.FormatSystemVersion(SystemVersion);
        }

        [JsonProperty("mainVersion")]
        public string TerminalMainVersion
        {
            get => _terminalMainVersion;
            set => _terminalMainVersion = value;
        }

        [JsonProperty("productName")]
        public string ProductName
        {
            get => _productName;
            set => _productName = value;
        }

        [JsonProperty("aliasName")]
        public string AliasName
        {
            get => _aliasName;
            set => _aliasName = value;
        }

        /// <summary>
        /// The registration address is kept here as a single raw string, unlike the structured
        /// address types in the screen info classes.
        /// </summary>
        [JsonProperty("registerAddress")]
        public string RegisterAddress
        {
            get => _registerAddress;
            set => _registerAddress = value;
        }

        [JsonProperty("mac")]
        public string Mac
        {
            get => _mac;
            set => _mac = value;
        }

        [JsonProperty("wlanMac")]
        public string WlanMac
        {
            get => _wlanMac;
            set => _wlanMac = value;
        }

        [JsonProperty("androidVersion")]
        public string AndroidVersion
        {
            get => _androidVersion;
            set => _androidVersion = value;
        }

        [JsonProperty("mcuVersion")]
        public string McuVersion
        {
            get => _mcuVersion;
            set => _mcuVersion = value;
        }

        [JsonProperty("apMac")]
        public string ApMac
        {
            get => _apMac;
            set => _apMac = value;
        }

        [JsonProperty("osVersion")]
        public string OsVersion
        {
            get => _osVersion;
            set => _osVersion = value;
        }

        [JsonProperty("pcbVersion")]
        public string PcbVersion
        {
            get => _pcbVersion;
            set => _pcbVersion = value;
        }

        [JsonProperty("platform")]
        public string Platform
        {
            get => _platform;
            set => _platform = value;
        }

        [JsonProperty("publishTime")]
        public string PublishTime
        {
            get => _publishTime;
            set => _publishTime = value;
        }

        [JsonProperty("sn")]
        public string Sn
        {
            get => _sn;
            set => _sn = value;
        }
    }
}
