/*
 * Gives every caller one shared entry point for colour temperature operations on the device
 * currently selected. SetDeviceModel must run first to build the device's repositories and keep
 * the colour temperature one. The other three methods forward their callbacks to it, and they do
 * nothing while no device is set.
 */
using Brireria.Bll.Model.Device;
using brireria.Core.Device;
using brireria.Core.Device.Control.ColorTemperature;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;

namespace Brireria.Bll.Device.Control
{
    /// <summary>
    /// 色温服务的全局单例，又是进行所有色温子业务模块业务的总入口
    /// </summary>
    public class ColorTemperatureService
    {
        /// <summary>
        /// Created once when the class is first used; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly ColorTemperatureService _instance = new ColorTemperatureService();
        public static ColorTemperatureService Instance => _instance;

        /// <summary>
        /// 设备色温服务存储库
        /// </summary>
        private IColorTemperatureRepository _colorTemperatureRepository;

        /// <summary>
        /// 设备模型
        /// </summary>
        private DeviceModel _deviceModel;

        private ColorTemperatureService()
        {
        }

        /// <summary>
        /// 更新设备模型
        /// </summary>
        /// <param name="treeItemModel">TreeItemModel的实例</param>
        public void SetDeviceModel(TreeItemModel treeItemModel)
        {
            // 更新设备
            if (treeItemModel is TreeDeviceItemModel model)
            {
                // Tree items of any other type are ignored, and the previous device stays active.
                NLogHelper.LogInfo("设置色温的设备：" + model.Name);
                //存储设备
                _deviceModel = model.DeviceModel;

                //获取设备初始化控制的参数
                DeviceControlRepositories deviceControlRepositories = new(_deviceModel);
                // A new repository is built on each selection, replacing the previous device's.
                _colorTemperatureRepository = deviceControlRepositories.ColorTemperatureRepository;
            }
        }

        /// <summary>
        /// 获取设备的色温范围
        /// </summary>
        public void GetColorTemperatureRange(Action<ResultData<ColorTemperatureDataRange>> onResult)
        {
            // The range can be read before SetColorTemperature so that values can be kept within
            // what the device reports; this method itself does no clamping.
            _colorTemperatureRepository?.GetColorTemperatureRange(onResult);
        }

        /// <summary>
        /// 获取设备的色温数据
        /// </summary>
        public void GetColorTemperature(Action<ResultData<ColorTemperatureData>> onResult)
        {
            _colorTemperatureRepository?.GetColorTemperature(onResult);
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="colorTemperatureData">色温的参数</param>
        public void SetColorTemperature(ColorTemperatureData colorTemperatureData, Action<ResultData<ColorTemperatureData>> onResult)
        {
            // The data goes to the device as given, with no range check in this layer.
            _colorTemperatureRepository?.SetColorTemperature(colorTemperatureData, onResult);
        }
    }
}
