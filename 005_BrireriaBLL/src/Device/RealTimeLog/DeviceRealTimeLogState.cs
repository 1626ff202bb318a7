using System.Collections.ObjectModel;
using Brireria.Base.Network;

namespace Brireria.Bll.Device.RealTimeLog
{
    /// <summary>
    /// 设备实时日志状态
    /// </summary>
    public class DeviceRealTimeLogState
    {
        /// <summary>
        /// 设备SN
        /// </summary>
        public string SN { get; set; } = string.Empty;

        /// <summary>
        /// 是否正在调试
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// 当前调试类型
        /// </summary>
        public int LogType { get; set; }

        /// <summary>
        /// 本地IP地址
        /// </summary>
        public string LocalIp { get; set; } = string.Empty;

        /// <summary>
        /// 监听端口
        /// </summary>
        public int Port { get; set; } = 8000;

        /// <summary>
        /// 打印内容搜索关键字
        /// </summary>
        public string SearchKeyword { get; set; } = string.Empty;

        /// <summary>
        /// 日志集合（每个设备独立）
        /// </summary>
        public ObservableCollection<RealTimeLogEntry> Logs { get; set; } = new ObservableCollection<RealTimeLogEntry>();

        /// <summary>
        /// 每个设备独立的 TCP 服务器实例
        /// 用于接收该设备发送的日志数据
        /// </summary>
        public TcpServer ServerInstance { get; set; }
    }
}
