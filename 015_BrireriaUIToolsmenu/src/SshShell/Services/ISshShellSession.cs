/*
 * Contract for an interactive SSH shell: connect with options, send lines or raw text, receive
 * output through an async callback, interrupt, disconnect, and hear about disconnection through
 * the Disconnected event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brireria.UI.Toolsmenu.SshShell.ViewModel;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    public interface ISshShellSession : IAsyncDisposable
    {
        bool IsConnected { get; }
        string SessionId { get; }
        Task ConnectAsync(SshShellConnectionOptions options, CancellationToken cancellationToken = default);
        Task WriteLineAsync(string commandText, CancellationToken cancellationToken = default);
        Task WriteAsync(string rawText, CancellationToken cancellationToken = default);
        void SubscribeOutput(Func<string, Task> onOutputAsync);
        Task SendInterruptAsync();
        Task DisconnectAsync();
        event EventHandler Disconnected;
    }
}
