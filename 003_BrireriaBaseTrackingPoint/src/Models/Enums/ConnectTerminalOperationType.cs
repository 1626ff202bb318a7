namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 连接终端操作类型
    /// </summary>
    public enum ConnectTerminalOperationType
    {
        /// <summary>
        /// 连接终端
        /// </summary>
        ConnectTerminal,
        
        /// <summary>
        /// 登录终端
        /// </summary>
        LoginTerminal
    }
}
