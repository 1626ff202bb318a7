/*
 * Pulls the working directory out of a shell prompt line. TryExtract strips ESC [ control
 * sequences with StripAnsi, then tries three anchored patterns from strictest to loosest and
 * returns the first non-empty path group, or null. Each pattern needs the path to start with / or
 * ~ and the line to end with $ or #, allowing surrounding spaces.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    /// <summary>
    /// 从 SSH 提示符行中提取当前工作路径信息。
    /// 由于 ANSI 控制序列经常干扰正则，
    /// 因此需要先完整剥离 ESC 控制序列，再在纯文本上匹配提示符。
    /// 支持的常见格式：
    ///   user@host:~$   user@host:/usr/sbin$   :/$   /#
    /// </summary>
    public sealed class SshPathResolver
    {
        // [\w.\-]* 支持空主机名（如 "test@:~$" → host=""）
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(1);

        // Pattern 1: user@[host]:/path$  → access "path" from named group
        // Pattern 2: [user@:]/path$       → access "path" from named group
        // Pattern 3: /path$                → access "path" from named group
        private static readonly Regex[] PathRegexes = new[]
        {
            new Regex(
                @"^\s*[\w.\-]+@[\w.\-]*:(?<path>(?:/|~)[^\s\r\n]*?)\s*[\$#]\s*$",
                RegexOptions.Compiled, RegexTimeout),
            new Regex(
                @"^\s*:?((?:[\w.\-]+@)?:)?(?<path>(?:/|~)[^\s\r\n]*?)\s*[\$#]\s*$",
                RegexOptions.Compiled, RegexTimeout),
            new Regex(
                @"^\s*(?<path>(?:/|~)[^\s\r\n]*?)\s*[\$#]\s*$",
                RegexOptions.Compiled, RegexTimeout),
        };

        /// <summary>
        /// 从提示符行提取当前路径（不含尾部的提示符符号）。
        /// </summary>
        /// <param name="promptLine">原始/已清洗的单行提示符文本。</param>
        /// <returns>当前路径；无法识别時返回 null。</returns>
        public string TryExtract(string promptLine)
        {
            if (string.IsNullOrEmpty(promptLine))
            {
                return null;
            }

            string clean = StripAnsi(promptLine);
            // Order matters: "user@host:/usr/sbin$" matches the first pattern with path
            // "/usr/sbin", while ":/$" fails it for lack of user@ and the second pattern gives
            // "/". A match running past one second throws RegexMatchTimeoutException, which is not
            // caught here.
            foreach (Regex regex in PathRegexes)
            {
                Match match = regex.Match(clean);
                if (match.Success)
                {
                    // The path group is lazy, so spaces before the $ or # fall outside it; "/tmp
                    // $" yields "/tmp".
                    string path = match.Groups["path"].Value.Trim();
                    if (!string.IsNullOrEmpty(path) && path != ":")
                    {
                        return path;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 剥离 ESC 开头的 CSI/ANSI 控制序列（颜色、光标移动、清屏等）。
        /// </summary>
        private static string StripAnsi(string input)
        {
            StringBuilder sb = new StringBuilder(input.Length);
            int i = 0;
            while (i < input.Length)
            {
                char c = input[i];
                // Only ESC followed by [ starts a skip; a lone ESC or any other escape kind is
                // copied through unchanged.
                if (c == '\x1b' && i + 1 < input.Length && input[i + 1] == '[')
                {
                    i += 2;
                    while (i < input.Length)
                    {
                        char final = input[i];
                        // The sequence ends at the first char from @ to ~; in "\x1b[0;32m" the
                        // digits and ; are skipped and m closes it. If no such char follows, the
                        // rest of the line is dropped.
                        if (final >= '@' && final <= '~')
                        {
                            i++;
                            break;
                        }
                        i++;
                    }
                    continue;
                }

                sb.Append(c);
                i++;
            }

            return sb.ToString();
        }
    }
}
