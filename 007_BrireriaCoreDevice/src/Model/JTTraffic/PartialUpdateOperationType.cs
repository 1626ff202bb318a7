namespace Brireria.Core.Device.Model.JTTraffic
{
    /// <summary>
    /// 局部更新操作类型
    /// </summary>
    public enum PartialUpdateOperationType
    {
        /// <summary>
        /// 移除
        /// </summary>
        Remove,
        /// <summary>
        /// 发送
        /// </summary>
        Send
    }
}
