/*
 * Base for traffic-protocol repositories. Command bytes are posted through the gateway on one of
 * two paths. SuccessData checks that a reply is long enough, and SetResultInvoke turns a parse
 * result into the caller's ResultData with a chosen code. Partial updates go to their own endpoint
 * and reduce to a bool result.
 */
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
        /// 网关成功且应答至少有 minLength 个字节（首字节为应答指令码）
        /// </summary>
        protected static bool SuccessData(ResultData<JTData> res, JTData jr, int minLength = 1)
        {
            // Example: with minLength 3, a two-byte reply fails even when the gateway succeeded. A
            // null jr or a null TrafficData fails as well.
            return res.IsSuccess && jr?.TrafficData != null && jr.TrafficData.Length >= minLength;
        }

        /// <summary>
        /// 把解析结果交给回调：有数据时带网关的 code，否则网关成功时为无法识别的应答
        /// </summary>
        protected static void SetResultInvoke<T>(ResultData<JTData> res, Action<ResultData<T>> onResult, T data)
        {
            // There are three cases. If parsed data is present, the gateway code is kept. If there
            // is no data after a successful gateway call, the code becomes
            // DEVICE_RESPONSE_CODE_NOT_RECOGNIZED. If there is no data after a failed call, the
            // failure code is kept. The message, raw data and Sn are always copied from res.
            int code = data != null ? res.Code : res.IsSuccess ? ErrorCodes.DEVICE_RESPONSE_CODE_NOT_RECOGNIZED : res.Code;
            onResult?.Invoke(ResultData<T>.Create(code, data, res.OriginalMessage, res.OriginalData, res.Sn));
        }

        /// <summary>
        /// 删除或下发一个局部更新（index 为局部更新序号，下发时带内容）
        /// </summary>
        protected void PartialUpdate(int index, PartialUpdateOperationType operationType, Action<ResultData<bool>> onResult, byte[] data = null)
        {
            // operation carries the enum member's name, not its number. content stays null when no
            // bytes are passed.
            var body = new { index, operation = operationType.ToString(), content = data };
            GatewayProtocol.Instance.PostAsync<object>(result =>
            {
                // The gateway's object payload is dropped: success becomes true, and failure keeps
                // the gateway's code and message.
                onResult?.Invoke(result.IsSuccess
                    ? ResultData<bool>.Success(true, result.OriginalMessage, result.OriginalData, result.Sn)
                    : ResultData<bool>.Error(result.Code, result.OriginalMessage, result.OriginalData, result.Sn));
            }, DeviceModel, "/terminal/core/v1/jt/partial", null, body);
        }
    }
}
