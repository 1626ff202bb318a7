using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Model.Upgrade
{
    /// <summary>
    /// 本地升级命令参数：待执行的升级任务列表
    /// </summary>
    public class UpgradeParameter
    {
        /// <summary>
        /// Starts as an empty list, so tasks can be added without creating it.
        /// </summary>
        [JsonProperty("tasks")]
        public List<UpgradeTask> Tasks { get; set; } = new List<UpgradeTask>();
    }

    /// <summary>
    /// 单个升级任务
    /// </summary>
    public class UpgradeTask
    {
        /// <summary>
        /// A deserializer can use this parameterless constructor. The other constructor sets only
        /// the four core fields and leaves the flags at their defaults.
        /// </summary>
        public UpgradeTask()
        {
        }

        public UpgradeTask(string version, long size, string md5, string sourcePath)
        {
            Version = version;
            Size = size;
            Md5 = md5;
            SourcePath = sourcePath;
        }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("md5")]
        public string Md5 { get; set; }

        /// <summary>
        /// 升级包在终端上的路径
        /// </summary>
        [JsonProperty("sourcePath")]
        public string SourcePath { get; set; }

        /// <summary>
        /// The C# name differs from the JSON key "updateType". Only the key is sent.
        /// </summary>
        [JsonProperty("updateType")]
        public UpdateType UpdataType { get; set; }

        /// <summary>
        /// AUTO when the value is never set or the key is missing from the JSON.
        /// </summary>
        [JsonProperty("packageType")]
        public PackageType PackageType { get; set; } = PackageType.AUTO;

        [JsonProperty("isOnlineUpgrade")]
        public bool IsOnlineUpgrade { get; set; }

        [JsonProperty("startupAfterInstalled")]
        public bool StartupAfterInstalled { get; set; }

        [JsonProperty("startupAfterBoot")]
        public bool StartupAfterBoot { get; set; }
    }
}
