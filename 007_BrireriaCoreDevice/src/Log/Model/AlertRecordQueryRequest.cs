/*
 * Collects the time range, paging, sort order and filters for an alert record query, defaulting to
 * page 1, 20 rows and both sorts "DESC". ToDictionary flattens these into string key/value pairs
 * for the HTTP client. Each key is the property name passed through StringHelper.FirstCharToLower,
 * and unset optional values are left out.
 */
using Brireria.Base.Utils.Helper;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 日志查询请求模型
    /// 设计思路：
    /// 1. 所有查询参数均提供默认值，UI仅覆盖用户可见的字段
    /// 2. 提交时调用 ToDictionary() 转为字典传给HTTP客户端
    /// </summary>
    public class AlertRecordQueryRequest
    {
        /// <summary>
        /// 查询开始时间戳，单位：毫秒
        /// </summary>
        public long? StartTime { get; set; }

        /// <summary>
        /// 查询结束时间戳，单位：毫秒
        /// </summary>
        public long? EndTime { get; set; }

        /// <summary>
        /// 当前查询页码，从1开始
        /// </summary>
        public int Page { get; set; } = 1;

        /// <summary>
        /// 每页数据量
        /// </summary>
        public int PageSize { get; set; } = 20;

        /// <summary>
        /// 按报警恢复时间排序：ASC升序 / DESC降序
        /// </summary>
        public string? AlterRecoverTimeSort { get; set; } = "DESC";

        /// <summary>
        /// 按创建时间排序：ASC升序 / DESC降序
        /// </summary>
        public string? AlterTimeSort { get; set; } = "DESC";

        /// <summary>
        /// 操作类别：按exec接口的type参数筛选
        /// </summary>
        public int? OperateCategory { get; set; }

        /// <summary>
        /// 操作动作：按exec接口的action参数筛选
        /// </summary>
        public int? OperateAction { get; set; }

        /// <summary>
        /// 转换为字典传给HTTP客户端parameters
        /// 字段名使用 StringHelper.FirstCharToLower 转为首字母小写
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            // A new dictionary is built on each call, so later changes to the request do not
            // affect one already returned.
            var dict = new Dictionary<string, string>();
            // 时间范围
            if (StartTime.HasValue) dict.Add(StringHelper.FirstCharToLower(nameof(StartTime)), StartTime.Value.ToString());
            // Null time bounds are omitted, not sent as empty values. With only EndTime set and
            // the other defaults, the result has five entries: end time, page "1", page size "20",
            // and both sorts "DESC".
            if (EndTime.HasValue) dict.Add(StringHelper.FirstCharToLower(nameof(EndTime)), EndTime.Value.ToString());
            // 分页
            dict.Add(StringHelper.FirstCharToLower(nameof(Page)), Page.ToString());
            // Page and size are always added, with no range check here, so a zero or negative
            // value is sent unchanged.
            dict.Add(StringHelper.FirstCharToLower(nameof(PageSize)), PageSize.ToString());
            // 排序
            if (AlterRecoverTimeSort != null) dict.Add(StringHelper.FirstCharToLower(nameof(AlterRecoverTimeSort)), AlterRecoverTimeSort.ToString());
            // Setting a sort to null drops its key. Any non-null string is passed through as it
            // is, not only "ASC" or "DESC".
            if (AlterTimeSort != null) dict.Add(StringHelper.FirstCharToLower(nameof(AlterTimeSort)), AlterTimeSort.ToString());
            // 操作类别/动作
            if (OperateCategory.HasValue) dict.Add(StringHelper.FirstCharToLower(nameof(OperateCategory)), OperateCategory.Value.ToString());
            // Category and action filters are added only when set, so by default no filter keys
            // are sent.
            if (OperateAction.HasValue) dict.Add(StringHelper.FirstCharToLower(nameof(OperateAction)), OperateAction.Value.ToString());

            // Keys appear in insertion order: time range, paging, sorts, then filters.
            return dict;
        }
    }
}
