/*
 * Runs an interactive SSH shell over SSH.NET. ConnectAsync first tears down any earlier session,
 * then connects a new client, opens an xterm shell stream and starts a background read loop on it.
 * The loop decodes UTF-8 output and passes each complete line to the subscribed callback, and it
 * flushes an unterminated tail once the stream stays quiet briefly. Writes go straight to the
 * current stream and throw when there is none. Disconnects can come from the caller, from disposal
 * or from the read loop ending, and _disconnectRaised lets Disconnected fire once per connection.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Brireria.Base.Log;
using Brireria.UI.Toolsmenu.SshShell.ViewModel;
using Renci.SshNet;

namespace Brireria.UI.Toolsmenu.SshShell.Services
{
    /// <summary>
    /// ISshShellSession on SSH.NET: one SshClient (built by SshNetSessionFactory) with one
    /// interactive ShellStream. Output is handed on line by line without the line ending; a
    /// trailing piece without a newline (the shell prompt) is handed on once the stream is quiet.
    /// </summary>
    public sealed class SshShellSession : ISshShellSession
    {
        /// <summary>
        /// After a batch that ends mid-line, the loop waits this long. If no more data has arrived
        /// by then, the tail is emitted on its own; a prompt such as "user@host:~$ " with no
        /// newline is emitted about 80 ms later.
        /// </summary>
        private const int PartialLineQuietMs = 80;

        private SshClient _client;
        private ShellStream _stream;
        private Func<string, Task> _onOutputAsync;
        /// <summary>
        /// It starts at 1, so a DisconnectAsync before any connection raises nothing. ConnectAsync
        /// resets it to 0, and RaiseDisconnected sets it back to 1 the first time.
        /// </summary>
        private int _disconnectRaised = 1;

        public bool IsConnected => _stream != null && _client?.IsConnected == true;
        public string SessionId { get; private set; } = string.Empty;
        public event EventHandler Disconnected;

        public void SubscribeOutput(Func<string, Task> onOutputAsync)
        {
            _onOutputAsync = onOutputAsync;
        }

        public async Task ConnectAsync(SshShellConnectionOptions options, CancellationToken cancellationToken = default)
        {
            // This raises Disconnected for the previous connection if it has not fired yet.
            await DisconnectAsync().ConfigureAwait(false);

            SshClient client = SshNetSessionFactory.CreateClient(options);
            ShellStream stream;
            try
            {
                await client.ConnectAsync(cancellationToken).ConfigureAwait(false);
                // The terminal is 200 columns by 50 rows, with no pixel size and a 4096-byte
                // buffer.
                stream = client.CreateShellStream("xterm", 200, 50, 0, 0, 4096);
            }
            catch
            {
                // The half-built client is disposed and the fields stay null, so the session
                // remains disconnected.
                client.Dispose();
                throw;
            }

            _client = client;
            _stream = stream;
            SessionId = Guid.NewGuid().ToString("N");
            // The reset happens only after the fields are set, so the next disconnect of this
            // connection raises the event.
            Interlocked.Exchange(ref _disconnectRaised, 0);
            // The loop receives this stream object rather than the field, so it can later tell
            // whether it still belongs to the current connection.
            _ = Task.Run(() => ReadLoopAsync(stream));
        }

        public Task WriteLineAsync(string commandText, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            RequireStream().WriteLine(commandText);
            return Task.CompletedTask;
        }

        public Task WriteAsync(string rawText, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            RequireStream().Write(rawText);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ctrl+C (ETX) through the terminal, so the remote shell interrupts its foreground job.
        /// </summary>
        public Task SendInterruptAsync()
        {
            return WriteAsync("\x03");
        }

        public Task DisconnectAsync()
        {
            // Exchange takes and nulls each field atomically, so when the caller and the read loop
            // both disconnect, each object is disposed only once.
            ShellStream stream = Interlocked.Exchange(ref _stream, null);
            SshClient client = Interlocked.Exchange(ref _client, null);
            try
            {
                stream?.Dispose();
                if (client != null)
                {
                    if (client.IsConnected)
                    {
                        client.Disconnect();
                    }
                    client.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so Disconnected is still raised below.
                NLogHelper.LogWarn($"[SshShell] disconnect of session '{SessionId}' failed: {ex.Message}");
            }

            RaiseDisconnected();
            return Task.CompletedTask;
        }

        public async ValueTask DisposeAsync()
        {
            await DisconnectAsync().ConfigureAwait(false);
        }

        private ShellStream RequireStream()
        {
            return _stream ?? throw new InvalidOperationException("SSH session is not connected.");
        }

        private async Task ReadLoopAsync(ShellStream stream)
        {
            // A stateful decoder holds a multi-byte character that is split across two reads until
            // its remaining bytes arrive. The chars array is sized so GetChars always fits a full
            // buffer.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            byte[] buffer = new byte[4096];
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            StringBuilder line = new StringBuilder();
            try
            {
                while (true)
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        // A read of zero or fewer bytes ends the loop.
                        break;
                    }

                    int count = decoder.GetChars(buffer, 0, read, chars, 0);
                    for (int i = 0; i < count; i++)
                    {
                        if (chars[i] != '\n')
                        {
                            line.Append(chars[i]);
                            continue;
                        }

                        // This strips CRLF endings, so "ls\r\n" is emitted as "ls".
                        if (line.Length > 0 && line[line.Length - 1] == '\r')
                        {
                            line.Length--;
                        }
                        await EmitAsync(line.ToString()).ConfigureAwait(false);
                        line.Clear();
                    }

                    if (line.Length > 0)
                    {
                        await Task.Delay(PartialLineQuietMs).ConfigureAwait(false);
                        // If more data is waiting, the tail stays in the builder and joins the
                        // next read.
                        if (!stream.DataAvailable)
                        {
                            await EmitAsync(line.ToString()).ConfigureAwait(false);
                            line.Clear();
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                NLogHelper.LogWarn($"[SshShell] read loop of session '{SessionId}' ended: {ex.Message}");
            }

            // Only the loop for the current stream disconnects. A loop from an earlier connection
            // that ends after a reconnect leaves the new session alone.
            if (ReferenceEquals(_stream, stream))
            {
                await DisconnectAsync().ConfigureAwait(false);
            }
        }

        private Task EmitAsync(string line)
        {
            // The handler is read once into a local so a concurrent SubscribeOutput cannot change
            // it between the check and the call. Without a subscriber, the line is dropped.
            Func<string, Task> handler = _onOutputAsync;
            return handler == null ? Task.CompletedTask : handler(line);
        }

        private void RaiseDisconnected()
        {
            // Only the first call after a connect sees 0 and invokes the event.
            if (Interlocked.Exchange(ref _disconnectRaised, 1) == 0)
            {
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
