using System.IO;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 表示文件信息。
/// </summary>
public class FileInfo
{
    /// <summary>
    /// 获取或设置文件名。
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 获取或设置文件路径。
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    /// 获取或设置文件的 MD5 校验和。
    /// </summary>
    public string MD5 { get; set; }

    /// <summary>
    /// 获取或设置文件大小（以字节为单位）。
    /// </summary>
    public long FileSize { get; set; }

    /// <summary>
    /// 获取文件的 MD5 校验和(后面带后缀)。
    /// </summary>
    public string Md5Suffixes => MD5 + System.IO.Path.GetExtension(Path);

    /// <summary>
    /// 初始化 <see cref="FileInfo"/> 类的新实例。
    /// </summary>
    /// <param name="path">文件路径。</param>
    /// <param name="md5">文件的 MD5 校验和。</param>
    /// <param name="fileSize">文件大小（以字节为单位）。</param>
    /// <param name="name">文件名。</param>
    public FileInfo(string path, string md5, long fileSize, string name = "")
    {
        // With no name given, the MD5 is used as the name. For example, md5 "abc" gives the name
        // "abc".
        Name = string.IsNullOrEmpty(name) ? md5 : name;
        Path = path;
        MD5 = md5;
        FileSize = fileSize;
    }

    /// <summary>
    /// 初始化 <see cref="FileInfo"/> 类的新实例。
    /// </summary>
    public FileInfo()
    {
    }
}
