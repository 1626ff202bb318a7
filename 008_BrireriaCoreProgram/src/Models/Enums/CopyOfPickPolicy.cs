/*
 * Mirrors PickPolicy one to one. Each member takes the PickPolicy value of the same name, so a
 * cast between the two keeps its meaning and JSON carries the same names.
 */
namespace Brireria.Core.Program.Models.Enums
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>  
    /// 取播策略  
    /// </summary>  
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CopyOfPickPolicy
    {
        ORDER = PickPolicy.ORDER,     //   - 单个顺序播放，满足约束条件的在规划周期内必须播放

        ORDER_n = PickPolicy.ORDER_n,    //   - 单个顺序播放，在规划周期内必须去掉不满足约束条件的播放

        RANDOM_ORDER = PickPolicy.RANDOM_ORDER,     //   - 单个顺序播放，在规划周期内随机播放，满足约束条件的必须播放

        RANDOM_ORDER_n = PickPolicy.RANDOM_ORDER_n, //   - 单个顺序播放，在规划周期内随机播放，去掉不满足约束条件的播放

        RANDOM = PickPolicy.RANDOM,          //   - 单个随机播放，满足约束条件的必须播放

        RANDOM_n = PickPolicy.RANDOM_n,        //   - 单个随机播放，在规划周期内去掉不满足约束条件的播放

        RANDOM_ESCAPE_n = PickPolicy.RANDOM_ESCAPE_n,   //   - 单个随机播放，在规划周期内不重复地随机播放，去掉不满足约束条件的播放
    }
}
