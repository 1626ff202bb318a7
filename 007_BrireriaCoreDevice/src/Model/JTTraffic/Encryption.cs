/*
 * Encryption settings: a mode byte, a password, and the current and previous data keys, defaulting
 * to 0 and empty strings.
 */
namespace Brireria.Core.Device.Model.JTTraffic
{
    public class Encryption
    {
        public byte Encry { get; set; } = 0;
        /// <summary>
        /// 加密密码
        /// </summary>
        public string Password { get; set; } = string.Empty;
        /// <summary>
        /// 数据key
        /// </summary>
        public string PasswordKey { get; set; } = string.Empty;
        /// <summary>
        /// 旧数据key
        /// </summary>
        public string OldPasswordKey { get; set; } = string.Empty;
    }
}
