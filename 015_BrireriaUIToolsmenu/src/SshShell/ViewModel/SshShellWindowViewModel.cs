/*
 * Drives an SSH shell window. It holds the device context, connection flags, input line, command
 * history and Tab-completion state that the view binds to, and forwards commands to
 * SshShellApplicationService. Lines from the service's OutputLineReceived event are marshalled to
 * the UI thread and go through AppendSessionLine in a fixed order: the bootstrap gate may swallow
 * the automatic pwd sync, the pending-command tracker turns an echo into a finished history entry,
 * Tab completion collects candidate lines, and any remaining line becomes plain output. Generated
 * property-change hooks recompute CanInteractWithShell, CanReconnect and the device text whenever
 * the context, status or connection flags change, so callers set those properties and let the
 * hooks derive the rest.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Toolsmenu.SshShell.Models;
using Brireria.UI.Toolsmenu.SshShell.Services;
using Config;
using DeviceStatus = brireria.Core.Device.Model.Device.DeviceStatus;
using DeviceStatusValue = brireria.Core.Device.Model.Device.DeviceStatus;

namespace Brireria.UI.Toolsmenu.SshShell.ViewModel
{
    public partial class SshShellWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Both limits are used only by the _historyBuffer constructor below. HistoryItems is bound
        /// to that buffer's Items, so the view shows whatever the buffer keeps.
        /// </summary>
        private const int MaxHistoryItems = 5000;
        private const int HistoryItemsRetainedAfterTrim = 1000;

        /// <summary>
        /// The constructor replaces this with _historyBuffer.Items, so this initial collection is
        /// never shown. All appends go through the buffer, not through this property.
        /// </summary>
        [ObservableProperty] private ObservableCollection<CommandHistoryItem> _historyItems = new ObservableCollection<CommandHistoryItem>();
        [ObservableProperty] private string _currentPath = string.Empty;
        [ObservableProperty] private string _currentInput = string.Empty;
        [ObservableProperty] private string _statusText = string.Empty;
        [ObservableProperty] private string _historyDisplayText = string.Empty;
        [ObservableProperty] private string _windowTitle = "SSH";
        [ObservableProperty] private string _connectionStateText = string.Empty;
        /// <summary>
        /// Starts with the select-a-device text, which is the same value BuildDeviceStateText
        /// returns when there is no context or device.
        /// </summary>
        [ObservableProperty] private string _deviceStateText = ResourceDictionaryManager.GetResource("Debugging_PleaseSelectScreen");
        [ObservableProperty] private SshShellDeviceContext _deviceContext;
        [ObservableProperty] private DeviceStatus? _deviceStatus;
        /// <summary>
        /// CanInteractWithShell requires IsSshConnected, DeviceStatus and DeviceContext all
        /// together. CanReconnect is also derived from them, through the partial change hooks at
        /// the end of the class.
        /// </summary>
        [ObservableProperty] private bool _isSshConnected;
        [ObservableProperty] private bool _canInteractWithShell;
        [ObservableProperty] private bool _isConnecting;
        [ObservableProperty] private bool _canReconnect;
        [ObservableProperty] private bool _hasCandidates;
        /// <summary>
        /// Contents of the candidate bar. IsCompletionActive, CanNavigateLeft/Right and
        /// _completionIndex all index into this collection.
        /// </summary>
        [ObservableProperty] private ObservableCollection<CompletionCandidateItem> _completionCandidates = new ObservableCollection<CompletionCandidateItem>();

        private readonly BoundedObservableCollection<CommandHistoryItem> _historyBuffer = new BoundedObservableCollection<CommandHistoryItem>(
            MaxHistoryItems,
            HistoryItemsRetainedAfterTrim);
        private readonly SshShellApplicationService _applicationService;
        /// <summary>
        /// Submitted command strings in send order, kept apart from the displayed history and used
        /// only for Up/Down navigation.
        /// </summary>
        private readonly List<string> _commandHistory = new List<string>();
        /// <summary>
        /// Navigation cursor into _commandHistory, where Count means the fresh line past the newest
        /// entry. After three submissions it is 3. Up moves it to 2, and Down from 2 returns it to
        /// 3 and restores the draft. It is -1 only while the list is empty.
        /// </summary>
        private int _historyIndex = -1;
        /// <summary>
        /// The text being typed when Up first left the fresh line. Down past the newest entry puts
        /// it back.
        /// </summary>
        private string _draftInputBeforeHistoryNavigation = string.Empty;
        /// <summary>
        /// The last prompt line received, trimmed. It is attached to the next submitted command as
        /// its prompt, with a path-built prompt used when this is empty.
        /// </summary>
        private string _currentPromptText = string.Empty;
        /// <summary>
        /// Decides which lines of the automatic pwd sent after connecting are kept out of history.
        /// ConnectAsync arms it with BeginInitialPwdSync.
        /// </summary>
        private readonly SshBootstrapHistoryGate _bootstrapHistoryGate = new SshBootstrapHistoryGate();
        /// <summary>
        /// Holds the command awaiting its echo. Begin records it on submit, TryConsumeEcho returns
        /// the completed history item when a matching line arrives, and Fail returns an error item.
        /// </summary>
        private readonly SshPendingCommandTracker _pendingCommandTracker = new SshPendingCommandTracker();

        // -- completion state --
        private int _completionIndex = -1;
        /// <summary>
        /// True from sending the completion ls command until the prompt or timeout that ends
        /// collection. While it is set, AppendSessionLine routes output into _completionLines
        /// instead of history.
        /// </summary>
        private bool _collectingCandidates;
        /// <summary>
        /// The last status line written to history, in normalized form, so an identical consecutive
        /// status is dropped. It is cleared on context changes and history clears so the same
        /// status can appear again.
        /// </summary>
        private string _lastStatusHistoryMessage = string.Empty;
        /// <summary>
        /// The filename prefix and directory split from the token being completed. For example, the
        /// input 'cat /proc/s' gives dir '/proc/' and prefix 's'.
        /// </summary>
        private string _completionPrefix = string.Empty;
        private string _completionListDir = string.Empty;
        private readonly System.Collections.Generic.List<string> _completionLines = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Each Tab cancels the previous 800 ms timer through this source, so an older timer cannot
        /// finish a newer collection.
        /// </summary>
        private CancellationTokenSource _collectCts;

        // -- unified completion state --
        public bool IsCompletionActive => CompletionCandidates.Count > 0;
        public int CompletionIndex => _completionIndex;
        /// <summary>
        /// The left/right navigation flags stop at the ends, unlike CycleNext and CyclePrevious,
        /// which wrap around.
        /// </summary>
        public bool CanNavigateLeft => HasCandidates && _completionIndex > 0;
        public bool CanNavigateRight => HasCandidates && _completionIndex < CompletionCandidates.Count - 1;
        /// <summary>
        /// These Show* flags and PromptStatusText are computed, so RaisePromptBarStateChanged
        /// notifies them by hand.
        /// </summary>
        public bool ShowCandidatesBar => CanInteractWithShell && HasCandidates;
        public bool ShowPromptStatus => !CanInteractWithShell && !string.IsNullOrWhiteSpace(PromptStatusText);
        public bool ShowPromptPath => CanInteractWithShell && !HasCandidates;
        public string PromptStatusText => BuildPromptStatusText();
        public bool HasHistory => _commandHistory.Count > 0;
        /// <summary>
        /// Set by the view. It is posted through the dispatcher after a connect when
        /// ShouldFocusAfterNextSuccessfulConnect is set, and that flag clears after one use.
        /// </summary>
        public Action FocusInputRequested { get; set; }
        public bool ShouldFocusAfterNextSuccessfulConnect { get; set; }
        public SshShellWindowViewModel()
            : this(new SshShellApplicationService())
        {
        }

        /// <summary>
        /// Subscribes to the service output and language-change events. DisconnectAndDisposeAsync
        /// removes both handlers.
        /// </summary>
        public SshShellWindowViewModel(SshShellApplicationService applicationService)
        {
            _applicationService = applicationService
                ?? throw new ArgumentNullException(nameof(applicationService));
            // From here on the view is bound to the buffer's collection.
            HistoryItems = _historyBuffer.Items;
            _applicationService.OutputLineReceived += OnApplicationServiceOutput;
            // Removing before adding keeps this instance at a single subscription.
            CommonAppConfig.AppLanguageChanged -= OnLanguageChanged;
            CommonAppConfig.AppLanguageChanged += OnLanguageChanged;

            // The welcome item shows only until a device context is applied, because
            // ApplyDeviceContext clears history.
            AppendHistoryItem(new CommandHistoryItem
            {
                CommandText = "Welcome to SSH Shell.\nType a command and press Enter to send.\nUse Up/Down for history, Esc to clear input."
            });
        }

        public void ApplyDeviceContext(SshShellDeviceContext context)
        {
            DeviceContext = context ?? throw new ArgumentNullException(nameof(context));
            WindowTitle = context.WindowTitle;
            ConnectionStateText = $"Disconnected - {context.IpAddress}";
            CurrentPath = string.Empty;
            _currentPromptText = string.Empty;
            CurrentInput = string.Empty;
            ResetCompletionState();
            IsSshConnected = false;
            // Set from context.IsOnlineLogged. While true it keeps CanReconnect false and makes
            // PromptStatusText show the connecting text.
            IsConnecting = context.IsOnlineLogged;
            _lastStatusHistoryMessage = string.Empty;
            // DeviceStatus is not reset here, so the text uses the previous status until
            // UpdateDeviceAvailability supplies a new one.
            DeviceStateText = BuildDeviceStateText(DeviceStatus, context);
            // Called explicitly because IsSshConnected may already have been false. In that case
            // its generated hook does not run.
            UpdateCanInteractWithShell();
            // Cleared last, which removes the welcome text and any output from the previous
            // device.
            ClearHistory();
        }

        /// <summary>
        /// Returns to the no-device state without touching history or the service connection.
        /// </summary>
        public void ClearDeviceContext()
        {
            DeviceContext = null;
            DeviceStatus = null;
            WindowTitle = "SSH";
            CurrentPath = string.Empty;
            _currentPromptText = string.Empty;
            CurrentInput = string.Empty;
            ResetCompletionState();
            IsSshConnected = false;
            IsConnecting = false;
            _lastStatusHistoryMessage = string.Empty;
            DeviceStateText = ResourceDictionaryManager.GetResource("Debugging_PleaseSelectScreen");
            ConnectionStateText = "Disconnected";
            UpdateCanInteractWithShell();
        }

        /// <summary>
        /// Any status other than OnlineLogged, null included, drops both connection flags, so the
        /// shell input locks.
        /// </summary>
        public void UpdateDeviceAvailability(DeviceStatus? deviceStatus)
        {
            DeviceStatus = deviceStatus;
            DeviceStateText = BuildDeviceStateText(deviceStatus, DeviceContext);
            if (deviceStatus != DeviceStatusValue.OnlineLogged)
            {
                IsSshConnected = false;
                IsConnecting = false;
            }

            UpdateCanInteractWithShell();
        }

        public void SetStatusMessageSafe(string text) => SetConnectionStateTextSafe(text);

        /// <summary>
        /// Writes directly on the UI thread and otherwise marshals through
        /// UiDispatcherHelper.Invoke. When Application.Current or its dispatcher is null, the check
        /// fails and the invoke path is taken.
        /// </summary>
        public void SetConnectionStateTextSafe(string text)
        {
            if (Application.Current?.Dispatcher?.CheckAccess() == true)
            {
                ConnectionStateText = text;
                return;
            }

            UiDispatcherHelper.Invoke(() => ConnectionStateText = text);
        }

        /// <summary>
        /// Whitespace-only text is dropped before any marshalling.
        /// </summary>
        public void AppendStatusHistoryMessageSafe(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            if (Application.Current?.Dispatcher?.CheckAccess() == true)
            {
                AppendStatusHistoryMessage(text);
                return;
            }

            UiDispatcherHelper.Invoke(() => AppendStatusHistoryMessage(text));
        }

        /// <summary>
        /// Throws when no device context is set. Errors from the service's ConnectAsync propagate
        /// and leave IsSshConnected false. After connecting, it sends pwd so its reply sets the
        /// first CurrentPath. ConfigureAwait(false) means later steps may run off the UI thread, so
        /// the status text goes through the safe setter.
        /// </summary>
        public async Task ConnectAsync(string password, CancellationToken cancellationToken = default)
        {
            if (DeviceContext == null)
            {
                throw new InvalidOperationException("Device context is not set.");
            }

            await _applicationService.ConnectAsync(DeviceContext, password, cancellationToken).ConfigureAwait(false);
            IsSshConnected = true;
            SetConnectionStateTextSafe($"Connected - {DeviceContext.IpAddress}");
            // The gate must be armed before pwd is sent so that it sees the reply lines.
            _bootstrapHistoryGate.BeginInitialPwdSync();

            await _applicationService.SendCommandAsync("pwd").ConfigureAwait(false);
            // The focus request is queued on the UI thread at Normal priority rather than run
            // inline.
            if (ShouldFocusAfterNextSuccessfulConnect)
            {
                ShouldFocusAfterNextSuccessfulConnect = false;
                UiDispatcherHelper.Post(
                    () => FocusInputRequested?.Invoke(),
                    System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Captures the serial and IP before awaiting, so that if another device context is applied
        /// meanwhile, its status text is left alone. IsSshConnected becomes false whether the
        /// disconnect succeeds or throws, and an exception becomes the status text instead of
        /// propagating.
        /// </summary>
        public async Task DisconnectAsync()
        {
            var disconnectDeviceSn = DeviceContext?.DeviceSn;
            var disconnectIpAddress = DeviceContext?.IpAddress;
            try
            {
                await _applicationService.DisconnectAsync().ConfigureAwait(false);
                IsSshConnected = false;
                if (DeviceContext?.DeviceSn == disconnectDeviceSn)
                {
                    SetConnectionStateTextSafe(!string.IsNullOrEmpty(disconnectIpAddress)
                        ? $"Disconnected - {disconnectIpAddress}"
                        : "Disconnected");
                }
            }
            catch (Exception ex)
            {
                IsSshConnected = false;
                if (DeviceContext?.DeviceSn == disconnectDeviceSn)
                {
                    SetConnectionStateTextSafe($"Disconnect error: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Detaches both handlers and drops any pending command before disposing the service, so no
        /// further output reaches this instance. The view flags are not reset.
        /// </summary>
        public Task DisconnectAndDisposeAsync()
        {
            _applicationService.OutputLineReceived -= OnApplicationServiceOutput;
            CommonAppConfig.AppLanguageChanged -= OnLanguageChanged;
            _pendingCommandTracker.Clear();
            return _applicationService.DisposeAsync().AsTask();
        }

        private void OnApplicationServiceOutput(object sender, string line)
        {
            if (Application.Current?.Dispatcher?.CheckAccess() == true)
            {
                AppendSessionLine(line);
                return;
            }

            UiDispatcherHelper.Invoke(() => AppendSessionLine(line));
        }

        /// <summary>
        /// A line counts as path output when it starts with '/' and has no space, such as '/root'
        /// from pwd. Prompt state is updated in every branch below, so a prompt still moves
        /// CurrentPath even when its line is hidden.
        /// </summary>
        private void AppendSessionLine(string line)
        {
            var isPrompt = _applicationService.IsPrompt(line);
            var isPathOutput = !string.IsNullOrEmpty(line) && line.StartsWith("/") && !line.Contains(' ');

            // The gate comes first, so bootstrap pwd lines never match a pending user command or
            // land in history.
            if (_bootstrapHistoryGate.ShouldSuppress(line, isPrompt, isPathOutput))
            {
                UpdatePromptStateFromLine(line, isPathOutput);
                return;
            }

            // The echo completes the submitted command's history entry, and the echo line itself
            // is not added as output.
            if (_pendingCommandTracker.TryConsumeEcho(line) is CommandHistoryItem completedCommand)
            {
                UpdatePromptStateFromLine(line, isPathOutput);
                AppendHistoryItem(completedCommand);
                return;
            }

            UpdatePromptStateFromLine(line, isPathOutput);

            // Phase 2: collecting candidates
            if (_collectingCandidates)
            {
                var trimmed = line.Trim();
                if (!string.IsNullOrEmpty(trimmed))
                {
                    // The shell echoes the completion ls command, so lines containing its flags
                    // are skipped to keep them out of the candidates.
                    if (trimmed.Contains("ls -1d") || trimmed.Contains("ls -1p"))
                    {
                        NLogHelper.LogDebug($"[SshShellTab] Skip echo: [{trimmed}]");
                        return;
                    }

                    // The next prompt ends collection and parses at once. The 800 ms timer then
                    // finds _collectingCandidates false and does nothing.
                    if (isPrompt)
                    {
                        NLogHelper.LogDebug($"[SshShellTab] Prompt arrived, {_completionLines.Count} lines collected");
                        _collectingCandidates = false;
                        ParseCollectedLines();
                    }
                    else
                    {
                        NLogHelper.LogDebug($"[SshShellTab] Collect: [{trimmed}]");
                        _completionLines.Add(trimmed);
                    }
                }
                // Blank lines during collection are dropped too, and nothing collected reaches
                // history.
                return;
            }

            // Outside collection, prompts show only through CurrentPath and never as history
            // lines.
            if (isPrompt)
            {
                return;
            }

            var historyItem = new CommandHistoryItem
            {
                CommandText = string.Empty,
                OutputText = line,
                CreatedAt = DateTime.Now
            };

            AppendHistoryItem(historyItem);
        }

        /// <summary>
        /// A prompt sets CurrentPath only when ExtractPath yields a path, and the trimmed prompt is
        /// kept for history. A bare path line such as '/tmp\r' sets CurrentPath to '/tmp' and the
        /// built prompt ':/tmp #'.
        /// </summary>
        private void UpdatePromptStateFromLine(string line, bool isPathOutput)
        {
            if (_applicationService.IsPrompt(line))
            {
                var extractedPath = _applicationService.ExtractPath(line);
                if (!string.IsNullOrEmpty(extractedPath))
                {
                    CurrentPath = extractedPath;
                    _currentPromptText = NormalizePromptText(line);
                }
            }
            else if (isPathOutput)
            {
                CurrentPath = line.TrimEnd('\r');
                _currentPromptText = BuildFallbackPromptText(CurrentPath);
            }
        }

        /// <summary>
        /// Called when the user presses Tab. Starts a new completion session.
        /// </summary>
        public void OnTabPressed(string currentInput)
        {
            if (!CanInteractWithShell)
            {
                ResetCompletionState();
                return;
            }

            // Empty input or a single word completes command names locally from CommonCommands.
            // Only input containing a space sends an ls to the device.
            if (string.IsNullOrEmpty(currentInput))
            {
                ShowCommandCandidates(string.Empty);
                return;
            }

            if (!currentInput.Contains(' '))
            {
                ShowCommandCandidates(currentInput);
                return;
            }

            // When the builder cannot make an ls command, its message goes to StatusText and any
            // earlier candidates are cleared.
            if (!SshShellCompletionCommandBuilder.TryBuild(currentInput, out var lsCommand, out var errorMessage))
            {
                ResetCompletionState();
                StatusText = errorMessage;
                return;
            }

            StatusText = string.Empty;

            StartCollectingCandidates(currentInput, lsCommand);
        }

        /// <summary>
        /// Only one collection runs at a time, and each Tab replaces the previous one. The ls send
        /// is fire-and-forget, so its errors are not observed here. The timer finalizes on the UI
        /// thread only while collection is still active, which covers output that never ends with a
        /// recognized prompt.
        /// </summary>
        private void StartCollectingCandidates(string currentInput, string lsCommand)
        {
            // Only the token part is used here. For example, 'cd /var/lo' gives '/var/lo', which
            // splits into '/var/' and 'lo'.
            var (completionCommand, cmdPrefix) = SplitCompletionInput(currentInput);
            var (dir, prefix) = SplitPathToken(cmdPrefix);
            _completionPrefix = prefix;
            _completionListDir = dir;
            _completionLines.Clear();

            // 取消上次 Tab 的残留超时任务
            try { _collectCts?.Cancel(); _collectCts?.Dispose(); } catch {}
            _collectCts = new CancellationTokenSource();
            var ct = _collectCts.Token;

            // The flag is set before sending so the first output line is already routed to
            // collection.
            _collectingCandidates = true;
            NLogHelper.LogDebug($"[SshShellTab] Shell stream: [{lsCommand}]");
            _ = _applicationService.SendCommandAsync(lsCommand);

            _ = Task.Run(async () =>
            {
                try
                {
                    // The next Tab cancels this delay with an OperationCanceledException, which is
                    // caught silently below.
                    await Task.Delay(800, ct).ConfigureAwait(false);
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }
                    UiDispatcherHelper.Invoke(() =>
                    {
                        if (_collectingCandidates)
                        {
                            FinalizeCollection();
                        }
                    });
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    NLogHelper.LogWarn($"[SshShellTab] Timeout error: {ex.Message}");
                }
            });
        }

        private void FinalizeCollection()
        {
            _collectingCandidates = false;
            ParseCollectedLines();
        }

        /// <summary>
        /// Strips the listed directory from the front of each line for display and keeps lines
        /// whose remainder starts with the prefix, ignoring case. The inserted value is the full
        /// line passed through EscapeCompletionValue. For example, dir '/proc/', prefix 's' and
        /// line '/proc/self/' display 'self/'. A line equal to the directory keeps the full line.
        /// No lines or no matches clear the completion state.
        /// </summary>
        private void ParseCollectedLines()
        {
            var completions = new List<string>();
            var insertValues = new List<string>();
            if (_completionLines.Count == 0)
            {
                ResetCompletionState();
                return;
            }

            foreach (var line in _completionLines)
            {
                // Shell output may include the full directory path; strip it.
                var raw = line;
                if (!string.IsNullOrEmpty(_completionListDir) && line.StartsWith(_completionListDir))
                {
                    raw = line.Substring(_completionListDir.Length);
                    if (string.IsNullOrEmpty(raw)) raw = line;
                }

                if (string.IsNullOrEmpty(_completionPrefix) ||
                    raw.StartsWith(_completionPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    completions.Add(raw);
                    insertValues.Add(SshShellCompletionCommandBuilder.EscapeCompletionValue(line));
                }
            }

            if (completions.Count == 0)
            {
                ResetCompletionState();
                return;
            }

            NLogHelper.LogDebug($"[SshShellTab] Parsed {completions.Count} candidates");
            FillCandidatesWithValues(completions.ToArray(), insertValues.ToArray());
        }

        // -- command-word candidate lookup (no LS) --
        private static readonly string[] CommonCommands = new[]
        {
            "ls", "cd", "pwd", "cat", "mkdir", "rm", "cp", "mv", "grep", "chmod",
            "clear", "ping", "ifconfig", "ps", "top", "find", "tar", "zip",
            "unzip", "echo", "touch", "ln", "mount", "umount", "df", "du",
            "head", "tail", "less", "more", "who", "whoami", "id", "date",
            "kill", "killall", "netstat", "route", "ip", "dmesg",
            "reboot", "shutdown", "export", "env", "set", "unset", "alias",
            "type", "which", "whereis", "su", "sudo", "passwd", "chown",
            "chgrp", "dd", "sync"
        };

        /// <summary>
        /// With an empty prefix, the list keeps its declared order. With a prefix, the matches are
        /// sorted, so 'k' gives 'kill', 'killall'. A single match replaces the input directly.
        /// </summary>
        private void ShowCommandCandidates(string prefix)
        {
            string[] displays = string.IsNullOrEmpty(prefix)
                ? CommonCommands
                : CommonCommands
                    .Where(c => c.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(c => c)
                    .ToArray();

            if (displays.Length == 0)
            {
                ResetCompletionState();
                return;
            }

            FillCandidates(displays);
        }

        // -- path token splitting --
        /// <summary>
        /// Splits a path token into (directory-part, filename-prefix).
        ///  "/proc/s"       → ("/proc/", "s")
        ///  "s"             → ("", "s")
        ///  "/src/it/"      → ("/src/it/", "")
        /// </summary>
        private static (string Dir, string Prefix) SplitPathToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return ("", "");
            }

            // Splitting at the last slash keeps nested directories in Dir. A trailing slash yields
            // an empty prefix, which matches every listed entry.
            var lastSlash = token.LastIndexOf('/');
            if (lastSlash >= 0)
            {
                return (token.Substring(0, lastSlash + 1), token.Substring(lastSlash + 1));
            }

            return ("", token);
        }

        /// <summary>
        /// For cd and ls, the token is everything after the first space, so escaped spaces stay
        /// inside it. For other commands, it is the text after the last unescaped space, so 'cp
        /// a.txt /tm' gives '/tm'. Input without a space returns an empty token.
        /// </summary>
        private static (string Command, string CommandPrefix) SplitCompletionInput(string currentInput)
        {
            var firstSpace = currentInput.IndexOf(' ');
            if (firstSpace < 0)
            {
                return (currentInput, string.Empty);
            }

            var command = currentInput.Substring(0, firstSpace).Trim();
            string commandPrefix;
            if (string.Equals(command, "cd", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(command, "ls", StringComparison.OrdinalIgnoreCase))
            {
                commandPrefix = currentInput.Substring(firstSpace + 1).TrimStart();
            }
            else
            {
                var lastWhitespace = FindLastUnescapedWhitespace(currentInput);
                commandPrefix = currentInput.Substring(lastWhitespace + 1).TrimStart();
            }

            return (command, commandPrefix);
        }

        /// <summary>
        /// Scans from the end for a space preceded by an even number of backslashes, since an odd
        /// count means the space is escaped. In 'cat a\ b', the space after one backslash is
        /// skipped and index 3 is returned. Returns -1 when no unescaped space exists, and the
        /// caller then takes the whole input.
        /// </summary>
        private static int FindLastUnescapedWhitespace(string text)
        {
            for (var i = text.Length - 1; i >= 0; i--)
            {
                if (text[i] != ' ')
                {
                    continue;
                }

                var backslashes = 0;
                for (var j = i - 1; j >= 0 && text[j] == '\\'; j--)
                {
                    backslashes++;
                }

                if (backslashes % 2 == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        // -- candidate injection --
        private void FillCandidates(string[] items)
        {
            FillCandidatesWithValues(items, items);
        }

        /// <summary>
        /// Replacement is a single pass, so '///' becomes '//'.
        /// </summary>
        private static string SanitizePath(string path)
        {
            // LS 输出时路径拼接可能产生 // 连续斜杠，清理后方便直接复制粘贴使用
            return path.Replace("//", "/");
        }

        /// <summary>
        /// A single candidate is inserted straight into the input without opening the bar.
        /// Otherwise the bar is rebuilt with the first item selected. values is indexed by the
        /// display loop, so both arrays must have the same length.
        /// </summary>
        private void FillCandidatesWithValues(string[] displays, string[] values)
        {
            if (displays.Length == 1)
            {
                ReplaceInputWithCandidate(SanitizePath(values[0]));
                SelectionIndexChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            CompletionCandidates.Clear();
            for (int i = 0; i < displays.Length; i++)
            {
                var candidate = SanitizePath(values[i]);
                CompletionCandidates.Add(new CompletionCandidateItem
                {
                    Display = SanitizePath(displays[i]),
                    CompletionValue = candidate,
                    IsSelected = i == 0
                });
            }
            _completionIndex = 0;
            HasCandidates = true;
            // IsCompletionActive and the navigation flags are computed, so they are notified by
            // hand after the collection changes.
            OnPropertyChanged(nameof(IsCompletionActive));
            OnPropertyChanged(nameof(CanNavigateLeft));
            OnPropertyChanged(nameof(CanNavigateRight));
        }

        // -- manual selection (mouse) --
        public void SelectCandidate(int index)
        {
            // Moves the highlight only. The input changes when ConfirmCompletion runs.
            if (!IsCompletionActive || index < 0 || index >= CompletionCandidates.Count)
            {
                return;
            }

            CompletionCandidates[_completionIndex].IsSelected = false;
            _completionIndex = index;
            CompletionCandidates[index].IsSelected = true;
        }

        // -- confirm selection (Enter) --
        public void ConfirmCompletion()
        {
            // Writes the selected value into the input, then closes the bar.
            if (!IsCompletionActive)
            {
                return;
            }

            var selected = CompletionCandidates[_completionIndex].CompletionValue;
            ReplaceInputWithCandidate(selected);
            ResetCompletionState();
        }

        public event EventHandler SelectionIndexChanged;

        // -- cycling through candidates (Tab) --
        public bool CycleNext()
        {
            // Wraps around, so with three candidates index 2 goes to 0. Each step writes the new
            // selection into the input at once. Returns false when no bar is open, leaving Tab to
            // the caller.
            if (!IsCompletionActive)
            {
                return false;
            }

            CompletionCandidates[_completionIndex].IsSelected = false;
            _completionIndex = (_completionIndex + 1) % CompletionCandidates.Count;
            CompletionCandidates[_completionIndex].IsSelected = true;
            SyncSelectedToInput();
            OnPropertyChanged(nameof(CanNavigateLeft));
            OnPropertyChanged(nameof(CanNavigateRight));
            SelectionIndexChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Adding Count before the modulo keeps the index non-negative. With three candidates,
        /// index 0 goes to (0-1+3)%3 = 2.
        /// </summary>
        public bool CyclePrevious()
        {
            if (!IsCompletionActive)
            {
                return false;
            }

            CompletionCandidates[_completionIndex].IsSelected = false;
            _completionIndex = (_completionIndex - 1 + CompletionCandidates.Count) % CompletionCandidates.Count;
            CompletionCandidates[_completionIndex].IsSelected = true;
            SyncSelectedToInput();
            OnPropertyChanged(nameof(CanNavigateLeft));
            OnPropertyChanged(nameof(CanNavigateRight));
            SelectionIndexChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        private void SyncSelectedToInput()
        {
            if (!IsCompletionActive || _completionIndex < 0 || _completionIndex >= CompletionCandidates.Count)
            {
                return;
            }

            ReplaceInputWithCandidate(CompletionCandidates[_completionIndex].CompletionValue);
        }

        /// <summary>
        /// Keeps everything up to and including the last space and replaces the rest. For example,
        /// 'cat /pr' with '/proc/' becomes 'cat /proc/'. Input without a space is replaced whole.
        /// </summary>
        private void ReplaceInputWithCandidate(string candidate)
        {
            var current = CurrentInput ?? string.Empty;
            var lastSpace = current.LastIndexOf(' ');
            var safeCandidate = SanitizePath(candidate);
            CurrentInput = lastSpace >= 0 ? current.Substring(0, lastSpace + 1) + safeCandidate : safeCandidate;
        }

        // -- cleanup --
        public void ResetCompletionState()
        {
            // Also stops any collection in progress and drops the gathered lines, so late ls
            // output goes to history as plain output. The pending timer is not cancelled; it finds
            // the flag false and does nothing.
            CompletionCandidates.Clear();
            _completionIndex = -1;
            HasCandidates = false;
            OnPropertyChanged(nameof(IsCompletionActive));
            OnPropertyChanged(nameof(CanNavigateLeft));
            OnPropertyChanged(nameof(CanNavigateRight));
            _collectingCandidates = false;
            _completionLines.Clear();
        }

        /// <summary>
        /// Records the command for Up/Down, registers it with the tracker along with the current
        /// prompt, then sends it. The history entry appears when its echo arrives in
        /// AppendSessionLine, or at once as a failed item if sending throws. The input is cleared
        /// in both cases.
        /// </summary>
        public async Task SubmitCommandAsync()
        {
            if (!CanInteractWithShell)
            {
                return;
            }

            var commandText = CurrentInput?.Trim();
            if (string.IsNullOrEmpty(commandText))
            {
                return;
            }

            ResetCompletionState();

            _commandHistory.Add(commandText);
            // Pointing past the newest entry means the next Up shows this command.
            _historyIndex = _commandHistory.Count;
            OnPropertyChanged(nameof(HasHistory));

            _pendingCommandTracker.Begin(
                commandText,
                promptText: GetPromptTextForHistory(),
                sentAt: DateTime.Now);

            try
            {
                await _applicationService.SendCommandAsync(commandText).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Marshalled because code after ConfigureAwait(false) may run off the UI thread.
                var failedItem = _pendingCommandTracker.Fail($"[send error] {ex.Message}");
                if (failedItem != null)
                {
                    AddHistoryItemSafe(failedItem);
                }
            }

            CurrentInput = string.Empty;
            _draftInputBeforeHistoryNavigation = string.Empty;
            StatusText = string.Empty;
        }

        /// <summary>
        /// When the shell is not interactive, both raw send methods return completed tasks without
        /// sending.
        /// </summary>
        public Task SendInterruptAsync()
        {
            if (!CanInteractWithShell)
            {
                return Task.CompletedTask;
            }

            return _applicationService.SendInterruptAsync();
        }

        public Task SendRawInputAsync(string raw, CancellationToken cancellationToken = default)
        {
            if (!CanInteractWithShell)
            {
                return Task.CompletedTask;
            }

            if (string.IsNullOrEmpty(raw))
            {
                return Task.CompletedTask;
            }

            return _applicationService.SendRawInputAsync(raw, cancellationToken);
        }

        /// <summary>
        /// The draft is saved only when leaving the fresh line. Navigation stops at the oldest
        /// entry instead of wrapping.
        /// </summary>
        public void NavigateHistoryUp()
        {
            if (_commandHistory.Count == 0)
            {
                return;
            }

            if (_historyIndex >= _commandHistory.Count)
            {
                _draftInputBeforeHistoryNavigation = CurrentInput;
            }

            if (_historyIndex > 0)
            {
                _historyIndex--;
                CurrentInput = _commandHistory[_historyIndex];
            }
        }

        /// <summary>
        /// Does nothing while already on the fresh line. From the newest entry it returns to the
        /// fresh line and restores the draft, so with three commands index 2 goes to 3.
        /// </summary>
        public void NavigateHistoryDown()
        {
            if (_commandHistory.Count == 0 || _historyIndex >= _commandHistory.Count)
            {
                return;
            }

            if (_historyIndex < _commandHistory.Count - 1)
            {
                _historyIndex++;
                CurrentInput = _commandHistory[_historyIndex];
                return;
            }

            _historyIndex = _commandHistory.Count;
            CurrentInput = _draftInputBeforeHistoryNavigation;
            StatusText = string.Empty;
        }

        /// <summary>
        /// Exposed as ClearHistoryCommand. Empties the displayed history but not _commandHistory,
        /// so Up/Down still work after a clear.
        /// </summary>
        [RelayCommand]
        private void ClearHistory()
        {
            ResetCompletionState();
            _lastStatusHistoryMessage = string.Empty;
            _historyBuffer.Reset(Array.Empty<CommandHistoryItem>());
        }

        /// <summary>
        /// ReconnectCommand only raises ReconnectRequested when CanReconnect holds, and the
        /// subscriber does the actual connecting.
        /// </summary>
        [RelayCommand]
        private void Reconnect()
        {
            if (!CanReconnect)
            {
                return;
            }

            ReconnectRequested?.Invoke(this, EventArgs.Empty);
        }

        private void AppendHistoryItem(CommandHistoryItem item)
        {
            _historyBuffer.Append(item);
        }

        private void AddHistoryItemSafe(CommandHistoryItem item)
        {
            if (Application.Current?.Dispatcher?.CheckAccess() == true)
            {
                AppendHistoryItem(item);
                return;
            }

            UiDispatcherHelper.Invoke(() => AppendHistoryItem(item));
        }

        /// <summary>
        /// Skips text equal to the last status written, so a repeated status appears once in a row.
        /// </summary>
        private void AppendStatusHistoryMessage(string text)
        {
            var normalized = NormalizeStatusHistoryMessage(text);
            if (string.IsNullOrWhiteSpace(normalized))
            {
                return;
            }

            if (string.Equals(_lastStatusHistoryMessage, normalized, StringComparison.Ordinal))
            {
                return;
            }

            _lastStatusHistoryMessage = normalized;
            AppendHistoryItem(new CommandHistoryItem
            {
                OutputText = normalized,
                CreatedAt = DateTime.Now
            });
        }

        /// <summary>
        /// The preparing message maps to empty, so it never reaches history. Other text gets the
        /// '[status] ' prefix.
        /// </summary>
        private string NormalizeStatusHistoryMessage(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            if (string.Equals(text, "Preparing SSH service...", StringComparison.Ordinal))
            {
                return string.Empty;
            }

            return $"[status] {text}";
        }

        private string GetPromptTextForHistory()
        {
            if (!string.IsNullOrWhiteSpace(_currentPromptText))
            {
                return _currentPromptText;
            }

            return BuildFallbackPromptText(CurrentPath);
        }

        private static string NormalizePromptText(string promptLine)
        {
            if (!string.IsNullOrWhiteSpace(promptLine))
            {
                return promptLine.Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// '/tmp' gives ':/tmp #' and '~' gives ':~ #'. Other text is returned trimmed, and blank
        /// input gives empty.
        /// </summary>
        private static string BuildFallbackPromptText(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            var trimmedPath = path.Trim();
            if (!trimmedPath.StartsWith("/") && !trimmedPath.StartsWith("~"))
            {
                return trimmedPath;
            }

            return $":{trimmedPath} #";
        }

        /// <summary>
        /// Interaction needs a context, an OnlineLogged status and a live SSH session. Losing any
        /// of them also closes an open candidate bar.
        /// </summary>
        private void UpdateCanInteractWithShell()
        {
            CanInteractWithShell = DeviceContext != null
                && DeviceStatus == DeviceStatusValue.OnlineLogged
                && IsSshConnected;
            if (!CanInteractWithShell && HasCandidates)
            {
                ResetCompletionState();
            }
        }

        /// <summary>
        /// Reconnect is offered only for a logged-in device with no SSH session and no connection
        /// attempt under way.
        /// </summary>
        private void UpdateCanReconnect()
        {
            CanReconnect = DeviceContext != null
                && DeviceStatus == DeviceStatusValue.OnlineLogged
                && !IsSshConnected
                && !IsConnecting;
        }

        private static string BuildDeviceStateText(DeviceStatus? deviceStatus, SshShellDeviceContext context)
        {
            // No context, or a context without a device, gives the select-a-device text whatever
            // the status.
            if (context == null || !context.HasDevice)
            {
                return ResourceDictionaryManager.GetResource("Debugging_PleaseSelectScreen");
            }

            // Only OnlineLogged yields an empty text; Offline has its own text, and every other
            // status, null included, shows the logged-out text.
            var statusText = deviceStatus switch
            {
                DeviceStatusValue.OnlineLogged => string.Empty,
                DeviceStatusValue.OnlineNotLogged => ResourceDictionaryManager.GetResource("ScreenShotText_LogOut"),
                DeviceStatusValue.Offline => ResourceDictionaryManager.GetResource("ScreenShotText_Offline"),
                _ => ResourceDictionaryManager.GetResource("ScreenShotText_LogOut")
            };

            return statusText;
        }

        /// <summary>
        /// Raised only by the Reconnect command.
        /// </summary>
        public event EventHandler ReconnectRequested;
        /// <summary>
        /// Called from every hook whose property feeds the computed prompt-bar values.
        /// </summary>
        private void RaisePromptBarStateChanged()
        {
            OnPropertyChanged(nameof(PromptStatusText));
            OnPropertyChanged(nameof(ShowCandidatesBar));
            OnPropertyChanged(nameof(ShowPromptStatus));
            OnPropertyChanged(nameof(ShowPromptPath));
        }

        /// <summary>
        /// The order of checks is: no device, then connecting, then logged in without SSH, then the
        /// device text. A logged-in, SSH-connected device has empty DeviceStateText.
        /// </summary>
        private string BuildPromptStatusText()
        {
            if (DeviceContext == null || !DeviceContext.HasDevice)
            {
                return DeviceStateText;
            }

            if (IsConnecting)
            {
                return ResourceDictionaryManager.GetResource("ScreenCtl_WifiConfig_Connecting");
            }

            if (DeviceStatus == DeviceStatusValue.OnlineLogged && !IsSshConnected)
            {
                return "SSH未连接";
            }

            return DeviceStateText;
        }

        /// <summary>
        /// Refreshes in place when there is no dispatcher or it is shutting down, because
        /// marshalling is not possible then. Otherwise it refreshes on the UI thread.
        /// </summary>
        private void OnLanguageChanged(object sender, LanguageType e)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
            {
                RefreshLocalizedStateTexts();
                return;
            }

            if (dispatcher.CheckAccess())
            {
                RefreshLocalizedStateTexts();
                return;
            }

            UiDispatcherHelper.Invoke(RefreshLocalizedStateTexts);
        }

        private void RefreshLocalizedStateTexts()
        {
            DeviceStateText = BuildDeviceStateText(DeviceStatus, DeviceContext);
            RaisePromptBarStateChanged();
        }

        partial void OnDeviceStateTextChanged(string value)
        {
            RaisePromptBarStateChanged();
        }

        partial void OnDeviceContextChanged(SshShellDeviceContext value)
        {
            UpdateCanReconnect();
            RaisePromptBarStateChanged();
        }

        /// <summary>
        /// Setting DeviceStateText here triggers its own hook, so the prompt-bar notifications are
        /// raised twice.
        /// </summary>
        partial void OnDeviceStatusChanged(DeviceStatus? value)
        {
            UpdateCanInteractWithShell();
            UpdateCanReconnect();
            DeviceStateText = BuildDeviceStateText(value, DeviceContext);
            RaisePromptBarStateChanged();
        }

        /// <summary>
        /// Each connection change recomputes the interaction and reconnect flags before notifying
        /// the prompt bar.
        /// </summary>
        partial void OnIsSshConnectedChanged(bool value)
        {
            UpdateCanInteractWithShell();
            UpdateCanReconnect();
            DeviceStateText = BuildDeviceStateText(DeviceStatus, DeviceContext);
            RaisePromptBarStateChanged();
        }

        partial void OnCanInteractWithShellChanged(bool value)
        {
            RaisePromptBarStateChanged();
        }

        /// <summary>
        /// IsConnecting feeds CanReconnect and PromptStatusText but not CanInteractWithShell.
        /// </summary>
        partial void OnIsConnectingChanged(bool value)
        {
            UpdateCanReconnect();
            RaisePromptBarStateChanged();
        }

        partial void OnHasCandidatesChanged(bool value)
        {
            RaisePromptBarStateChanged();
        }
    }
}
