namespace Brireria.Core.Program.Models.Enums
{
    /// <summary>
    /// 拖动类型
    /// </summary>
    public enum DragTypeEnum
    {
        /// <summary>
        /// 添加操作拖动
        /// </summary>
        Add,

        /// <summary>
        /// 编辑
        /// </summary>
        Edit,

        /// <summary>
        /// 上下拖动
        /// </summary>
        UpdownDrag,

        /// <summary>
        /// 左右拖动
        /// </summary>
        HorDrag,

        /// <summary>
        /// 未知
        /// </summary>
        Unknown
    }
}
