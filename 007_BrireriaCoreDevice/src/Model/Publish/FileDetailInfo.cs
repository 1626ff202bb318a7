using brireria.Core.Device.Model.Publish.Enum;

namespace brireria.Core.Device.Model.Publish;

/// <summary>
/// 描述文件详情。
/// </summary>
public class FileDetailInfo
{
    /// <summary>
    /// 文件类型。
    /// </summary>
    public FileType FileType { get; set; }

    /// <summary>
    /// 文件信息。
    /// </summary>
    public FileInfo FileInfo { get; set; }

    /// <summary>
    /// 初始化 <see cref="FileDetailInfo"/> 类的新实例。
    /// </summary>
    /// <param name="fileType">文件类型。</param>
    /// <param name="fileInfo">文件信息。</param>
    public FileDetailInfo(FileType fileType, FileInfo fileInfo)
    {
        // Stores both values as given; null is not checked.
        FileType = fileType;
        FileInfo = fileInfo;
    }
};
