/*
 * Holds solutions and their partial-update ids; both lists start empty, so an unset PartialUpdates
 * serializes as an empty array rather than being absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace brireria.Core.Device.Model.Publish;

public class SolutionListData
{
    /// <summary>
    /// 方案列表
    /// </summary>
    [JsonProperty("solutions")]
    public List<SolutionData> Solutions { get; set; } = new List<SolutionData>();

    /// <summary>
    /// 部分更新标识列表(该字段是可选字段，如果该字段没有，则默认是全部更新，删除现有方案，如果该字段存在, 则，只会删除字段中包含方案原有方案，比如：1,2,3,如果原有方案中包含1,则会更新1这个方案，删除2，更新3这个方案)
    /// </summary>
    [JsonProperty("partialUpdates")]
    public List<int> PartialUpdates { get; set; } = new List<int>();
}
