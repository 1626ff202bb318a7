/*
 * Holds storage and memory reports parsed from JSON: aggregate disk sizes plus a per-disk list,
 * and memory figures. All types are plain auto-property classes, so a missing list stays null and
 * missing numbers become 0.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace brireria.Core.Device.Control.PlayControl.Model
{
    public class StorageJson
    {
        /// <summary>
        /// These aggregate sizes are doubles with no unit marked, while each StorageInfo size is a
        /// long byte count, so don't assume the two share a unit.
        /// </summary>
        [JsonProperty("diskAvailableSize")]
        public double DiskAvailableSize { get; set; }

        [JsonProperty("diskTotalSize")]
        public double DiskTotalSize { get; set; }

        [JsonProperty("storageInfos")]
        public List<StorageInfo>? StorageInfos { get; set; }
    }

    public class StorageInfo
    {
        /// <summary>
        /// A long holds byte counts past int's limit of about 2.1 billion; a 64 GB disk is
        /// 64,000,000,000 B.
        /// </summary>
        [JsonProperty("diskAvailableSize")]
        public long DiskAvailableSize { get; set; } // B

        [JsonProperty("diskCriticalSize")]
        public long DiskCriticalSize { get; set; } // B

        [JsonProperty("diskReserveSize")]
        public long DiskReserveSize { get; set; } // B

        [JsonProperty("diskTotalSize")]
        public long DiskTotalSize { get; set; } // B

        [JsonProperty("diskTotalSizeFormat")]
        public int DiskTotalSizeFormat { get; set; }

        [JsonProperty("path")]
        public string? Path { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("isExtend")]
        public bool IsExtend { get; set; }
    }

    /// <summary>
    /// The first three values are in MB as doubles; Value and TotalMemoryFormat carry no stated
    /// unit.
    /// </summary>
    public class MemoryJson
    {
        [JsonProperty("availableMemory")]
        public double AvailableMemory { get; set; }  // MB

        [JsonProperty("totalMemory")]
        public double TotalMemory { get; set; } // MB

        [JsonProperty("realTotalMemory")]
        public double RealTotalMemory { get; set; } // MB

        [JsonProperty("value")]
        public double Value { get; set; }

        [JsonProperty("totalMemoryFormat")]
        public double TotalMemoryFormat { get; set; }
    }
}
