/*
 * Reaches a device's external peripherals, such as sensors, LoRa and RF settings, through the
 * repository built for the selected device. A device has to be set first, either from a tree item
 * or directly from a DeviceModel. Most methods pass the callback through unchanged, while the LoRa
 * and RF methods turn the repository's result into a plain boolean or into separate success and
 * error callbacks.
 */
using Brireria.Bll.Model.Device;
using brireria.Core.Device;
using brireria.Core.Device.Control.ExternalDevice;
using Brireria.Core.Device.Control.ExternalDevice.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;

namespace Brireria.Bll.Device.Control
{
    public class ExternalDeviceService
    {
        /// <summary>
        /// The shared instance is created once, but the constructor is public, so separate
        /// instances with their own device and repository can also exist.
        /// </summary>
        private static readonly ExternalDeviceService _instance = new ExternalDeviceService();
        public static ExternalDeviceService Instance => _instance;
        /// <summary>
        /// 设备模型
        /// </summary>
        private DeviceModel _deviceModel;
        /// <summary>
        /// 外设存储服务库
        /// </summary>
        private IExternalDeviceRepository? _repository;
        public ExternalDeviceService()
        {
        }

        /// <summary>
        /// Only device tree items are accepted, and a log line is written; other item types leave
        /// the current device unchanged.
        /// </summary>
        public void SetDeviceModel(TreeItemModel treeItemModel)
        {
            // 更新设备
            if (treeItemModel is TreeDeviceItemModel model)
            {
                NLogHelper.LogInfo("设置外设服务设备模型：" + model.Name);
                //存储设备
                _deviceModel = model.DeviceModel;
                //获取设备外设存储库的实例
                DeviceControlRepositories deviceControlRepositories = new DeviceControlRepositories(_deviceModel);
                _repository = deviceControlRepositories.ExternalDeviceRepository;
            }
        }

        /// <summary>
        /// Same as the tree-item overload but takes the device directly, with no type check and no
        /// log line.
        /// </summary>
        public void SetDeviceModel(DeviceModel deviceModel)
        {
            //存储设备
            _deviceModel = deviceModel;
            //获取设备外设存储库的实例
            DeviceControlRepositories deviceControlRepositories = new DeviceControlRepositories(_deviceModel);
            _repository = deviceControlRepositories.ExternalDeviceRepository;
        }

        //获取Mfn几大传感器的信息
        public void GetMFNSensorInfo(Action<ResultData<List<MFNSensorList>>> onResult)
        {
            _repository?.GetMFNSensorInfo(onResult);
        }

        //是否支持Lora
        public void IsSupportLora(Action<bool> isSupport)
        {
            // Reports true only when the query succeeds and the data says the LoRa module exists.
            // A failed query or missing data both report false, and with no device set the
            // callback is never called.
            _repository?.IsSupportLora(loraInfo =>
            {
                if (loraInfo is { IsSuccess: true })
                {
                    var info = loraInfo.Data;
                    if (info is {  IsExisted:true })
                    {
                        isSupport.Invoke(true);
                        return;
                    }
                }
                isSupport.Invoke(false);
            });
        }

        /// <summary>
        /// 获取射频配置数据
        /// </summary>
        public void GetRFInfo(Action<Core.Device.Control.TimeManager.Model.RFManageInfo> onGetSuccess ,Action<object> onGetError )
        {
            // On success the Data is passed on, and it may be null. On failure only the result
            // Code reaches the error callback.
            _repository?.GetRFInfo(result =>{
                if (result.IsSuccess)
                {
                    onGetSuccess.Invoke(result?.Data);
                }
                else
                {
                    onGetError.Invoke(result.Code);
                }
            });
        }

        public void SetRFInfo(Core.Device.Control.TimeManager.Model.RFManageInfo rfManageInfo, Action<object> onSetRfSuccess, Action<object> onSetError)
        {
            // The same split as GetRFInfo: the data returned by the set call goes to the success
            // callback and the Code to the error callback.
            _repository?.SetRFInfo(rfManageInfo, result =>
            {
                if (result.IsSuccess)
                {
                    onSetRfSuccess.Invoke(result.Data);
                }
                else
                {
                    onSetError.Invoke(result.Code);
                }
            });
        }

        #region falldown

        /// <summary>
        /// These sensor calls forward their arguments and callbacks to the repository with no
        /// handling of their own.
        /// </summary>
        public void GetSensorInfo(Action<ResultData<SensorList>> onResult)
        {
            _repository?.GetSensorInfo(onResult);
        }

        public void SetSensorInfo(SensorList reqData, Action<ResultData<SensorList>> onResult)
        {
            _repository?.SetSensorInfo(reqData, onResult);
        }

        public void GetSensorPath(Action<ResultData<SensorCheckPath>> onResult)
        {
            _repository?.GetSensorPath(onResult);
        }

        public void SetSensorUpdateConfig(SensorUpdateConfig reqData, Action<ResultData<SensorUpdateConfig>> onResult)
        {
            _repository?.SetSensorUpdateConfig(reqData, onResult);
        }
        #endregion
    }
}
