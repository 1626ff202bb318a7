namespace brireria.Core.Device.Model.Publish.Enum;

/// <summary>
/// 发布文件类型；发布前按此顺序排序，媒体、字体、缩略图先于播放列表和播放方案传输
/// </summary>
public enum FileType
{
    Font,
    Media,
    /// <summary>
    /// Each alias shares the value of the member before it, so sorting treats MediaFile and Media
    /// as equal.
    /// </summary>
    MediaFile = Media,
    ProgramThumbnailPic,
    PageThumbnail = ProgramThumbnailPic,
    Planlist,
    PlanlistFile = Planlist,
    PlaySolution,
    ConstraintFile = PlaySolution
}
