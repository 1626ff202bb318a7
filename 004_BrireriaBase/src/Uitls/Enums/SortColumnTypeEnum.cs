namespace Brireria.Base.Uitls.Enums;
/// <summary>
/// 整理-按哪种类型整理枚举
/// </summary>
public enum SortColumnTypeEnum
{
    /// <summary>
    /// 名称
    /// </summary>
    Name = 0,
    /// <summary>
    /// 宽高
    /// </summary>
    ScreenSize = 1,
    /// <summary>
    /// 文件大小
    /// </summary>
    FileSize = 2,
    /// <summary>
    /// 日期
    /// </summary>
    DateTime = 3,
}
