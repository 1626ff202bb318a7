using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums;

/// <summary>
/// 取播策略
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum PickPolicy
{
    /// <summary>
    /// 顺序播放
    /// </summary>
    ORDER, //   - 单个顺序播放，满足约束条件的在规划周期内必须播放
    /// <summary>
    /// The _n variants drop entries that fail their constraints. CopyOfPickPolicy depends on this
    /// order.
    /// </summary>
    ORDER_n, //   - 单个顺序播放，在规划周期内必须去掉不满足约束条件的播放
    RANDOM_ORDER, //   - 单个顺序播放，在规划周期内随机播放，满足约束条件的必须播放
    RANDOM_ORDER_n, //   - 单个顺序播放，在规划周期内随机播放，去掉不满足约束条件的播放
    RANDOM, //   - 单个随机播放，满足约束条件的必须播放
    RANDOM_n, //   - 单个随机播放，在规划周期内去掉不满足约束条件的播放
    RANDOM_ESCAPE_n //   - 单个随机播放，在规划周期内不重复地随机播放，去掉不满足约束条件的播放
}
