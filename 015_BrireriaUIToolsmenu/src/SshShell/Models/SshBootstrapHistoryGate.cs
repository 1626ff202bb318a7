/*
 * Hides the lines that follow the first pwd sent after an interactive shell connects.
 * BeginInitialPwdSync arms the gate. Each ShouldSuppress call then sorts a line as command echo,
 * path output or prompt. While armed, every non-blank line is suppressed, even one that matches
 * none of these. The gate disarms itself once path output and a prompt have both been seen, or
 * once three lines have been counted.
 */
namespace Brireria.UI.Toolsmenu.SshShell.Models;

/// <summary>
/// 管理交互式 shell 连接建立后的首个 <c>pwd</c> 同步噪音。
/// 仅用于在激活前抑制启动期历史，不影响用户后续通过 <c>ls</c> / <c>pwd</c> 命令
/// 正常生成命令历史。
/// </summary>
internal sealed class SshBootstrapHistoryGate
{
    private string _pendingCommand = string.Empty;
    private int _completionScore;
    private bool _sawCommandEcho;
    private bool _sawPathOutput;
    private bool _sawTrailingPrompt;

    /// <summary>
    /// The armed state is encoded only by a non-empty pending command.
    /// </summary>
    public bool IsActive => !string.IsNullOrEmpty(_pendingCommand);

    /// <summary>
    /// 启动内置首个 <c>pwd</c> 同步窗口。
    /// 目前仅服务于启动阶段的首次路径查询。
    /// </summary>
    public void BeginInitialPwdSync()
    {
        // Resetting every flag lets a re-arm start counting from zero.
        _completionScore = 0;
        _pendingCommand = "pwd";
        _sawCommandEcho = false;
        _sawPathOutput = false;
        _sawTrailingPrompt = false;
    }

    /// <summary>
    /// 判断当前输出项是否属于活跃引导期的噪音，需从可见历史与输入框探测中移除。
    /// 识别路径包括命令回显行、路径输出行以及尾部提示符行。
    /// </summary>
    /// <param name="line">待评估的原始行文本。</param>
    /// <param name="isPrompt">行内是否已携带提示符。</param>
    /// <param name="isPathOutput"><c>pwd</c> 输出是否呈现为提示符后附加路径的形式。</param>
    public bool ShouldSuppress(string line, bool isPrompt, bool isPathOutput)
    {
        if (!IsActive)
        {
            return false;
        }

        // Blank lines are neither counted nor suppressed.
        var trimmedLine = line?.Trim() ?? string.Empty;
        if (trimmedLine.Length == 0)
        {
            return false;
        }

        // The echo check comes first, then path output, then prompt, so one line adds at most one
        // point.
        if (IsPendingCommandEcho(trimmedLine))
        {
            _sawCommandEcho = true;
            _completionScore++;
        }
        else if (isPathOutput)
        {
            _sawPathOutput = true;
            _completionScore++;
        }
        else if (isPrompt)
        {
            _sawTrailingPrompt = true;
            _completionScore++;
        }

        // 完整的引导序列包含命令回显行、路径输出行及尾部提示符行。
        if (_sawPathOutput && _sawTrailingPrompt)
        {
            _pendingCommand = string.Empty;
        }
        else if (_completionScore >= 3)
        {
            _pendingCommand = string.Empty;
        }

        // The line that disarms the gate is itself suppressed.
        return true;
    }

    private bool IsPendingCommandEcho(string trimmedLine)
    {
        if (string.IsNullOrEmpty(_pendingCommand))
        {
            return false;
        }

        if (trimmedLine == _pendingCommand)
        {
            return true;
        }

        // Handles an echo with a prompt prefix by taking the token after the last space or tab.
        // For example, "host:~$ pwd" yields "pwd".
        var commandTokenStart = trimmedLine.LastIndexOfAny([' ', '\t']);
        if (commandTokenStart < 0 || commandTokenStart >= trimmedLine.Length - 1)
        {
            return false;
        }

        string commandToken = trimmedLine[(commandTokenStart + 1)..];

        return commandToken == _pendingCommand;
    }
}
