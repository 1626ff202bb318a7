/*
 * Forwards traffic-screen partial-update, text-box and virtual-connection calls to a repository
 * built for one device. SetDeviceModel must run first. Until then every method hits a
 * null-conditional call on _jtRepository, so the request is silently dropped and its callback
 * never fires. The single shared instance is created eagerly when the class is first used, so
 * changing the device redirects every caller at once.
 */
using Brireria.Base.Log;
using Brireria.Core.Device.Control.JTTraffic;
using Brireria.Core.Device.Model.JTTraffic;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace Brireria.Bll.JTTraffic
{
    /// <summary>
    /// 交通屏局部更新服务的全局单例：局部更新文件、文本板与虚拟连接板信息的总入口
    /// </summary>
    public class PartialUpdateService
    {
        private static readonly PartialUpdateService _instance = new PartialUpdateService();
        public static PartialUpdateService Instance => _instance;

        /// <summary>
        /// 交通指令存储库
        /// </summary>
        private IJTRepository _jtRepository;

        private PartialUpdateService()
        {
        }

        /// <summary>
        /// 更新设备；这是共享实例，切换后所有调用方都作用于新设备
        /// </summary>
        public void SetDeviceModel(DeviceModel deviceModel)
        {
            // A null model returns early and keeps the previous device's repository rather than
            // clearing it.
            if (deviceModel == null)
            {
                return;
            }

            NLogHelper.LogInfo("局部更新的设备：" + deviceModel.Sn);
            DeviceControlRepositories deviceControlRepositories = new(deviceModel);
            // Only the traffic repository is kept; the DeviceControlRepositories object built for
            // this model is a local that goes out of scope here.
            _jtRepository = deviceControlRepositories.JTRepository;
        }

        /// <summary>
        /// 获取设备上的局部更新文件清单
        /// </summary>
        public void GetPartialUpdate(Action<ResultData<JtFileInfo>> onResult)
        {
            _jtRepository?.GetFileNameList(JtFileType.PartialUpdate, onResult);
        }

        /// <summary>
        /// 下发局部更新到指定序号
        /// </summary>
        public void SetPartialUpdate(int index, byte[] playData, Action<ResultData<bool>> onResult)
        {
            // playData and index are passed through as given; no size or range check happens at
            // this level.
            _jtRepository?.SendPartialUpdate(index, playData, onResult);
        }

        /// <summary>
        /// 删除指定序号的局部更新
        /// </summary>
        public void RemovePartialUpdate(int index, Action<ResultData<bool>> onResult)
        {
            _jtRepository?.RemovePartialUpdate(index, onResult);
        }

        public void GetTextBoxInfo(Action<ResultData<TextBoxInfo>> onResult)
        {
            _jtRepository?.GetTextBoxInfo(onResult);
        }

        public void SetTextBoxInfo(TextBoxInfo textBoxInfo, Action<ResultData<TextBoxInfo>> onResult)
        {
            _jtRepository?.SetTextBoxInfo(textBoxInfo, onResult);
        }

        public void GetVirtualConnection(Action<ResultData<VirtualConnection>> onResult)
        {
            _jtRepository?.GetVirtualConnection(onResult);
        }

        public void SetVirtualConnection(VirtualConnection virtualConnection, Action<ResultData<VirtualConnection>> onResult)
        {
            _jtRepository?.SetVirtualConnection(virtualConnection, onResult);
        }
    }
}
