/*
 * Logs a client into one gateway device through the GatewayProtocol singleton and, on success,
 * gathers the device's firmware version and supported-function configuration into a connect
 * result. Connect and ConnectAsync take the same path. They post the credentials, and on a
 * network-coded failure during a retry call they recurse up to three more times unless
 * DeviceManager reports the device offline. They then store the new token, fetch version info,
 * reject unsupported regions and obtain the function config. A shared _isConnecting flag turns a
 * second top-level call into a Connecting result while one is in progress. The other methods
 * forward screen-info and password requests, wrap the callback-based password change as a task,
 * and reset the device to online but not logged in.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Config;
using Brireria.Base.Log;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Protocol;

namespace brireria.Core.Device.Control.Auth
{
    /// <summary>
    /// Implements IAuthRepository for the single device held by BaseRepository as DeviceModel.
    /// Every request in this class is sent through GatewayProtocol with that model.
    /// </summary>
    public class GatewayAuthRespository : BaseRepository, IAuthRepository
    {
        /// <summary>
        /// 是否正在连接中
        /// </summary>
        private bool _isConnecting;
        /// <summary>
        /// 登录重试最大次数(因网络原因导致登录失败时重试)
        /// </summary>
        private const int MAX_RETRY_COUNT = 3;
        public GatewayAuthRespository(DeviceModel deviceModel) : base(deviceModel)
        {
        }

        /// <summary>
        /// Returns the payload without checking IsSuccess; Connect treats a null payload as
        /// GetVersionFail.
        /// </summary>
        private FirmwareVersionInfo? GetVersion()
        {
            var versionResult = GatewayProtocol.Instance.Get<FirmwareVersionInfo>(
                DeviceModel, "/terminal/core/v1/version");
            return versionResult.Data;
        }

        /// <summary>
        /// Handed to AuthRepositoryUtil.GetSupportFunConfig as a delegate rather than called
        /// directly in Connect.
        /// </summary>
        private SupportedFunctionConfig? GetSupportFunConfig()
        {
            var sfConfigResult = GatewayProtocol.Instance.Get<SupportedFunctionConfig>(
                DeviceModel, "/terminal/core/v1/support/function/config");
            return sfConfigResult.Data;
        }

        private ConnectResult OnConnectResult(ConnectResult connectResult)
        {
            // Every result except Connecting goes through here, so the flag is cleared on each exit path. That
            // includes a recursive retry returning early, which clears the flag before the outer
            // call itself returns.
            _isConnecting = false;
            return connectResult;
        }

        /// <summary>
        /// 真正的连接操作
        /// </summary>
        public ConnectResult Connect(bool autoLogin, string password, string username = "admin", bool isRetry = false
            , int retryCount = 0)
        {
            // The guard applies only to top-level calls. Recursive retries pass isRetry true, so
            // they proceed while the flag set by the outer call is still on.
            if (!isRetry && _isConnecting) //如果正在连接中，则不重复连接
            {
                return new Connecting();
            }
            // 对于非重试情况，立即设置_isConnecting为true
            if (!isRetry)
            {
                _isConnecting = true;
            }

            // The request carries the device serial, the credentials, the login version from app
            // config, the user key from DeviceIdHelper and the local machine name.
            var loginRequestData = new LoginRequestData(DeviceModel.Sn, username, password, 9,
                new Source
                {
                    type = 0,
                    platform = 2,
                    platformVersion = Config.CommonAppConfig.GetLoginVersion()
                },
                Brireria.Base.Utils.Helper.DeviceIdHelper.UserKey,
                Environment.MachineName);
            var loginResult = GatewayProtocol.Instance.Post<LoginResponseData>(DeviceModel, "/terminal/core/v1/login",
                data: loginRequestData);
            // Login counts as successful only when the transport succeeded, data is present, and
            // both logined and validition are true. Anything else goes to failure handling.
            if (!loginResult.IsSuccess || loginResult.Data == null || !loginResult.Data.logined ||
                !loginResult.Data.validition)
            {
                NLogHelper.LogError($"登录设备{DeviceModel.Sn} 登录返回 code:{loginResult.Code} data:{loginResult.OriginalData} msg:{loginResult.OriginalMessage}");
                // 因其他网络等原因导致登录失败重试，避免因网络问题导致设备反复重试登录
                if (isRetry && loginResult.Code == GatewayProtocol.NetworkErrorCode) 
                {
                    // Status is read from the model DeviceManager holds for this serial. If no
                    // model is found, retrying continues.
                    var hasQueryDevice =
                        DeviceManager.Instance.QueryDeviceModelsBySn(DeviceModel.Sn, out var deviceModel);
                    //设备已经离线，则不重试登录
                    if (hasQueryDevice && deviceModel != null && deviceModel.Status == DeviceStatus.Offline)
                    {
                        NLogHelper.LogDebug($"登录设备{DeviceModel.Sn} 设备离线，停止重试");
                        
                        return AuthRepositoryUtil.HandleLoginFailure(loginResult, OnConnectResult);
                    }

                    //当重试小于最大次数时，重试登录，
                    if (retryCount < MAX_RETRY_COUNT)
                    {
                        NLogHelper.LogDebug($"登录设备{DeviceModel.Sn} 登录失败，重试第{retryCount + 1}次");
                        // For example, a call with retryCount 2 that fails with the network code
                        // recurses with 3. If that attempt also fails, 3 is not below 3, and the
                        // failure result is returned.
                        return Connect(autoLogin, password, username, true, retryCount + 1);
                    }

                    NLogHelper.LogDebug($"登录设备{DeviceModel.Sn} 登录失败，重试次数达到上限:{retryCount}");
                    return AuthRepositoryUtil.HandleLoginFailure(loginResult, OnConnectResult);
                }

                return AuthRepositoryUtil.HandleLoginFailure(loginResult, OnConnectResult);
            }

            // 正确处理Token更新
            NLogHelper.LogDebug($"登录设备{DeviceModel.Sn} 登录成功 token:{loginResult.Data.token};原token：{DeviceModel.Token}");
            // The token is saved in DeviceManager before the follow-up requests. A later version,
            // region or config failure returns without reverting it.
            DeviceManager.Instance.UpdateDeviceStatusInfo(DeviceModel.Sn,
                new DeviceUpdateModel(user: username, token:loginResult.Data.token));
            var versionInfo = GetVersion();
            if (versionInfo == null)
            {
                return OnConnectResult(new GetVersionFail());
            }

            // 处理区域支持检查
            var supportRegions = versionInfo.SupportRegion;
            // A null region list passes. Otherwise the device must list GLOBAL or the region of
            // the current app language: a list holding only region X fails with UnSupportRegion
            // when the app region is Y.
            if (supportRegions != null &&
                !supportRegions.Any(x => x.Region == "GLOBAL") &&
                !supportRegions.Any(x => x.Region == Config.CommonAppConfig.AppCurrentLanguage.GetRegion()))
            {
                return OnConnectResult(new UnSupportRegion());
            }

            // A null result here, whatever its cause inside the helper, becomes GetSFConfigFail.
            var supportFunConfig = AuthRepositoryUtil.GetSupportFunConfig(versionInfo, GetSupportFunConfig);
            if (supportFunConfig == null)
            {
                return OnConnectResult(new GetSFConfigFail());
            }

            return OnConnectResult(new ConnectSuccess(DeviceModel.Sn, username, loginResult.Data.token, password,
                autoLogin,
                versionInfo, supportFunConfig));
        }

        public async Task<ConnectResult> ConnectAsync(bool autoLogin, string password, string username = "admin",
            bool isRetry = false, int retryCount = 0)
        {
            // Same guard as Connect. Here the flag is also cleared in the finally block below.
            if (!isRetry && _isConnecting) //如果正在连接中，则不重复连接
            {
                return new Connecting();
            }
            // 对于非重试情况，立即设置_isConnecting为true
            if (!isRetry)
            {
                _isConnecting = true;
            }

            // The finally clears the flag for a top-level call on every exit, including exceptions
            // thrown by the awaited requests. Retry calls leave the flag to the outer call.
            try
            {
                var loginRequestData = new LoginRequestData(DeviceModel.Sn, username, password, 9,
                    new Source
                    {
                        type = 0,
                        platform = 2,
                        platformVersion = Config.CommonAppConfig.GetLoginVersion()
                    },
                    Brireria.Base.Utils.Helper.DeviceIdHelper.UserKey,
                    Environment.MachineName);
                var loginResult = await GatewayProtocol.Instance.PostTask<LoginResponseData>(DeviceModel, 
                    "/terminal/core/v1/login", data: loginRequestData);
                if (!loginResult.IsSuccess || loginResult.Data == null || !loginResult.Data.logined ||
                    !loginResult.Data.validition)
                {
                    NLogHelper.LogError(
                        $"异步登录设备{DeviceModel.Sn} 登录返回 code:{loginResult.Code} data:{loginResult.OriginalData} msg:{loginResult.OriginalMessage}");
                    if (isRetry && loginResult.Code == GatewayProtocol.NetworkErrorCode) // 因其他网络等原因导致登录失败重试，避免因网络问题导致设备反复重试登录
                    {
                        var hasQueryDevice =
                            DeviceManager.Instance.QueryDeviceModelsBySn(DeviceModel.Sn, out var deviceModel);
                        //设备已经离线，则不重试登录
                        if (hasQueryDevice && deviceModel != null && deviceModel.Status == DeviceStatus.Offline)
                        {
                            NLogHelper.LogDebug($"异步登录设备{DeviceModel.Sn} 设备离线，停止重试");
                            return AuthRepositoryUtil.HandleLoginFailure(loginResult, OnConnectResult);
                        }

                        //当重试小于最大次数时，重试登录
                        if (retryCount < MAX_RETRY_COUNT)
                        {
                            NLogHelper.LogDebug($"异步登录设备{DeviceModel.Sn} 登录失败，重试第{retryCount + 1}次");
                            return await ConnectAsync(autoLogin, password, username, true, retryCount + 1);
                        }

                        NLogHelper.LogDebug($"异步登录设备{DeviceModel.Sn} 登录失败，重试次数达到上限:{retryCount}");

                        return AuthRepositoryUtil.HandleLoginFailure(loginResult, OnConnectResult);
                    }

                    return AuthRepositoryUtil.HandleLoginFailure(loginResult, OnConnectResult);
                }

                // 正确处理Token更新
                NLogHelper.LogDebug($"异步登录设备{DeviceModel.Sn} 登录成功 token:{loginResult.Data.token};原token：{DeviceModel.Token}");
                DeviceManager.Instance.UpdateDeviceStatusInfo(DeviceModel.Sn,
                    new DeviceUpdateModel(user: username,token: loginResult.Data.token));

                // 并行获取版本信息和功能配置
                var versionTask = GatewayProtocol.Instance.GetTask<FirmwareVersionInfo>(
                    DeviceModel, "/terminal/core/v1/version");
                var sfConfigTask = GatewayProtocol.Instance.GetTask<SupportedFunctionConfig>(
                    DeviceModel, "/terminal/core/v1/support/function/config");

                // WhenAll rethrows if either task faults. Otherwise the awaits below only read
                // results that have already completed.
                await Task.WhenAll(versionTask, sfConfigTask);

                var versionResult = await versionTask;
                // Unlike the synchronous GetVersion, a result whose IsSuccess is false counts as
                // missing data.
                var versionInfo = versionResult.IsSuccess ? versionResult.Data : null;

                if (versionInfo == null)
                {
                    return OnConnectResult(new GetVersionFail());
                }

                // 处理区域支持检查
                var supportRegions = versionInfo.SupportRegion;
                if (supportRegions != null &&
                    !supportRegions.Any(x => x.Region == "GLOBAL") &&
                    !supportRegions.Any(x => x.Region == Config.CommonAppConfig.AppCurrentLanguage.GetRegion()))
                {
                    return OnConnectResult(new UnSupportRegion());
                }

                var sfConfigResult = await sfConfigTask;
                // The fetched data is wrapped in a lambda, so the helper receives the same
                // delegate shape as in Connect without a second request being sent.
                var supportFunConfig = sfConfigResult.IsSuccess && sfConfigResult.Data != null
                    ? AuthRepositoryUtil.GetSupportFunConfig(versionInfo, () => sfConfigResult.Data)
                    : null;

                if (supportFunConfig == null)
                {
                    return OnConnectResult(new GetSFConfigFail());
                }

                return OnConnectResult(new ConnectSuccess(DeviceModel.Sn, username, loginResult.Data.token, password,
                    autoLogin,
                    versionInfo, supportFunConfig));
            }
            finally
            {
                if (!isRetry)
                {
                    _isConnecting = false;
                }
            }
        }
        /// <summary>
        /// GatewayProtocol delivers the result to the callback rather than returning it here.
        /// </summary>
        public void GetScreenUserInfo(GatewayProtocolCallBack<ScreenUserInfo> callback)
        {
            GatewayProtocol.Instance.GetAsync(callback, DeviceModel, "/terminal/core/v1/screen/name/address");
        }
        public void ModifyScreenUserInfo(GatewayProtocolCallBack<object> callback, ScreenInfo screenInfo)
        {
            GatewayProtocol.Instance.PutAsync(callback, DeviceModel, "/terminal/core/v1/version/userinfo/modify",data:screenInfo);
        }
        public void ChangePwd(GatewayProtocolCallBack<object> callBack, ChangePwdReqData reqData)
        {
            GatewayProtocol.Instance.PutAsync(callBack, DeviceModel, "/terminal/core/v1/login/account/modify",data: reqData);
        }

        /// <summary>
        /// Adapts the callback-based ChangePwd to a Task. TrySetResult makes any later callback
        /// invocation a no-op once the task holds a result.
        /// </summary>
        public Task<ResultData<object>?> ChangePwdAsync(ChangePwdReqData reqData)
        {
            var tcs=new TaskCompletionSource<ResultData<object>?>();
            ChangePwd(resultData =>
            {
                tcs.TrySetResult(resultData);
            }, reqData);
            return tcs.Task;
        }

        public void DisConnect()
        {
            // Only the DeviceManager record is updated: the status becomes OnlineNotLogged and the
            // user becomes empty. No request is sent to the device.
            DeviceManager.Instance.UpdateDeviceStatusInfo(DeviceModel.Sn,
                new DeviceUpdateModel(DeviceStatus.OnlineNotLogged, "", null, null, false));
        }
    }
}
