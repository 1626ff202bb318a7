/*
 * One parent-to-child Guid link read from the old database; ChildrenV2 holds a second child where
 * a mapping has one.
 */
namespace Brireria.Bll.OldVersionUpgrade
{
    /// <summary>
    /// 旧数据库中的一条父子映射关系（如节目→场景、页面→窗口与窗口容器）
    /// </summary>
    public class OldRelation
    {
        public Guid Parent { get; set; }

        public Guid Children { get; set; }

        /// <summary>
        /// 第二个子项（页面→窗口容器映射时为窗口容器）
        /// </summary>
        public Guid ChildrenV2 { get; set; }
    }
}
