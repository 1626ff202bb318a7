namespace Brireria.UI.Device.Models.Upgrade;

/// <summary>
/// 本地升级包信息（升级包内 package_description.json 的内容）
/// </summary>
public class PkgVersionInfoModel
{
    /// <summary>
    /// 升级包版本
    /// </summary>
    public string PkgVersion { get; set; } = string.Empty;

    /// <summary>
    /// 是否为系统包
    /// </summary>
    public bool IsSystemPackage { get; set; }

    /// <summary>
    /// 升级包支持的产品
    /// </summary>
    public List<string> CommonSupportProducts { get; set; } = new List<string>();

    /// <summary>
    /// 升级包大小（字节）
    /// </summary>
    public long Size { get; set; }

    /// <summary>
    /// 升级包本地路径（选择文件后设置）
    /// </summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// package_description.json 原文
    /// </summary>
    public string Content { get; set; } = string.Empty;
}
