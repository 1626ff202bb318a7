/*
 * Turns command text into writes on an ISshShellSession: SendAsync writes a whole line through
 * WriteLineAsync, SendRawAsync writes the text unchanged through WriteAsync, and both return an
 * already completed task for null or empty input.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    /// <summary>
    /// 命令派发器：负责把格式化后的命令写入 SSH ShellStream。
    /// </summary>
    public sealed class SshCommandDispatcher
    {
        private readonly ISshShellSession _session;

        public SshCommandDispatcher(ISshShellSession session)
        {
            _session = session;
        }

        /// <summary>
        /// 按行发送命令（自动追加 "\n"）。空命令将被忽略。
        /// </summary>
        public Task SendAsync(string commandText, CancellationToken cancellationToken = default)
        {
            // Null or empty text produces no write on the session at all, not even a bare newline.
            if (string.IsNullOrEmpty(commandText))
            {
                return Task.CompletedTask;
            }

            return _session.WriteLineAsync(commandText, cancellationToken);
        }

        /// <summary>
        /// 发送原始字节流（如 "\t"、ESC 序列等控制键），不追加任何换行。
        /// </summary>
        public Task SendRawAsync(string rawText, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(rawText))
            {
                return Task.CompletedTask;
            }

            return _session.WriteAsync(rawText, cancellationToken);
        }
    }
}
