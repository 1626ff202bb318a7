/*
 * Turns a failed login reply into one ConnectResult subtype and returns whatever the caller's
 * continuation makes of it. A reply marked successful that carries data becomes PasswordFail when
 * validition is false, and Logined otherwise. Any other reply is probed by deserializing
 * OriginalData twice: first for a lock time, then for an encrypt field. Text that matches neither,
 * or fails to parse, ends as OtherFail with the reply's code.
 */
using System;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.Auth
{
    /// <summary>
    /// 登录应答的解释：
    /// code 0 且 validition=false 为密码错误，validition=true 但 logined=false 为账户已在别处登录；
    /// code 非 0 时 data 带 mRemainTime（&gt;0）为防爆锁定，带 encrypt 为密码错误，其余为其他错误。
    /// </summary>
    internal static class AuthRepositoryUtil
    {
        public static ConnectResult HandleLoginFailure(ResultData<LoginResponseData> loginResult, Func<ConnectResult, ConnectResult> onConnectResult)
        {
            return onConnectResult(ToFailure(loginResult));
        }

        private static ConnectResult ToFailure(ResultData<LoginResponseData> loginResult)
        {
            if (loginResult.IsSuccess && loginResult.Data != null)
            {
                if (!loginResult.Data.validition)
                {
                    return new PasswordFail(loginResult.Code);
                }
                // A successful reply with validition true always maps to Logined. This method has
                // no success outcome, so it must only see replies already judged failed.
                return new Logined();
            }

            if (!string.IsNullOrEmpty(loginResult.OriginalData))
            {
                try
                {
                    var explosionProof = iJsonConvert.DeserializeObject<ExplosionProofLoginData>(loginResult.OriginalData);
                    // A lock time of 0 or less falls through to the password check instead of
                    // producing a lockout.
                    if (explosionProof != null && explosionProof.mRemainTime > 0)
                    {
                        return new ExplosionProofLogin(explosionProof.mRemainTime);
                    }

                    var passwordFail = iJsonConvert.DeserializeObject<PasswordFailData>(loginResult.OriginalData);
                    if (passwordFail?.encrypt != null)
                    {
                        return new PasswordFail(loginResult.Code);
                    }
                }
                catch (Exception)
                {
                    // data 不是对象时按其他错误处理
                }
            }

            return new OtherFail(loginResult.Code);
        }

        /// <summary>
        /// 取支持功能配置；取不到时为 null，登录以 GetSFConfigFail 结束
        /// </summary>
        public static SupportedFunctionConfig? GetSupportFunConfig(FirmwareVersionInfo versionInfo, Func<SupportedFunctionConfig?> getSupportFunConfig)
        {
            // A null version skips the delegate entirely, so no request is sent and the caller
            // gets null.
            return versionInfo == null ? null : getSupportFunConfig();
        }
    }
}
