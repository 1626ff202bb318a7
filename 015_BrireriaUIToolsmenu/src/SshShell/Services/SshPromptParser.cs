using System;
using System.Text.RegularExpressions;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    /// <summary>
    /// SSH 提示符探测器：用于判断单行文本是否为 shell prompt。
    /// 设备的提示符不一定是 "user@host" 格式，可能为：
    ///   - :/usr/sbin$        （无 user@）
    ///   - :~$                （home 目录）
    ///   - /#                 （root 环境）
    ///   - user@host:~$       （标准格式）
    /// 因此采用宽松匹配：行尾为 $ 或 # 且包含路径提示特征（: / ~ 之一）。
    /// </summary>
    public sealed class SshPromptParser
    {
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(1);

        // 去除 ANSI 控制序列后再匹配提示符
        private static readonly Regex AnsiRegex = new Regex(
            @"\x1b\[[0-9;?]*[ -/]*[@-~]",
            RegexOptions.Compiled,
            RegexTimeout);

        private static readonly Regex PromptRegex = new Regex(
            @"^\s*(?:[\w.\-]+@[\w.\-]*[:][/~][^\s\r\n]*\s*[\$#]|[:][/~][^\s\r\n]*\s*[\$#]|[/~][^\s\r\n]*\s*[\$#])\s*$",
            RegexOptions.Compiled,
            RegexTimeout);

        /// <summary>
        /// 判断某行是否疑似 shell prompt。
        /// </summary>
        public bool LooksLikePrompt(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return false;
            }

            string clean = AnsiRegex.Replace(line, string.Empty);
            return PromptRegex.IsMatch(clean);
        }
    }
}
