using Brireria.Base.Utils.Helper;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 运行日志查询请求模型
    /// 设计思路：
    /// 1. 所有查询参数均提供默认值，UI仅覆盖用户可见的字段
    /// 2. 提交时调用 ToDictionary() 转为字典传给HTTP客户端
    /// </summary>
    public class RunRecordQueryRequest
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
        /// 按时间排序：ASC 升序 / DESC 降序
        /// </summary>
        public string TimeSortOrder { get; set; } = "DESC";

        /// <summary>
        /// 查询操作类别（对应 action 字段）
        /// 可由 exec 接口的 action 参数或 errLog 接口的日志列表的 value 查询
        /// </summary>
        public int? OperateCategory { get; set; }

        /// <summary>
        /// 查询操作结果
        /// </summary>
        public int? OperateResult { get; set; }

        /// <summary>
        /// 查询平台类型列表（Web/PAD/手机）
        /// </summary>
        public List<int>? OperatePlatform { get; set; }

        /// <summary>
        /// 转换为字典传给HTTP客户端parameters
        /// 字段名使用 StringHelper.FirstCharToLower 转为首字母小写
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            // Keys follow the property names in camelCase. Renaming a property changes the wire
            // name.
            var dict = new Dictionary<string, string>();

            // 时间范围
            if (StartTime.HasValue) dict.Add(StringHelper.FirstCharToLower(nameof(StartTime)), StartTime.Value.ToString());
            // Missing bounds are left out, so an open-ended range leaves that end unbounded in the
            // request.
            if (EndTime.HasValue) dict.Add(StringHelper.FirstCharToLower(nameof(EndTime)), EndTime.Value.ToString());
            // 分页
            dict.Add(StringHelper.FirstCharToLower(nameof(Page)), Page.ToString());
            // Page and size are always present, with defaults of 1 and 20.
            dict.Add(StringHelper.FirstCharToLower(nameof(PageSize)), PageSize.ToString());
            // 操作类别/结果/平台类型
            if (OperateCategory.HasValue) dict.Add(StringHelper.FirstCharToLower(nameof(OperateCategory)), OperateCategory.Value.ToString());
            if (OperateResult.HasValue) dict.Add(StringHelper.FirstCharToLower(nameof(OperateResult)), OperateResult.Value.ToString());
            // An empty list is treated like null, so no platform filter is applied. Several values
            // are joined into one value, e.g. [0,2] becomes "0,2".
            if (OperatePlatform != null && OperatePlatform.Count > 0)
                dict.Add(StringHelper.FirstCharToLower(nameof(OperatePlatform)), string.Join(",", OperatePlatform));
            // 排序
            dict.Add(StringHelper.FirstCharToLower(nameof(TimeSortOrder)), TimeSortOrder);

            // Sort order is always included, and the default is "DESC".
            return dict;
        }

        /// <summary>
        /// 转换为字符串列表形式（数组格式），用于发送 HTTP 请求时传参
        /// 说明：
        /// - 该方法通常用于需要数组形式 query 参数的场景，例如 OperatePlatform=0&amp;OperatePlatform=1
        /// - 与 ToDictionary 的区别在于：ToDictionary 返回键值对字典，此方法返回可直接追加到 URL 的字符串列表
        /// - 调用方可以直接将返回值作为 URL 查询参数部分，避免再手动拼接逗号形式
        /// </summary>
        /// <returns>包含查询参数的字符串集合，元素格式为 "key=value"</returns>
        public List<string> ToQueryString()
        {
            // This repeats the key for each platform rather than comma-joining it, e.g. [0,2]
            // becomes operatePlatform=0 and operatePlatform=2.
            var queryList = new List<string>();
            // 起止时间
            if (StartTime.HasValue) queryList.Add($"{StringHelper.FirstCharToLower(nameof(StartTime))}={StartTime.Value}");
            // Values are not URL-encoded. This is fine for numbers, but any non-numeric text added
            // later would need escaping.
            if (EndTime.HasValue) queryList.Add($"{StringHelper.FirstCharToLower(nameof(EndTime))}={EndTime.Value}");
            // 分页
            queryList.Add($"{StringHelper.FirstCharToLower(nameof(Page))}={Page}");
            queryList.Add($"{StringHelper.FirstCharToLower(nameof(PageSize))}={PageSize}");
            // 操作类型/结果
            if (OperateCategory.HasValue) queryList.Add($"{StringHelper.FirstCharToLower(nameof(OperateCategory))}={OperateCategory.Value}");
            // Null filters are omitted, so a result of 0 is still sent as a real filter.
            if (OperateResult.HasValue) queryList.Add($"{StringHelper.FirstCharToLower(nameof(OperateResult))}={OperateResult.Value}");
            // 操作平台类型（支持多选 0=Web/PC端, 1=PAD端, 2=手机端）
            if (OperatePlatform != null)
            {
                // An empty list adds nothing, which matches the dictionary form's "no platform
                // filter".
                foreach (var platform in OperatePlatform)
                    queryList.Add($"{StringHelper.FirstCharToLower(nameof(OperatePlatform))}={platform}");
            }
            // 排序字段
            queryList.Add(StringHelper.FirstCharToLower(nameof(TimeSortOrder)) + "=" + TimeSortOrder);
            // Order follows the insertion order and ends with the sort key.
            return queryList;
        }
    }
}
