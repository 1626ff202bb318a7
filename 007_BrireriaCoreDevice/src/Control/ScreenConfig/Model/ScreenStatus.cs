/*
 * Models for scan board sizes, keyed by port index and connected index. Also models the list of
 * redundancy ports the device reports, each flagged as main or backup.
 */
using System.Collections.Generic;
using Brireria.Base.Log;
using brireria.Core.Device.Model.Device;
using Newtonsoft.Json;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Brireria.Core.Device.Control.ScreenConfig.Model
{
    [DataContract]
    public class ScanBoardSize
    {
        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }
        [JsonProperty("connectedIndex")]
        public int ConnectedIndex { get; set; }
        [JsonProperty("width")]
        public int Width { get; set; }
        [JsonProperty("height")]
        public int Height { get; set; }
    }

    [DataContract]
    public class BackupPortsInfo
    {
        /// <summary>
        /// A public field with an empty-list default; JsonProperty keeps it serialized.
        /// </summary>
        [JsonProperty("redundancyPortsInfoList")]
        public List<BackupPortInfo> RedundancyPortsInfoList = new();
    }

    [DataContract]
    public class BackupPortInfo
    {
        /// <summary>
        /// -1 is the value kept when belongMainPort is absent from the input.
        /// </summary>
        [JsonProperty("belongMainPort")]
        public int BelongMainPort { get; set; } = -1;     // 备份口在哪个主口上
        [JsonProperty("portNO")]   
        public int portNO {  get; set; }                 // 对应的备份口的端口号
        [JsonProperty("isMainPort")]
        public bool IsMainPort { get; set; }             // 是否是主口
    }
}
