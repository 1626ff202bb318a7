// 源类型版本
namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 输入源版本
    /// </summary>
    public enum InputSourceVersion
    {
        /// <summary>
        /// Selects which input source scheme applies; V1 pairs with InputSourceV1.
        /// </summary>
        V1 = 0, //V1
        V2 = 1    //V2
    }
}
