/*
 * Gives every caller one shared entry point for brightness operations on the device currently
 * selected. SetDeviceModel must run first: it builds the device's control repositories and keeps
 * the brightness repository. Each other method forwards its arguments and callback to that
 * repository unchanged. Until a device is set, every call does nothing and its callback is never
 * invoked.
 */
using Brireria.Bll.Model.Device;
using brireria.Core.Device;
using brireria.Core.Device.Control.Brightness;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;

namespace Brireria.Bll.Device.Control
{
    /// <summary>
    /// 亮度服务的全局单例，又是进行所有亮度子业务模块业务的总入口
    /// </summary>
    public class BrightnessService
    {
        /// <summary>
        /// Created once when the class is first used; the private constructor keeps it the only
        /// instance, so the selected device is shared by all callers.
        /// </summary>
        private static readonly BrightnessService _instance = new BrightnessService();
        public static BrightnessService Instance => _instance;

        /// <summary>
        /// 设备亮度服务存储库
        /// </summary>
        private IBrightnessRepository _brightnessRepository;

        /// <summary>
        /// 设备模型
        /// </summary>
        private DeviceModel _deviceModel;

        private BrightnessService()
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
                // Tree items that are not TreeDeviceItemModel are ignored, and the previous device
                // and repository stay in use.
                NLogHelper.LogInfo("设置设备的亮度参数：" + model.Name);
                //存储设备
                _deviceModel = model.DeviceModel;

                //获取设备初始化控制的参数
                DeviceControlRepositories deviceControlRepositories = new(_deviceModel);
                // A new repository set is built from the device on each selection and replaces the
                // one used for the previous device.
                _brightnessRepository = deviceControlRepositories.BrightnessRepository;
            }
        }

        /// <summary>
        /// 获取亮度模式的数据
        /// </summary>
        public void GetModel(Action<ResultData<BrightnessMode>> onResult)
        {
            // The null-conditional call means that, before any device is selected, the callback is
            // not called at all, so a caller waiting on it receives no answer.
            _brightnessRepository?.GetModel(onResult);
        }

        /// <summary>
        /// 设置亮度的模式
        /// </summary>
        /// <param name="model">亮度模式</param>
        public void SetModel(BrightnessMode model, Action<ResultData<BrightnessMode>> onResult)
        {
            // No check is made here on the mode value; whatever the repository reports is passed
            // straight to the callback.
            _brightnessRepository?.SetModel(model, onResult);
        }

        /// <summary>
        /// 获取设备亮度的值
        /// </summary>
        public void GetScreenBrightness(Action<ResultData<BrightValue>> onResult)
        {
            _brightnessRepository?.GetScreenBrightness(onResult);
        }

        /// <summary>
        /// 设置设备的亮度
        /// </summary>
        /// <param name="brightValue">设置的亮度值</param>
        public void SetScreenBrightness(BrightValue brightValue, Action<ResultData<BrightValue>> onResult)
        {
            _brightnessRepository?.SetScreenBrightness(brightValue, onResult);
        }

        /// <summary>
        /// 获取自动和定时亮度的亮度数据
        /// </summary>
        public void GetBrightnessAcquicent(Action<ResultData<BrightnessAcquicent>> onResult)
        {
            // The same data object serves automatic and scheduled brightness, so the automatic and
            // scheduled screens both depend on this one call.
            _brightnessRepository?.GetBrightnessAcquicent(onResult);
        }

        /// <summary>
        /// 设置自动亮度的亮度数据
        /// </summary>
        /// <param name="brightValue">设置的亮度参数集合</param>
        public void SetBrightnessAcquicent(BrightnessAcquicent brightValue, Action<ResultData<BrightnessAcquicent>> onResult)
        {
            _brightnessRepository?.SetBrightnessAcquicent(brightValue, onResult);
        }

        /// <summary>
        /// 获取自动调节策略数据
        /// </summary>
        public void GetAutoAdjustSolution(Action<ResultData<AutoBrightSolution>> onResult)
        {
            _brightnessRepository?.GetAutoAdjustSolution(onResult);
        }

        /// <summary>
        /// 设置自动调节的策略
        /// </summary>
        /// <param name="policy">需要设置的自动调节策略</param>
        public void SetAutoAdjustSolution(AutoBrightSolution policy, Action<ResultData<AutoBrightSolution>> onResult)
        {
            // Both strategy setters return their own type in the callback, while
            // SetBrightnessPolicy below returns an untyped result.
            _brightnessRepository?.SetAutoAdjustSolution(policy, onResult);
        }

        /// <summary>
        /// 获取定时亮度策略
        /// </summary>
        public void GetTimesAdjustSolution(Action<ResultData<TimesBrightSolution>> onResult)
        {
            _brightnessRepository?.GetTimesAdjustSolution(onResult);
        }

        /// <summary>
        /// 设置定时亮度策略
        /// </summary>
        /// <param name="policy">需要设置的亮度策略</param>
        public void SetTimesAdjustSolution(TimesBrightSolution policy, Action<ResultData<TimesBrightSolution>> onResult)
        {
            _brightnessRepository?.SetTimesAdjustSolution(policy, onResult);
        }

        /// <summary>
        /// 设置亮度策略
        /// </summary>
        /// <param name="policy">亮度策略</param>
        public void SetBrightnessPolicy(BrightSolution policy, Action<ResultData<object>> onResult)
        {
            // Callers receive ResultData<object>, so any data in the reply has to be cast by the
            // caller.
            _brightnessRepository?.SetBrightnessPolicy(policy, onResult);
        }
    }
}
