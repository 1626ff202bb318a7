/*
 * Forwards black-screen or normal state reads and writes, timed screen-state solutions and the
 * manual or automatic adjustment mode to a repository for the device chosen in the device tree.
 * Only device tree nodes select a device. Until one is chosen, every call returns without invoking
 * its callback. The single instance and its repository are shared by all callers, so a new
 * selection affects them all.
 */
using Brireria.Bll.Model.Device;
using brireria.Core.Device;
using brireria.Core.Device.Control.ScreenStatus;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;

namespace Brireria.Bll.Device.Control
{
    /// <summary>
    /// 屏幕状态（黑屏/正常）服务的全局单例：当前状态、定时方案与调节模式
    /// </summary>
    public class ScreenStatusService
    {
        private static readonly ScreenStatusService _instance = new ScreenStatusService();
        public static ScreenStatusService Instance => _instance;

        /// <summary>
        /// 设备屏幕状态存储库
        /// </summary>
        private IScreenStatusRepository _screenStatusRepository;

        private ScreenStatusService()
        {
        }

        /// <summary>
        /// 更新设备模型
        /// </summary>
        public void SetDeviceModel(TreeItemModel treeItemModel)
        {
            // Non-device nodes are ignored and the earlier repository is kept.
            if (treeItemModel is TreeDeviceItemModel model)
            {
                NLogHelper.LogInfo("设置屏幕状态的设备：" + model.Name);
                // A fresh DeviceControlRepositories is built per selection, and only its
                // screen-status repository is kept.
                DeviceControlRepositories deviceControlRepositories = new(model.DeviceModel);
                _screenStatusRepository = deviceControlRepositories.ScreenStatusRepository;
            }
        }

        public void GetScreenState(Action<ResultData<ScreenStatusData>> onResult)
        {
            _screenStatusRepository?.GetScreenState(onResult);
        }

        public void SetScreenState(ScreenStatusData screenStatusData, Action<ResultData<ScreenStatusData>> onResult)
        {
            _screenStatusRepository?.SetScreenState(screenStatusData, onResult);
        }

        public void GetTimingScreenState(Action<ResultData<ScreenStatusSolution>> onResult)
        {
            _screenStatusRepository?.GetTimingScreenState(onResult);
        }

        public void SetTimingScreenState(ScreenStatusSolution solution, Action<ResultData<object>> onResult)
        {
            _screenStatusRepository?.SetTimingScreenState(solution, onResult);
        }

        /// <summary>
        /// 获取屏幕状态调节模式（手动/自动）
        /// </summary>
        public void GetModel(Action<ResultData<ScreenStatusMode>> onResult)
        {
            // GetModel maps to the repository's GetScreenStatusMode, and SetModel below maps to
            // SetScreenStatusMode.
            _screenStatusRepository?.GetScreenStatusMode(onResult);
        }

        /// <summary>
        /// 设置屏幕状态调节模式（手动/自动）
        /// </summary>
        public void SetModel(ScreenStatusMode screenStatusMode, Action<ResultData<ScreenStatusMode>> onResult)
        {
            _screenStatusRepository?.SetScreenStatusMode(screenStatusMode, onResult);
        }
    }
}
