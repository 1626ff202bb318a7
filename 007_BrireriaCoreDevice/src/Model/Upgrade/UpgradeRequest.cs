namespace Brireria.Core.Device.Model.Upgrade
{
    /// <summary>
    /// 一次升级的升级包：本地路径、终端上的文件名、MD5、大小、版本，是否系统包
    /// </summary>
    public abstract class BaseUpgradeRequest
    {
        public string LocalPath { get; set; }

        public string UpgradeFileName { get; set; }

        public string MD5 { get; set; }

        public long Size { get; set; }

        public string Version { get; set; }

        public bool IsSystemPackage { get; set; }
    }

    /// <summary>
    /// 本地升级包；未设置的选项沿用升级任务的默认值
    /// </summary>
    public class LocalUpgradeRequest : BaseUpgradeRequest
    {
        /// <summary>
        /// Nullable so that unset can be told apart from a real value. A null keeps the task
        /// default, e.g. PackageType stays AUTO.
        /// </summary>
        public PackageType? PackageType { get; set; }

        public bool? StartupAfterInstalled { get; set; }

        public bool? StartupAfterBoot { get; set; }
    }

    /// <summary>
    /// 在线升级包（上位机下载地址）
    /// </summary>
    public class OnlineUpgradeRequest : BaseUpgradeRequest
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// 升级过程中随状态回报的结果（进度、传输量、失败原因等）
    /// </summary>
    public abstract class BaseUpgradeResult
    {
    }
}
