using Brireria.Bll.Model.Device;
using Brireria.UI.MonitorControl.Models;

namespace Brireria.UI.MonitorControl.ViewModel.Home
{
    /// <summary>
    /// Contract for a settings page: OnAttached may refuse display, OnReadBack loads values from
    /// the hardware, and OnApply writes them back.
    /// </summary>
    public interface ISettingControlViewModel
    {
        /// <summary>
        /// 设置界面显示事件
        /// </summary>
        /// <param name="treeItemModel"></param>
        /// <param name="parameter"></param>
        /// <returns>true:允许显示，否则阻止界面显示</returns>
        bool OnAttached(TreeItemModel treeItemModel, Dictionary<string, object> parameter);

        /// <summary>
        /// 设置窗口列表更新事件
        /// </summary>
        /// <param name="onUpdateParentHandle"></param>
        void SetOnUpdateParentHandle(Action<MonitorHomeSettingUpdateInfo> onUpdateParentHandle);

        /// <summary>
        /// 获取标题
        /// </summary>
        /// <returns></returns>
        string GetTitle();

        /// <summary>
        /// 从硬件读取设备设置项
        /// </summary>
        /// <returns></returns>
        Task<bool> OnReadBack();

        /// <summary>
        /// 提交设置到硬件
        /// </summary>
        /// <returns></returns>
        Task<bool> OnApply();
    }
}
