using Brireria.Core.Device.Control.DisplayControl.Model;
using brireria.Core.Device.Model.Protocol;
using System;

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
        void GetDisplayControlMode(Action<ResultData<DisplayControlModel.ControlMode>> onResult);
        /// <summary>
        /// 设置显示控制模式
        /// </summary>
        void SetDisplayControlMode(DisplayControlModel.ControlMode mode, Action<ResultData<object>> onResult);

        /// <summary>
        /// 设置纯色测试图
        /// </summary>
        void SetSolidColorTest(DisplayControlModel.SolidColorTest mode, Action<ResultData<object>> onResult);
        /// <summary>
        /// 设置渐变图测试图
        /// </summary>
        void SetGradientTest(DisplayControlModel.GradientTest mode, Action<ResultData<object>> onResult); 
        /// <summary>
        /// 设置网格图测试图
        /// </summary>
        void SetGridTest(DisplayControlModel.GridTest mode, Action<ResultData<object>> onResult);
        /// <summary>
        /// 关闭测试图
        /// </summary>
        void CloseTest(Action<ResultData<object>> onResult);
    }
}
