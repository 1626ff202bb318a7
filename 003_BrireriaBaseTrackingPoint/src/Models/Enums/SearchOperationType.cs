namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// IP搜索操作类型
    /// </summary>
    public enum SearchOperationType
    {
        /// <summary>
        /// IP搜索
        /// </summary>
        IpSearch,
        
        /// <summary>
        /// IP地址段搜索
        /// </summary>
        IpRangeSearch
    }
}
