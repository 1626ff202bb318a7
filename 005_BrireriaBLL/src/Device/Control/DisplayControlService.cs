/*
 * Gives every caller one shared entry point for display control on the device currently selected:
 * normal or cleared display mode, and solid, gradient and grid test patterns. SetDeviceModel must
 * run first to keep the display control repository; the other methods build a small model from
 * their arguments and forward it with the callback. Blank-screen requests go through
 * ScreenStatusService instead of this repository.
 */
using Brireria.Bll.Model.Device;
using brireria.Core.Device;
using brireria.Core.Device.Control.CommonModel;
using Brireria.Core.Device.Control.DisplayControl;
using Brireria.Core.Device.Control.DisplayControl.Model;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;

namespace Brireria.Bll.Device.Control
{
    /// <summary>
    /// 画面控制服务的全局单例，又是进行所有画面控制子业务模块业务的总入口
    /// </summary>
    public class DisplayControlService
    {
        /// <summary>
        /// Created once when the class is first used; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly DisplayControlService _instance = new DisplayControlService();
        public static DisplayControlService Instance => _instance;

        /// <summary>
        /// 设备控制模式服务存储库
        /// </summary>
        private IDisplayControlRepository _displayControlRepository;

        /// <summary>
        /// 设备模型
        /// </summary>
        private DeviceModel _deviceModel;

        private DisplayControlService()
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
                NLogHelper.LogInfo("画面控制：" + model.Name);

                //存储设备
                _deviceModel = model.DeviceModel;

                //获取设备初始化控制的参数
                DeviceControlRepositories deviceControlRepositories = new(_deviceModel);
                // A new repository is built for each selected device; tree items of other types
                // leave the previous one in place.
                _displayControlRepository = deviceControlRepositories.DisplayControlRepository;
            }
        }

        /// <summary>
        /// 设置设备的控制模式，正常和清空
        /// </summary>
        public void SetDisplayControlMode(int type, Action<ResultData<object>> onResult)
        {
            // The type value is copied into State without a range check.
            var controlMode = new DisplayControlModel.ControlMode();
            controlMode.State = type;
            _displayControlRepository?.SetDisplayControlMode(controlMode, onResult);
        }

        /// <summary>
        /// 设置黑屏值
        /// </summary>
        /// <param name="isNormal">画面正常，清空</param>
        public void SetBlackScreenValue(bool isNormal, Action<ResultData<ScreenStatusData>> onResult)
        {
            // This call uses ScreenStatusService's own device selection, not the device held here.
            var screenStatusData = new ScreenStatusData();
            if (isNormal)
            {
                // The enum name is upper-cased and sent as text, for example "NORMAL" or "BLANK".
                screenStatusData.Status = CommonEnum.StatusModel.NORMAL.ToString().ToUpper();
            }
            else
            {
                screenStatusData.Status = CommonEnum.StatusModel.BLANK.ToString().ToUpper();
            }

            ScreenStatusService.Instance.SetScreenState(screenStatusData, onResult);
        }

        /// <summary>
        /// 设置纯色测试
        /// </summary>
        /// <param name="color">标准色板颜色值</param>
        public void SetSolidColorTest(int color, Action<ResultData<object>> onResult)
        {
            var solidColorTest = new DisplayControlModel.SolidColorTest();
            // Removes the 0x01000000 part of the palette value, so 0x01FF0000 becomes 0xFF0000.
            solidColorTest.Color = color - 0x01000000;//转化为16进制的颜色值
            _displayControlRepository?.SetSolidColorTest(solidColorTest, onResult);
        }

        /// <summary>
        /// 设置渐变测试
        /// </summary>
        /// <param name="color">标准色板颜色值</param>
        /// <param name="orientation">渐变方向</param>
        public void SetGradientTest(int color, int orientation, Action<ResultData<object>> onResult)
        {
            var gradientTest = new DisplayControlModel.GradientTest();
            // The same conversion as the solid colour test, for example 0x0100FF00 becomes
            // 0x00FF00.
            gradientTest.Color = color - 0x01000000;//转化为16进制的颜色值
            gradientTest.GradientOrientation = orientation;
            _displayControlRepository?.SetGradientTest(gradientTest, onResult);
        }

        /// <summary>
        /// 设置网格测试
        /// </summary>
        /// <param name="gridMode">网格方式</param>
        public void SetGridTest(int gridMode, Action<ResultData<object>> onResult)
        {
            var gridTest = new DisplayControlModel.GridTest();
            // The grid mode is passed on as Multiple without any change.
            gridTest.Multiple = gridMode;
            _displayControlRepository?.SetGridTest(gridTest, onResult);
        }

        /// <summary>
        /// 关闭测试
        /// </summary>
        public void CloseTest(Action<ResultData<object>> onResult)
        {
            // Asks the device to stop the test pattern it is currently showing; nothing happens
            // before a device is selected.
            _displayControlRepository?.CloseTest(onResult);
        }
    }
}
