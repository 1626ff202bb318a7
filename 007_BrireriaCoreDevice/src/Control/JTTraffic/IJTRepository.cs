using Brireria.Core.Device.Model.JTTraffic;
using brireria.Core.Device.Model.Protocol;
using System;

namespace Brireria.Core.Device.Control.JTTraffic
{
    /// <summary>
    /// Traffic-sign command operations; each call reports its outcome through the callback rather
    /// than a return value, so callers must not assume completion when the method returns.
    /// </summary>
    public  interface IJTRepository
    {
        /// <summary>
        /// 局部更新json数据
        /// </summary>
        void GetPartialUpdateContent(int index, Action<byte[]> action);

        /// <summary>
        /// 获取文件名列表
        /// </summary>
        void GetFileNameList(JtFileType jtFileNameType, Action<ResultData<JtFileInfo>> onResult);

        /// <summary>
        /// 交通指令 删除局部更新
        /// </summary>
        /// <param name="index"></param>
        /// <param name="onResult"></param>
        void RemovePartialUpdate(int index, Action<ResultData<bool>> onResult);

        /// <summary>
        /// 交通指令 发送播放列表
        /// </summary>
        /// <param name="index"></param>
        /// <param name="palyData">媒资数据</param>
        /// <param name="onResult"></param>
        void SendPartialUpdate(int index, byte[] palyData, Action<ResultData<bool>> onResult);

        /// <summary>
        /// 获取文本版显示详细信息
        /// </summary>
        /// <param name="onResult"></param>
        void GetTextBoxInfo(Action<ResultData<TextBoxInfo>> onResult);

        /// <summary>
        /// 设置文本版显示详细信息
        /// </summary>
        /// <param name="textBoxInfo"></param>
        /// <param name="onResult"></param>
        void SetTextBoxInfo(TextBoxInfo textBoxInfo, Action<ResultData<TextBoxInfo>> onResult);

        /// <summary>
        /// 获取虚拟连接板信息
        /// </summary>
        /// <param name="onResult"></param>
        void GetVirtualConnection(Action<ResultData<VirtualConnection>> onResult);

        /// <summary>
        /// 设置虚拟连接板信息
        /// </summary>
        /// <param name="virtualConnection"></param>
        /// <param name="onResult"></param>
        void SetVirtualConnection(VirtualConnection virtualConnection, Action<ResultData<VirtualConnection>> onResult);

        /// <summary>
        /// 获取交通切换协议版指令
        /// </summary>
        /// <param name="onResult"></param>
        void GetSwitchingProtocol(Action<ResultData<SwitchingProtocol>> onResult);

        /// <summary>
        /// 设置交通切换协议版指令
        /// </summary>
        /// <param name="switchingProtocol"></param>
        /// <param name="onResult"></param>
        void SetSwitchingProtocol(SwitchingProtocol switchingProtocol, Action<ResultData<SwitchingProtocol>> onResult);

        /// <summary>
        /// 获取加密
        /// </summary>
        /// <param name="onResult"></param>
        void GetEncryption(Action<ResultData<Encryption>> onResult);

        /// <summary>
        /// 设置加密
        /// </summary>
        /// <param name="encryption"></param>
        /// <param name="onResult"></param>
        void SetEncryption(Encryption encryption, Action<ResultData<Encryption>> onResult);

        /// <summary>
        /// 获取国标密码
        /// </summary>
        /// <param name="onResult"></param>
        void GetPublicSDK(Action<ResultData<PublicSdk>> onResult);

        /// <summary>
        /// 设置国标密码
        /// </summary>
        /// <param name="encryption"></param>
        /// <param name="onResult"></param>
        void SetPublicSDK(PublicSdk encryption, Action<ResultData<PublicSdk>> onResult);

        /// <summary>
        /// 查询交通指令所有播放内容
        /// </summary>
        /// <param name="onResult"></param>
        void GetAllProgramContent(Action<ResultData<DeviceNowPlayItem>> onResult);

        /// <summary>
        /// 交通指令查询当前播放内容
        /// </summary>
        /// <param name="onResult"></param>
        void GetCurProgramContent(Action<ResultData<DeviceNowPlayItem>> onResult);

        /// <summary>
        /// 设置播放内容
        /// </summary>
        void SetProgramContent(int id,string content, Action<ResultData<bool>> onResult);

        /// <summary>
        /// 交通指令 删除播放列表
        /// </summary>
        /// <param name="id">ID 0-100</param>
        /// <param name="onResult"></param>
        void RemovePlaylist(int id,Action<ResultData<bool>> onResult);

        /// <summary>
        /// 开启设备运行日志
        /// </summary>
        /// <param name="onResult"></param>
        void SendStartLogSocketCommand(string serverIp, int serverPort, Action<ResultData<bool>> onResult = null);

        /// <summary>
        /// 停止设备运行日志
        /// </summary>
        /// <param name="onResult"></param>
        void SendStopLogSocketCommand(Action<ResultData<bool>> onResult = null);
    }
}
