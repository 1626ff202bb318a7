namespace Brireria.Core.Program.Models.Enums
{
    /// <summary>
    /// 列表枚举
    /// </summary>
    public enum ProgramGroupEnum
    {
        /// <summary>
        /// 计划
        /// </summary>
        Current,

        /// <summary>
        /// 集合
        /// </summary>
        Other
    }
}
