namespace Brireria.Base.Utils.Models.Enum;

/// <summary>
/// 库类型枚举
/// </summary>
public enum MediaStoreType
{
    /// <summary>
    /// 图片
    /// </summary>
    PICTURE = 0,
    /// <summary>
    /// 视频
    /// </summary>
    VIDEO = 1,
    /// <summary>
    /// GIF
    /// </summary>
    GIF = 2,
    /// <summary>
    /// Word
    /// </summary>
    WORD = 3,
    /// <summary>
    /// Excel
    /// </summary>
    EXCEL = 4,
    /// <summary>
    /// Power Point
    /// </summary>
    PPT = 5,
    /// <summary>
    /// Table
    /// </summary>
    Table = 6,
    /// <summary>
    /// DataBase
    /// </summary>
    DATABASE = 7,
    /// <summary>
    /// NONE
    /// </summary>
    NONE = 8,
    /// <summary>
    /// 音频
    /// </summary>
    AUDIO = 9,
}
