using Brireria.Base.TrackingPoint.Models;
using Brireria.Base.TrackingPoint.Models.Enums;

namespace Brireria.Base.TrackingPoint.Services
{
    /// <summary>
    /// 埋点服务接口
    /// </summary>
    public interface ITrackingPointServices
    {
        /// <summary>
        /// 记录埋点事件（直接调用，无返回值）
        /// </summary>
        /// <typeparam name="T">埋点属性类型</typeparam>
        /// <param name="eventName">埋点事件名称</param>
        /// <param name="properties">打点属性（强类型对象）</param>
        void Track<T>(TrackingEventName eventName, T properties) where T : BaseTrackingProperties;
    }
}
