/*
 * Sends a login command over the device's TCP session and turns the asynchronous reply into a
 * blocking call. A TaskCompletionSource bridges the two: both the reply callback and the error
 * callback complete it, and the caller waits on its task. The session manager is chosen by login
 * type. A device with no request queue fails at once with ConnectFail, before anything is queued.
 */
using System;
using System.Threading.Tasks;
using Brireria.Base.Network.Tcp;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using Brireria.Core.Device.Util;

namespace brireria.Core.Device.Control.Auth
{
    /// <summary>
    /// 经 TCP 命令通道登录终端：Setting 用系统设置连接，Screen 用业务连接；等待应答最多 15 秒
    /// </summary>
    internal class CommodAuthRespository : BaseRepository
    {
        /// <summary>
        /// 登录命令（类型 1，命令号 1）
        /// </summary>
        private const int LoginCommandType = 1;
        private const int LoginCommand = 1;

        public CommodAuthRespository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        public ResultData<LoginResponseData> CommandLogin(string password, string username, LoginType loginType)
        {
            var tcs = new TaskCompletionSource<ResultData<LoginResponseData>>();
            var loginRequestData = new LoginRequestData(DeviceModel.Sn, username, password, (int)loginType, new Source { type = 0, platform = 2 });
            // TrySetResult is used so a second callback, or one arriving after the wait has given
            // up, is ignored instead of throwing.
            var request = new ObjectRequest<LoginRequestData, LoginResponseData>(LoginCommandType, LoginCommand, 0, 0, loginRequestData,
                (o, c) => tcs.TrySetResult(o is LoginResponseData data ? ResultData<LoginResponseData>.Success(data) : ResultData<LoginResponseData>.Error(c)),
                (description, errorCode) => tcs.TrySetResult(ResultData<LoginResponseData>.Error(errorCode, description?.errorDiscription)));

            var sessionManager = loginType == LoginType.Setting
                ? BaseComponent.Services.NetworkServices.TcpManager.Instance.SyssetSessionManager
                : BaseComponent.Services.NetworkServices.TcpManager.Instance.MainBusinessSessionManager;
            var queue = sessionManager.GetRequestQueue(DeviceModel.Sn);
            if (queue == null)
            {
                return ResultData<LoginResponseData>.Error((int)ErrorResult.ErrorType.ConnectFail, "tcp 未连接");
            }
            queue.Add(request);
            // Blocks the calling thread for up to 15 seconds. On timeout nothing here removes the
            // queued request, and a late reply only completes a task that nobody reads.
            return tcs.Task.Wait(TimeSpan.FromSeconds(15))
                ? tcs.Task.Result
                : ResultData<LoginResponseData>.Error((int)ErrorResult.ErrorType.ConnectTimeout, "tcp 登录超时");
        }
    }
}
