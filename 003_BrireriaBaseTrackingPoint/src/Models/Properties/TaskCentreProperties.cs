using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    /// <summary>
    /// 任务中心埋点属性
    /// </summary>
    public class TaskCentreProperties : BaseTrackingProperties
    {
    }
}
