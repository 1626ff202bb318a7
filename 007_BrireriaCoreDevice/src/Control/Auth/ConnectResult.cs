/*
 * Login outcomes as subclasses of one empty base, which callers tell apart by type. Only
 * ConnectSuccess, PasswordFail, ExplosionProofLogin and OtherFail carry data. PasswordFail and
 * OtherFail keep the code of the login reply, and ExplosionProofLogin keeps the remaining lock
 * time in seconds. Their properties are get-only and set in the constructor.
 */
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Control.Auth
{
    /// <summary>
    /// 登录结果
    /// </summary>
    public abstract class ConnectResult
    {
    }

    /// <summary>
    /// 登录成功，带回 token、版本与支持功能配置
    /// </summary>
    public class ConnectSuccess : ConnectResult
    {
        /// <summary>
        /// Stores every argument as given, including the password and token, with no null checks;
        /// AutoLogin records the flag passed in.
        /// </summary>
        public ConnectSuccess(string sn, string username, string token, string password, bool autoLogin,
            FirmwareVersionInfo version, SupportedFunctionConfig sfConfig)
        {
            Sn = sn;
            Username = username;
            Token = token;
            Password = password;
            AutoLogin = autoLogin;
            Version = version;
            SFConfig = sfConfig;
        }

        public string Sn { get; }
        public string Username { get; }
        public string Token { get; }
        public string Password { get; }
        public bool AutoLogin { get; }
        public FirmwareVersionInfo Version { get; }
        public SupportedFunctionConfig SFConfig { get; }
    }

    /// <summary>
    /// 正在连接中
    /// </summary>
    public class Connecting : ConnectResult
    {
    }

    /// <summary>
    /// 获取版本失败
    /// </summary>
    public class GetVersionFail : ConnectResult
    {
    }

    /// <summary>
    /// 获取支持功能配置失败
    /// </summary>
    public class GetSFConfigFail : ConnectResult
    {
    }

    /// <summary>
    /// 终端不支持当前语言区域
    /// </summary>
    public class UnSupportRegion : ConnectResult
    {
    }

    /// <summary>
    /// 终端版本过低
    /// </summary>
    public class LowVersion : ConnectResult
    {
    }

    /// <summary>
    /// 账户已在别处登录
    /// </summary>
    public class Logined : ConnectResult
    {
    }

    /// <summary>
    /// 密码错误
    /// </summary>
    public class PasswordFail : ConnectResult
    {
        /// <summary>
        /// errorCode is the Code of the login reply it came from, taken whether that reply was
        /// marked successful or not.
        /// </summary>
        public PasswordFail(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    /// <summary>
    /// 多次密码错误后被锁定，WaitingTime 秒后可重试
    /// </summary>
    public class ExplosionProofLogin : ConnectResult
    {
        /// <summary>
        /// AuthRepositoryUtil builds this only when the lock time in the reply is above 0.
        /// </summary>
        public ExplosionProofLogin(int waitingTime)
        {
            WaitingTime = waitingTime;
        }

        public int WaitingTime { get; }
    }

    /// <summary>
    /// 其他错误
    /// </summary>
    public class OtherFail : ConnectResult
    {
        public OtherFail(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
