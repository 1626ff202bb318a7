/*
 * Request models for sending scan board configuration and a screen layout to the device,
 * serialized by Newtonsoft.Json under the camel-case names given by JsonProperty. ScanBoardConfig
 * nests backup file entries, and each entry carries its own CalranoConfigInfo file list.
 * ScreenConfigInfo nests screens, and each screen positions its scan boards globally, within their
 * port, and by row and column.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

namespace Brireria.Core.Device.Control.ScreenConfig.Model
{
    /// <summary>
    /// Because these classes carry [DataContract], Newtonsoft.Json serializes only members marked
    /// with an attribute it honours. Every member here has JsonProperty, so a new member needs one
    /// too or it is silently dropped.
    /// </summary>
    [DataContract]
    public class ScanBoardConfig
    {
        /// <summary>
        /// The defaults (1, true and an empty list) are what gets sent when the caller leaves these
        /// values unset.
        /// </summary>
        [JsonProperty("resolveType")]
        public int ResolveType { get; set; } = 1;

        [JsonProperty("solidityRequired")]
        public bool SolidityRequired { get; set; } = true;

        [JsonProperty("rcParamBackUpList")]
        public List<ConfigFileInfo> RcParamBackUpList { get; set; } = new();

    }
    [DataContract]
    public class ConfigFileInfo
    {
        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }

        [JsonProperty("connectedIndex")]
        public int ConnectedIndex { get; set; }

        [JsonProperty("filePath")]
        public string FilePath { get; set; } = string.Empty;

        [JsonProperty("md5")]
        public string MD5 { get; set; } = string.Empty;

        /// <summary>
        /// Has no default, so it stays null unless assigned or present in the input.
        /// </summary>
        [JsonProperty("calranoConfigInfo")]
        public List<CalranoConfigInfo> CalranoConfigInfo { get; set; }

    }

    [DataContract]
    public class CalranoConfigInfo
    {
        [JsonProperty("fileUrl")]
        public string FileUrl { get; set; } = string.Empty;

        [JsonProperty("fileMd5")]
        public string FileMd5 { get; set; } = string.Empty;
    }


    [DataContract]
    public class ScreenConfigInfo
    {
        [JsonProperty("screenLimit")]
        public ScreenLimit ScreenLimit { get; set; }

        [JsonProperty("isAsync")]
        public bool IsAsync { get; set; } = true;

        [JsonProperty("isCheckPortLoad")]
        public bool IsCheckPortLoad { get; set; } = true;

        /// <summary>
        /// This is a public field rather than a property; JsonProperty still includes it in
        /// serialization.
        /// </summary>
        [JsonProperty("screenAttributes")]
        public List<ScreenInfo> ScreenAttributes = new();
    }

    [DataContract]
    public class ScreenInfo
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("xCount")]
        public int XCount { get; set; }

        [JsonProperty("yCount")]
        public int YCount { get; set; }

        [JsonProperty("xOffset")]
        public int XOffset { get; set; }

        [JsonProperty("yOffset")]
        public int YOffset { get; set; }

        [JsonProperty("portNumber")]
        public int PortNumber { get; set; }

        /// <summary>
        /// ScreenSource defaults to 2, ScreenType to 1 and Orders to an empty array. An unset
        /// screen therefore still serializes these keys with those values.
        /// </summary>
        [JsonProperty("screenSource")]
        public int ScreenSource { get; set; } = 2;

        [JsonProperty("screenType")]
        public int ScreenType { get; set; } = 1;

        [JsonProperty("orders")]
        public int[] Orders { get; set; } = Array.Empty<int>();

        [JsonProperty("scanInfos")]
        public List<ScanBoardInfo> ScanInfos = new();
    }


    [DataContract]
    public class ScreenLimit
    {
        [JsonProperty("maxPortWidth")]
        public int MaxPortWidth { get; set; }

        [JsonProperty("maxTotalWidth")]
        public int MaxTotalWidth { get; set; }
    }

    [DataContract]
    public class ScanBoardInfo
    {
        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }

        [JsonProperty("x")]
        public int X { get; set; }

        [JsonProperty("y")]
        public int Y { get; set; }

        [JsonProperty("xInPort")]
        public int XInPort { get; set; }

        [JsonProperty("yInPort")]
        public int YInPort { get; set; }

        [JsonProperty("colIndex")]
        public int ColIndex { get; set; }

        [JsonProperty("rowIndex")]
        public int RowIndex { get; set; }

        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }

        /// <summary>
        /// Serialized as connectIndex, while ConfigFileInfo uses connectedIndex; the two JSON names
        /// are not interchangeable.
        /// </summary>
        [JsonProperty("connectIndex")]
        public int ConnectIndex { get; set; }
    }
}
