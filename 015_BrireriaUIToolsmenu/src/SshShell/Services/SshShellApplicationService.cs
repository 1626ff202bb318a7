/*
 * Ties one ISshShellSession to the shell helpers. The constructor builds a dispatcher and parsers
 * over the session and subscribes HandleSessionOutputAsync, so each output line is sanitized and,
 * if any text remains, raised as OutputLineReceived. ConnectAsync builds connection options from
 * the device, records the device only after the session has connected, and then raises
 * DeviceContextChanged. Sending, prompt checks, path extraction, disconnect and dispose are passed
 * straight to the session or to a helper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Brireria.Base.Log;
using Brireria.UI.Toolsmenu.SshShell.Models;
using Brireria.UI.Toolsmenu.SshShell.Services;
using Brireria.UI.Toolsmenu.SshShell.ViewModel;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    /// <summary>
    /// SSH shell application service.
    /// </summary>
    public sealed class SshShellApplicationService : IAsyncDisposable
    {
        private readonly ISshShellSession _session;
        private readonly SshCommandDispatcher _dispatcher;
        private readonly SshShellOutputParser _outputParser;
        private readonly SshPromptParser _promptParser;
        private readonly SshPathResolver _pathResolver;
        private bool _disposed;

        public event EventHandler<string> OutputLineReceived;
        public event EventHandler<SshShellDeviceContext> DeviceContextChanged;

        public SshShellApplicationService()
            : this(new SshShellSession())
        {
        }

        /// <summary>
        /// The parameterless constructor passes a new SshShellSession here; a null session throws
        /// before anything is subscribed.
        /// </summary>
        public SshShellApplicationService(ISshShellSession session)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
            _dispatcher = new SshCommandDispatcher(_session);
            _outputParser = new SshShellOutputParser();
            _promptParser = new SshPromptParser();
            _pathResolver = new SshPathResolver();

            // Lines that arrive while OutputLineReceived has no subscribers are still sanitized
            // and then discarded.
            _session.SubscribeOutput(HandleSessionOutputAsync);
            _session.Disconnected += (_, _) => { };
        }

        public bool IsConnected => _session.IsConnected;
        public SshShellConnectionOptions CurrentOptions { get; private set; }
        public SshShellDeviceContext CurrentDevice { get; private set; }

        public async Task ConnectAsync(SshShellDeviceContext device, string password, CancellationToken cancellationToken = default)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (string.IsNullOrEmpty(device.IpAddress)) throw new InvalidOperationException("Device IP is empty; cannot establish SSH session.");

            // Port and user name are fixed in code, and only host and password come from the
            // caller; a null password becomes an empty string.
            var options = new SshShellConnectionOptions
            {
                Host = device.IpAddress,
                Port = 1212,
                UserName = "admin",
                Password = password ?? string.Empty
            };

            // If the session connect throws, CurrentOptions and CurrentDevice keep their earlier
            // values and DeviceContextChanged is not raised.
            await _session.ConnectAsync(options, cancellationToken).ConfigureAwait(false);

            CurrentOptions = options;
            CurrentDevice = device;
            DeviceContextChanged?.Invoke(this, device);
        }

        public Task SendCommandAsync(string commandText, CancellationToken cancellationToken = default)
        {
            return _dispatcher.SendAsync(commandText, cancellationToken);
        }

        /// <summary>
        /// Sends an interrupt to the running shell command.
        /// </summary>
        public Task SendInterruptAsync()
        {
            return _session.SendInterruptAsync();
        }

        /// <summary>
        /// 发送原始控制键（如 "\t"）而不追加换行。
        /// </summary>
        public Task SendRawInputAsync(string rawText, CancellationToken cancellationToken = default)
        {
            return _dispatcher.SendRawAsync(rawText, cancellationToken);
        }

        /// <summary>
        /// IsPrompt and ExtractPath are not called by HandleSessionOutputAsync; they only expose
        /// the parsers to callers.
        /// </summary>
        public bool IsPrompt(string line)
        {
            return _promptParser.LooksLikePrompt(line);
        }

        // 从提示符行提取当前工作路径
        public string ExtractPath(string promptLine)
        {
            return _pathResolver.TryExtract(promptLine);
        }

        public Task DisconnectAsync() => _session.DisconnectAsync();

        /// <summary>
        /// Runs from the session's output callback; any exception, including one thrown by an
        /// OutputLineReceived handler, is logged and swallowed, so it does not propagate back into
        /// the session.
        /// </summary>
        private async Task HandleSessionOutputAsync(string rawLine)
        {
            string sanitizedLine = string.Empty;

            try
            {
                sanitizedLine = _outputParser.Sanitize(rawLine);
                if (string.IsNullOrEmpty(sanitizedLine))
                {
                    return;
                }

                OutputLineReceived?.Invoke(this, sanitizedLine);
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // The log preview uses the sanitized text when there is any, otherwise the raw
                // line, cut to its first 200 chars.
                string previewSource = string.IsNullOrEmpty(sanitizedLine) ? rawLine : sanitizedLine;
                string preview = previewSource ?? string.Empty;
                if (preview.Length > 200)
                {
                    preview = preview.Substring(0, 200);
                }

                // The device IP falls back from the current device to the host of the current
                // options, then to "unknown" if no connect has succeeded yet.
                string deviceIp = CurrentDevice?.IpAddress ?? CurrentOptions?.Host ?? "unknown";
                NLogHelper.LogWarn(
                    $"[SshShell] HandleSessionOutputAsync failed. SessionId='{_session.SessionId}' DeviceIp='{deviceIp}' " +
                    $"Preview='{preview}' Error='{ex.Message}'");
            }
        }

        public async ValueTask DisposeAsync()
        {
            // The flag makes a second DisposeAsync return without disposing the session again.
            if (_disposed) return;
            _disposed = true;
            await _session.DisposeAsync().ConfigureAwait(false);
        }
    }
}
