/*
 * Chooses the SSH password for a device: platforms in RockchipPlatforms, matched ignoring case,
 * get the built-in seed decoded from base64 as UTF-8, and every other device gets its own
 * Password, with null turned into an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using brireria.Core.Device.Model.Device;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    /// <summary>
    /// 解析 SSH 登录密码。
    /// 优先级：
    ///   1. platform 为 "rk356x" 或 "rk3328" 时返回内置 base64 种子解码后的密码
    ///   2. 否则从 DeviceModel.Password 读取
    /// </summary>
    internal static class SshShellPasswordResolver
    {
        private const string DefaultRockchipSeedBase64 = "";

        private static readonly HashSet<string> RockchipPlatforms = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "rk356x", "rk3328"
        };

        public static string Resolve(DeviceModel device)
        {
            // A null device yields an empty string instead of throwing.
            if (device == null) return string.Empty;

            if (!string.IsNullOrEmpty(device.Platform) && RockchipPlatforms.Contains(device.Platform))
            {
                var bytes = Convert.FromBase64String(DefaultRockchipSeedBase64);
                return Encoding.UTF8.GetString(bytes);
            }

            return device.Password ?? string.Empty;
        }
    }
}
