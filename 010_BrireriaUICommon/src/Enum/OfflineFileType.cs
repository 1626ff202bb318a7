namespace Brireria.UI.Common.Enum
{
    /// <summary>
    /// 终端断网自定义文件（customFileList.fileType）的类型
    /// </summary>
    public enum OfflineFileType
    {
        /// <summary>断网图片</summary>
        Picture = 1
    }
}
