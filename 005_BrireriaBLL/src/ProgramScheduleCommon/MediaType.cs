namespace Brireria.Bll.ProgramScheduleCommon;

/// <summary>
/// 节目包内资源的类型（DesUnit.Type 的取值）
/// </summary>
public enum MediaType
{
    /// <summary>
    /// 页面缩略图，存放在节目目录而不是媒体目录
    /// </summary>
    Thumbnail,
}
