namespace Brireria.Base.Network
{
    /// <summary>
    /// 搜索回包回调：解析出的设备sn与回包来源IP
    /// </summary>
    public delegate void SearchListener(string sn, string hostName);

    /// <summary>
    /// 带sn的UDP包入队回调（入队时刻，UTC）
    /// </summary>
    public delegate void SearchDatagramQueuedListener(string sn, string hostName, DateTime receivedAtUtc);

    /// <summary>
    /// UDP搜索包的组包与解析
    /// </summary>
    public interface IUdpPackageConvert
    {
        /// <summary>
        /// 组一个UDP包，buffer为空时只有包头
        /// </summary>
        byte[] OnCreatePackage(byte[] buffer = null, int offset = 0, int count = 0);

        /// <summary>
        /// 解析回包，返回设备sn；不匹配时返回空串
        /// </summary>
        string OnParsePackage(byte[] buffer);
    }
}
