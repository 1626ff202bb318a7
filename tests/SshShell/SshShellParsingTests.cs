/*
 * Checks the SSH shell's text handling without any connection: recognising prompts and the paths
 * in them, cleaning raw terminal output, building tab-completion listing commands, and the two
 * stateful helpers that keep the startup pwd out of history and pair an echoed line with the
 * command that was sent.
 */
using Brireria.UI.Toolsmenu.SshShell.Models;
using Brireria.UI.Toolsmenu.SshShell.Services;

namespace Brireria.Tests.SshShell;

public class SshShellParsingTests
{
    [Fact]
    public void Prompts_and_their_paths_are_recognised_with_colour_codes()
    {
        var prompts = new SshPromptParser();
        var paths = new SshPathResolver();
        // A bare ":path$ " counts as a prompt even without user@host before it.
        Assert.True(prompts.LooksLikePrompt(":/usr/sbin$ "));
        Assert.True(prompts.LooksLikePrompt("\x1b[01;32mroot@box\x1b[0m:\x1b[01;34m/data\x1b[0m# "));
        Assert.False(prompts.LooksLikePrompt("total 8"));
        Assert.Equal("/usr/sbin", paths.TryExtract(":/usr/sbin$ "));
        // Colour escapes around user, host and path must not break matching, and the path comes
        // back without them.
        Assert.Equal("/data", paths.TryExtract("\x1b[01;32mroot@box\x1b[0m:\x1b[01;34m/data\x1b[0m# "));
        Assert.Equal("/", paths.TryExtract("/#"));
        // The line ends in a prompt character but holds no path, so nothing is extracted.
        Assert.Null(paths.TryExtract("echo $"));
    }

    [Fact]
    public void Output_is_cleaned_of_escapes_backspaces_and_overwritten_text()
    {
        var parser = new SshShellOutputParser();
        Assert.Equal("dir", parser.Sanitize("\x1b[01;34mdir\x1b[0m"));
        // The backspace removes the "c" before it, leaving "abd".
        Assert.Equal("abd", parser.Sanitize("abc\bd"));
        // A carriage return sends output back to the line start, so "100%" replaces "10%" instead
        // of following it.
        Assert.Equal("100%", parser.Sanitize("10%\r100%"));
        // An OSC title sequence ended by BEL is dropped along with its text.
        Assert.Equal("t", parser.Sanitize("\x1b]0;title\x07t"));
    }

    [Fact]
    public void Completion_lists_directories_for_cd_and_rejects_shell_metacharacters()
    {
        Assert.True(SshShellCompletionCommandBuilder.TryBuild("cd /us", out var cd, out _));
        Assert.Equal("ls -1dp /*/ 2>/dev/null", cd);
        Assert.True(SshShellCompletionCommandBuilder.TryBuild("cat /etc/my\\ fi", out var cat, out _));
        // The escaped space stays inside the fragment, so the listing is still of /etc.
        Assert.Equal("ls -1p /etc/* 2>/dev/null", cat);
        Assert.False(SshShellCompletionCommandBuilder.TryBuild("cat a;rm", out _, out var error));
        Assert.NotEmpty(error);
        // With no argument to complete, no command is built.
        Assert.False(SshShellCompletionCommandBuilder.TryBuild("pwd", out _, out _));
    }

    [Fact]
    public void Startup_pwd_is_kept_out_of_history_then_commands_are_tracked_by_their_echo()
    {
        var gate = new SshBootstrapHistoryGate();
        gate.BeginInitialPwdSync();
        // Echo, path output and prompt of the startup pwd are all suppressed; the prompt ends the
        // gate.
        Assert.True(gate.ShouldSuppress("admin@t:~$ pwd", isPrompt: false, isPathOutput: false));
        Assert.True(gate.ShouldSuppress("/home/admin", isPrompt: false, isPathOutput: true));
        Assert.True(gate.ShouldSuppress("admin@t:~$ ", isPrompt: true, isPathOutput: false));
        Assert.False(gate.IsActive);
        Assert.False(gate.ShouldSuppress("/home/admin", isPrompt: false, isPathOutput: true));

        var tracker = new SshPendingCommandTracker();
        // The command is stored trimmed, and its echo must show the prompt path, then the command
        // text.
        tracker.Begin(" ls ", "/root", DateTime.Now);
        Assert.Null(tracker.TryConsumeEcho("something else"));
        var item = tracker.TryConsumeEcho("/root ls");
        Assert.Equal(("/root", "ls"), (item!.PromptPath, item.CommandText));
        Assert.False(tracker.HasPending);
    }
}
