using System;
using Brireria.Base.Network.Http.Interface;
using Brireria.Core.Device.Control.ServerConfig.Model;
using brireria.Core.Device.Model.Protocol;

namespace Brireria.Core.Device.Control.ServerConfig
{
    /// <summary>
    /// 服务器配置相关
    /// </summary>
    public interface IServerConfigRepository
    {
        /// <summary>
        /// 请求成功
        /// </summary>
        public static int RequestOk = 10000;

        /// <summary>
        /// 请求失败,密码有误
        /// </summary>
        public static int RequestFail_PwdFail = 10001;

        /// <summary>
        /// 请求失败,组织名称有误
        /// </summary>
        public static int RequestFail_OrgFail = 10002;

        /// <summary>
        /// token失效
        /// </summary>
        public static int RequestFail_TokenFail = 10202;

        /// <summary>
        /// 播放器名称有误
        /// </summary>
        public static int RequestFail_PlayerNameFail = 10209;

        /// <summary>
        /// 播放器名称已经存在
        /// </summary>
        public static int RequestFail_PlayerNameExsit = 10210;

        /// <summary>
        /// 校验url是否可用
        /// </summary>
        /// <param name="url">服务器地址</param>
        bool CheckServerEnable(string url);

        /// <summary>
        /// 获取token
        /// </summary>
        /// <param name="url">服务器地址</param>
        /// <param name="info">获取播放器的信息</param>
        ResultData<string> GetPlayerToken(string url, GetPlayerInfo info);

        /// <summary>
        /// 获取播放器是否存在
        /// </summary>
        /// <param name="baseUrl">服务器地址</param>
        /// <param name="payerName">播放器名称</param>
        /// <param name="token">token</param>
        HttpResponseData<StandardStatus> GetPlayerExist(string baseUrl, string payerName, string token);

        /// <summary>
        /// 获取播放器字符列表
        /// </summary>
        /// <param name="baseUrl">服务器地址</param>
        /// <param name="token">token</param>
        /// <param name="number">数量</param>
        /// <returns></returns>
        HttpResponseData<PlayerIdentifierData> GetPlayerIdentifierList(string baseUrl, string token, int number = 1);

        /// <summary>
        /// 获取绑定服务器信息
        /// </summary>
        ResultData<CalranoConfigModel> GetBindStatus();
        /// <summary>
        /// Gets the Care binding status.
        /// </summary>
        ResultData<CareConfigInfo> GetCareBindStatus();


        /// <summary>
        /// 绑定服务器信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        ResultData<MessData.PlayerListData> BindServer(MessData info);

        /// <summary>
        /// Result is delivered through onResult rather than a return value.
        /// </summary>
        void BindCareServer(CareBindRequest info, Action<ResultData<CareBindResponse>> onResult);

        /// <summary>
        /// Result is delivered through onResult rather than a return value.
        /// </summary>
        void GetBoosServers(Action<HttpResponseData<CareServerData>> onResult);
    }
}
