namespace Brireria.Base.Uitls.Enums;

/// <summary>
/// Backed by a byte, so at most 256 values fit.
/// </summary>
public enum ConfigFileType: byte
{
    /// <summary>
    /// 默认配置文件
    /// </summary>
    DefaultConfigFile = 0,
}
