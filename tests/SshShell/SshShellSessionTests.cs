/*
 * Runs a live SSH session against a local server whose host and password can be overridden by
 * environment variables. Output arrives through the OutputLineReceived event into a blocking
 * queue, and each step waits there for a line that matches before it sends the next command.
 */
using System.Collections.Concurrent;
using Brireria.UI.Toolsmenu.SshShell.Models;
using Brireria.UI.Toolsmenu.SshShell.Services;
using Renci.SshNet.Common;

namespace Brireria.Tests.SshShell;

/// <summary>
/// The SSH shell against the OpenSSH server that tests/ssh/setup.sh starts on this machine
/// (127.0.0.1:1212, account admin, the algorithms the terminals offer).
/// </summary>
public class SshShellSessionTests
{
    private static readonly string Host = Environment.GetEnvironmentVariable("SSH_TEST_HOST") ?? "127.0.0.1";
    private static readonly string Password = Environment.GetEnvironmentVariable("SSH_TEST_PASSWORD") ?? "brireria-ssh-test";

    private static SshShellDeviceContext Device() => new() { IpAddress = Host, DeviceSn = "SN1", DeviceName = "t" };

    /// <summary>
    /// Lines that don't match are discarded; each take waits up to 200 ms and blocks the calling
    /// thread, and the whole search stops after 10 seconds.
    /// </summary>
    private static async Task<string> WaitForLine(BlockingCollection<string> lines, Func<string, bool> match)
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        while (DateTime.UtcNow < until)
        {
            if (lines.TryTake(out var line, 200) && match(line))
                return line;
        }
        await Task.CompletedTask;
        throw new TimeoutException("no matching line");
    }

    [Fact]
    public async Task Shell_runs_commands_and_follows_the_prompt_path()
    {
        await using var service = new SshShellApplicationService();
        var lines = new BlockingCollection<string>();
        service.OutputLineReceived += (_, line) => lines.Add(line);

        await service.ConnectAsync(Device(), Password);
        Assert.True(service.IsConnected);
        var prompt = await WaitForLine(lines, service.IsPrompt);
        // The home directory shows up in the prompt as "~", not as a full path.
        Assert.Equal("~", service.ExtractPath(prompt));

        await service.SendCommandAsync("cd /tmp");
        // Prompts printed before the cd took effect may still be queued, so the wait is for the
        // one showing /tmp.
        prompt = await WaitForLine(lines, l => service.IsPrompt(l) && service.ExtractPath(l) == "/tmp");
        Assert.Equal("admin@terminal:/tmp$", prompt.Trim());

        await service.SendCommandAsync("echo $((6*7))");
        await WaitForLine(lines, l => l == "42");

        // Ctrl+C ends a running command and the shell prompts again.
        await service.SendCommandAsync("sleep 30");
        // The pause lets sleep start before Ctrl+C is sent; otherwise the interrupt could land
        // before the command runs.
        await Task.Delay(300);
        await service.SendInterruptAsync();
        await WaitForLine(lines, service.IsPrompt);

        await service.DisconnectAsync();
        Assert.False(service.IsConnected);
    }

    [Fact]
    public async Task Wrong_password_is_reported()
    {
        await using var service = new SshShellApplicationService();
        // A rejected password surfaces as the SSH.NET exception, and the service is left
        // disconnected with no current device.
        await Assert.ThrowsAsync<SshAuthenticationException>(() => service.ConnectAsync(Device(), Password + "x"));
        Assert.False(service.IsConnected);
        Assert.Null(service.CurrentDevice);
    }
}
