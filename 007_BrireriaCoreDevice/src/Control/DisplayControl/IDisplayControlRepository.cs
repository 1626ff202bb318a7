/*
 * Declares the display-control contract, whose methods all report back through an onResult
 * callback instead of returning a value. It also declares a factory that decides whether a device
 * gets an implementation at all. Callers must null-check what the factory returns before using it.
 */
using System;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace Brireria.Core.Device.Control.DisplayControl
{
    /// <summary>
    /// Display控制
    /// </summary>
    public interface IDisplayControlRepository
    {
        /// <summary>
        /// 获取显示控制模式
        /// </summary>
        void GetDisplayControlMode(Action<ResultData<Model.DisplayControlModel.ControlMode>> onResult);

        /// <summary>
        /// 设置显示控制模式
        /// </summary>
        void SetDisplayControlMode(Model.DisplayControlModel.ControlMode mode, Action<ResultData<object?>> onResult);

        /// <summary>
        /// 设置纯色测试图
        /// </summary>
        void SetSolidColorTest(Model.DisplayControlModel.SolidColorTest mode, Action<ResultData<object?>> onResult);

        /// <summary>
        /// 设置渐变图测试图
        /// </summary>
        void SetGradientTest(Model.DisplayControlModel.GradientTest mode, Action<ResultData<object?>> onResult);

        /// <summary>
        /// 设置网格图测试图
        /// </summary>
        void SetGridTest(Model.DisplayControlModel.GridTest mode, Action<ResultData<object?>> onResult);

        /// <summary>
        /// 关闭测试图
        /// </summary>
        void CloseTest(Action<ResultData<object?>> onResult);
    }

    /// <summary>
    /// The type is internal, so code outside this assembly has to get an IDisplayControlRepository
    /// some other way.
    /// </summary>
    internal class DisplayControlRepositoryFactory
    {
        /// <summary>
        /// A BaseDeviceModel that is not a DeviceModel returns null without logging. A DeviceModel
        /// whose HTTPS entrance port differs logs the actual port and then also returns null.
        /// </summary>
        public static IDisplayControlRepository? Create(BaseDeviceModel baseDeviceModel)
        {
            //底层默认用的 16674 端口
            if (baseDeviceModel is DeviceModel deviceModel)
            {
                // An exact equality check against the DeviceModel constant; any other port, even a
                // nearby one, is rejected.
                if (deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
                {
                    return new DisplayControlRepository(deviceModel);
                }
                // The logged value is the device's actual port, so the log shows what was found
                // instead of what was expected.
                Base.Log.NLogHelper.LogError($"网关端口不等于16674：{deviceModel.TerminalEntrancePortHttps}");
            }

            return null;
        }
    }
}
