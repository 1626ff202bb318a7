namespace Brireria.Base.Uitls.Enums;
/// <summary>
/// 整理-按名称整理枚举
/// </summary>
public enum SortConfigItemNameEnum
{
    /// <summary>
    /// 解决方案索引
    /// </summary>
    Solution,
}
