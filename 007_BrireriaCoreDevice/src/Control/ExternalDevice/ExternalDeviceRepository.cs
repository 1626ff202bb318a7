/*
 * Reads and writes terminal peripheral settings through the gateway. Each public method maps to
 * one sub-path under the peripheral root: reads use GET, and writes POST their request model. The
 * gateway's result is passed unchanged to the caller's callback.
 */
using System;
using System.Collections.Generic;
using Brireria.Core.Device.Control.ExternalDevice.Model;
using Brireria.Core.Device.Control.TimeManager.Model;
using brireria.Core.Device.Control;
using brireria.Core.Device.Control.ExternalDevice;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.Control.ExternalDevice
{
    /// <summary>
    /// 外接设备（多功能卡传感器、射频、LoRa），经网关读写；结果原样交给回调
    /// </summary>
    public class ExternalDeviceRepository : BaseRepository, IExternalDeviceRepository
    {
        /// <summary>
        /// Root of every path in this class. The /rf and /sensor sub-paths each serve both a read
        /// and a write, with the HTTP verb choosing which.
        /// </summary>
        private const string Peripheral = "/terminal/core/v1/peripheral";

        public ExternalDeviceRepository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        /// <summary>
        /// The gateway always receives a non-null lambda, so a null onResult simply discards the
        /// result instead of failing.
        /// </summary>
        private void Get<T>(string path, Action<ResultData<T>> onResult) =>
            GatewayProtocol.Instance.GetAsync<T>(result => onResult?.Invoke(result), DeviceModel, path);

        /// <summary>
        /// Uses the same callback wrapping as Get; data goes out with the POST, and the null
        /// argument is forwarded unchanged.
        /// </summary>
        private void Post<T>(string path, object data, Action<ResultData<T>> onResult) =>
            GatewayProtocol.Instance.PostAsync<T>(result => onResult?.Invoke(result), DeviceModel, path, null, data);

        public void GetMFNSensorInfo(Action<ResultData<List<MFNSensorList>>> onResult) => Get(Peripheral + "/mfn/sensor", onResult);

        public void GetRFInfo(Action<ResultData<RFManageInfo>> onResult) => Get(Peripheral + "/rf", onResult);

        public void GetSensorInfo(Action<ResultData<SensorList>> onResult) => Get(Peripheral + "/sensor", onResult);

        public void GetSensorPath(Action<ResultData<SensorCheckPath>> onResult) => Get(Peripheral + "/sensor/path", onResult);

        public void IsSupportLora(Action<ResultData<LoraInfo>> onResult) => Get(Peripheral + "/lora", onResult);

        /// <summary>
        /// Answered as ResultData&lt;object&gt;, whereas the two sensor writes are typed with their
        /// own request models.
        /// </summary>
        public void SetRFInfo(RFManageInfo reqData, Action<ResultData<object>> onResult) => Post(Peripheral + "/rf", reqData, onResult);

        public void SetSensorInfo(SensorList reqData, Action<ResultData<SensorList>> onResult) => Post(Peripheral + "/sensor", reqData, onResult);

        public void SetSensorUpdateConfig(SensorUpdateConfig reqData, Action<ResultData<SensorUpdateConfig>> onResult) => Post(Peripheral + "/sensor/update", reqData, onResult);
    }
}
