using Brireria.Base.Network.Tcp;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using System;
using System.Collections.Generic;

namespace Brireria.Core.Device.Models.Publish
{
    /// <summary>
    /// Program playback and transfer requests for a device given by sn. Success and error go to
    /// separate callbacks, and each call returns an IRequest handle.
    /// </summary>
    internal interface IPlaySolutionManager
    {
        /// <summary>
        /// ip, port and token are optional, and an empty ip with port 0 is the default for every
        /// call.
        /// </summary>
        IRequest GetAllPlaySolutionDiscriptions(string sn, Action<ResultData<List<SolutionDiscription>>> onSuccess, Action<ResultData<object>> onError, object obj = null, string ip = "", int port = 0, string token = "");

        /// <summary>
        /// 播放节目
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="identifier"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        IRequest StartPlay(string sn, string identifier, Action<ResultData<object>> onSuccess, Action<ResultData<object>> onError, object obj, string ip = "", int port = 0, string token = "");

        /// <summary>
        /// 暂停播放
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="identifier"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        IRequest PausePlay(string sn, string identifier, Action<ResultData<object>> onSuccess, Action<ResultData<object>> onError, object obj = null, string ip = "", int port = 0, string token = "");

        /// <summary>
        /// 恢复播放
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="identifier"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        IRequest ResumePlay(string sn, string identifier, Action<ResultData<object>> onSuccess, Action<ResultData<object>> onError, object obj = null, string ip = "", int port = 0, string token = "");

        /// <summary>
        /// 停止播放
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="identifier"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        IRequest StopPlay(string sn, string identifier, Action<ResultData<object>> onSuccess, Action<ResultData<object>> onError, string ip, int port, string token, object obj = null);

        /// <summary>
        /// 发送传输信息
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="pulishInfos"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        IRequest StartTransfer(string sn, PreloadInformation pulishInfos, Action<ResultData<CheckTransferResult>> onSuccess, Action<ResultData<object>> onError, object obj = null, string ip = "", int port = 0, string token = "");

        /// <summary>
        /// 节目文件传输完成通知
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="confirmInfo"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        IRequest EndTransfer(string sn, ConfirmInformation confirmInfo, Action<ResultData<object>> onSuccess, Action<ResultData<object>> onError, object obj = null, string ip = "", int port = 0, string token = "");

        /// <summary>
        /// 节目文件传输失败
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        IRequest ErrorTransfer(string sn, Action<ResultData<object>> onSuccess, Action<ResultData<object>> onError, object obj = null);

        /// <summary>
        /// 删除运行中的卡片
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="deleteList"></param>
        /// <param name="onError"></param>
        /// <param name="onSuccess"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        IRequest Delete(string sn, List<BaseSolutionDiscription> deleteList, Action<ResultData<object>> onSuccess, Action<ResultData<object>> onError, object obj= null);
    }
}
