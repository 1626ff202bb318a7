/*
 * Answers external-device requests locally with fixed data instead of contacting the device.
 * Sensor lists come from ProductModelConfigHelper, and the setters report success with the request
 * object as the payload. Every reply passes through the inherited ToUiThread rather than calling
 * onResult directly. Some getters reply at once, while others reply after a one-second Task.Delay.
 */
using System.Runtime.CompilerServices;
using Brireria.Core.Device.Control.ExternalDevice.Model;
using Brireria.Core.Device.Control.TimeManager.Model;
using brireria.Core.Device.Control;
using brireria.Core.Device.Control.ExternalDevice;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.Util;


namespace Brireria.Core.Device.Control.ExternalDevice
{
    public class DemoExternalDeviceRepository : BaseRepository, IExternalDeviceRepository
    {
        public DemoExternalDeviceRepository(DeviceModel deviceModel) : base(deviceModel)
        {

        }

        public void GetMFNSensorInfo(Action<ResultData<List<MFNSensorList>>> onResult)
        {
            // Reads the configured list synchronously and replies before the method returns.
            var sensorList = ProductModelConfigHelper.GetMFNSensorInfo();
            ToUiThread(onResult, ResultData<List<MFNSensorList>>.Success(sensorList));
        }

        public void GetRFInfo(Action<ResultData<RFManageInfo>> onResult)
        {
            // The continuation runs about a second later on a scheduler chosen by ContinueWith,
            // not on the caller's thread, so the reply goes through ToUiThread. Each call returns
            // a new, empty RFManageInfo.
            Task.Delay(1000).ContinueWith(_ => ToUiThread(onResult, ResultData<RFManageInfo>.Success(new RFManageInfo())));
        }

        public void GetSensorInfo(Action<ResultData<SensorList>> onResult)
        {
            // The list is read at call time, before the delay, so only the reply is delayed.
            var sensorList = ProductModelConfigHelper.GetSensorList();
            Task.Delay(1000).ContinueWith(_ => ToUiThread(onResult, ResultData<SensorList>.Success(sensorList)));

        }

        public void GetSensorPath(Action<ResultData<SensorCheckPath>> onResult)
        {
        }

        public void IsSupportLora(Action<ResultData<LoraInfo>> onResult)
        {
            // Reports success with a null payload, so callers have to handle a successful result
            // that carries no LoraInfo.
            Task.Delay(1000).ContinueWith(_ => ToUiThread(onResult, ResultData<LoraInfo>.Success(null)));
		}

		public void SetRFInfo(RFManageInfo reqData, Action<ResultData<object>> onResult)
		{
            // Replies at once, with the request itself as the successful payload.
            ToUiThread(onResult, ResultData<object>.Success(reqData));
		}

		public void SetSensorInfo(SensorList reqData, Action<ResultData<SensorList>> onResult)
		{
            ToUiThread(onResult, ResultData<SensorList>.Success(reqData));
        }

        public void SetSensorUpdateConfig(SensorUpdateConfig reqData, Action<ResultData<SensorUpdateConfig>> onResult)
        {
			ToUiThread(onResult, ResultData<SensorUpdateConfig>.Success(reqData));
		}
	}
}
