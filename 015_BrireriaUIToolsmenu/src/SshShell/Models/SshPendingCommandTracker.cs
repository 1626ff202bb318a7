/*
 * Tracks at most one manually sent command that is waiting for its echo. An echoed line closes it
 * with a history item that has no output. Fail, TryTimeout and TimeoutNow close it with an item
 * whose OutputText holds the message. Each of these clears the state, so a pending command yields
 * at most one item.
 */
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.Toolsmenu.SshShell.Models;

/// <summary>
/// 跟踪当前 SSH shell 正在执行的单条手动命令。
/// </summary>
internal sealed class SshPendingCommandTracker
{
    private PendingCommandState? _pending;

    public bool HasPending => _pending is not null;

    public void Begin(string commandText, string promptText, DateTime sentAt)
    {
        // This overwrites any earlier pending command without producing an item for it. Null text
        // becomes empty.
        _pending = new PendingCommandState(
            commandText?.Trim() ?? string.Empty,
            promptText?.Trim() ?? string.Empty,
            sentAt);
    }

    public CommandHistoryItem? TryConsumeEcho(string line)
    {
        if (_pending is null)
        {
            return null;
        }

        var trimmedLine = line?.Trim() ?? string.Empty;
        // A line that does not match leaves the command pending.
        if (trimmedLine.Length == 0 || !IsCommandEcho(trimmedLine))
        {
            return null;
        }

        // CreatedAt records when the echo arrived, not when the command was sent.
        var item = new CommandHistoryItem
        {
            PromptPath = _pending.PromptText,
            CommandText = _pending.CommandText,
            CreatedAt = DateTime.Now
        };
        _pending = null;
        return item;
    }

    private bool IsCommandEcho(string trimmedLine)
    {
        if (_pending is null)
        {
            return false;
        }

        if (trimmedLine == _pending.CommandText)
        {
            return true;
        }

        // Accepts the bare command or the prompt, one space and the command. For example, prompt
        // "/root #" with command "ls" matches "/root # ls".
        return !string.IsNullOrEmpty(_pending.PromptText)
            && trimmedLine == $"{_pending.PromptText} {_pending.CommandText}";
    }

    public CommandHistoryItem? Fail(string message)
    {
        if (_pending is null)
        {
            return null;
        }

        var item = BuildFailureItem(message);
        _pending = null;
        return item;
    }

    public CommandHistoryItem? TryTimeout(DateTime now, TimeSpan timeout)
    {
        if (_pending is null)
        {
            return null;
        }

        // Example: with a 30s timeout, 29s after sending returns null, and 30s after sending
        // produces a failure item.
        if (now - _pending.SentAt < timeout)
        {
            return null;
        }

        var item = BuildFailureItem(BuildTimeoutMessage(timeout));
        _pending = null;
        return item;
    }

    /// <summary>
    /// 立即将当前挂起命令标记为超时并输出失败条目。
    /// </summary>
    /// <param name="timeout">超时阈值，用于构造提示文本。</param>
    public CommandHistoryItem? TimeoutNow(TimeSpan timeout)
    {
        if (_pending is null)
        {
            return null;
        }

        // This skips the elapsed-time check that TryTimeout makes.
        var item = BuildFailureItem(BuildTimeoutMessage(timeout));
        _pending = null;
        return item;
    }

    public void Clear()
    {
        _pending = null;
    }

    /// <summary>
    /// Must run before _pending is cleared, or the prompt and command come out empty.
    /// </summary>
    private CommandHistoryItem BuildFailureItem(string message)
    {
        return new CommandHistoryItem
        {
            PromptPath = _pending?.PromptText ?? string.Empty,
            CommandText = _pending?.CommandText ?? string.Empty,
            OutputText = message,
            CreatedAt = DateTime.Now
        };
    }

    private static string BuildTimeoutMessage(TimeSpan timeout) =>
        $"[{ResourceDictionaryManager.GetResource("CloudServer_Bind_Fail_Timeout")} {timeout.TotalSeconds:0}s]";

    private sealed record PendingCommandState(
        string CommandText,
        string PromptText,
        DateTime SentAt);
}
