using Brireria.Core.Device.Model.JTTraffic;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.Control.JTTraffic
{
    /// <summary>
    /// 交通协议指令经网关透传：请求与应答都是 {"trafficData": 字节数组}，应答首字节为应答指令码
    /// </summary>
    public abstract class JtBaseRepository : brireria.Core.Device.Control.BaseRepository
    {
        /// <summary>
        /// 局部更新内容下载地址，后接局部更新序号
        /// </summary>
        protected const string DOWNLOAD_URL = "/terminal/core/v1/jt/partial/download/";

        protected JtBaseRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        /// <summary>
        /// 发送交通协议指令并取回应答
        /// </summary>
        protected void GetJTData(JTData data, Action<ResultData<JTData>> onResult)
        {
            GatewayProtocol.Instance.PostAsync<JTData>(result => onResult?.Invoke(result), DeviceModel, "/terminal/core/v1/jt/traffic", null, data);
        }

        /// <summary>
        /// 传输协议指令（终端按 UDP 通道处理）
        /// </summary>
        protected void GetJTudpData(JTData data, Action<ResultData<JTData>> onResult)
        {
            GatewayProtocol.Instance.PostAsync<JTData>(result => onResult?.Invoke(result), DeviceModel, "/terminal/core/v1/jt/traffic/udp", null, data);
        }

        /// <summary>
        /// 网关成功且应答带有指令码
        /// </summary>
        protected static bool SuccessData(ResultData<JTData> res, JTData jr)
        {
            return res.IsSuccess && jr?.TrafficData != null && jr.TrafficData.Length > 0;
        }
    }
}
