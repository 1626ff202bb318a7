/*
 * Code-behind for the shell input panel. On first Loaded it binds to the view model and hooks
 * history, selection, key and focus events. History items are turned into text chunks and appended
 * to one text box. Additions are batched through a background timer. Removals trim text from the
 * front using a queue of recorded chunk lengths, so that queue must stay in step, in order, with
 * the chunks actually appended. Keys pressed in the input box are routed to view-model commands,
 * and focus requests are held until the box is enabled, visible and in an active window.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brireria.Base.Log;
using Brireria.UI.Toolsmenu.SshShell.Models;
using Brireria.UI.Toolsmenu.SshShell.ViewModel;
using System;

namespace Brireria.UI.Toolsmenu.SshShell.View
{
    public partial class SshShellInputView : UserControl
    {
        /// <summary>
        /// Added history appears at most about one interval after the first add of a batch, because
        /// the timer is not restarted while it is running.
        /// </summary>
        private const int HistoryFlushIntervalMs = 100;
        private SshShellWindowViewModel? _vm;
        /// <summary>
        /// Holds one entry per chunk appended to HistoryTextBox, in append order. A removal
        /// dequeues from the front and cuts that many characters from the start of the text.
        /// </summary>
        private readonly Queue<int> _renderedChunkLengths = new();
        /// <summary>
        /// Chunks that are built but not yet appended. They are moved into the text box and the
        /// length queue together by FlushPendingHistoryChunks.
        /// </summary>
        private readonly Queue<string> _pendingHistoryChunks = new();
        private readonly System.Windows.Threading.DispatcherTimer _historyFlushTimer;

        public SshShellInputView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            // A DispatcherTimer raises Tick on the UI thread, so the flush can touch the text
            // boxes directly.
            _historyFlushTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(HistoryFlushIntervalMs),
            };
            _historyFlushTimer.Tick += OnHistoryFlushTimerTick;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The null check makes the subscriptions run only once if Loaded fires again. If
            // DataContext is not the view model yet, a later Loaded tries again.
            if (_vm == null)
            {
                _vm = DataContext as SshShellWindowViewModel;
                if (_vm == null)
                {
                    return;
                }

                _vm.HistoryItems.CollectionChanged += OnHistoryChanged;
                _vm.SelectionIndexChanged += OnSelectionIndexChanged;
                InputTextBox.PreviewKeyDown += OnInputTextBoxPreviewKeyDown;
                InputTextBox.IsEnabledChanged += OnInputTextBoxIsEnabledChanged;
                HistoryTextBox.TextChanged += OnHistoryTextChanged;
                // This is an assignment, not +=, so it replaces any handler already stored on the
                // view model.
                _vm.FocusInputRequested = OnFocusInputRequested;
            }
        }
        /// <summary>
        /// Set by a focus request and cleared only when focus actually succeeds, so a request that
        /// arrives while the box is disabled or the window is inactive is kept for a later retry.
        /// </summary>
        private bool _pendingFocusInput;

        private void OnFocusInputRequested()
        {
            _pendingFocusInput = true;
            ScheduleFocusInput();
        }

        /// <summary>
        /// Retries a held focus request as soon as the input box becomes enabled.
        /// </summary>
        private void OnInputTextBoxIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_pendingFocusInput && InputTextBox.IsEnabled)
            {
                ScheduleFocusInput();
            }
        }

        private void ScheduleFocusInput()
        {
            // The checks run when the queued callback executes, not when it is queued. If any
            // check fails, the flag stays set, so a later enable change or window activation can
            // retry.
            Dispatcher.InvokeAsync(() =>
            {
                if (!_pendingFocusInput)
                {
                    return;
                }

                if (!IsLoaded || !IsVisible || !InputTextBox.IsEnabled)
                {
                    return;
                }

                var window = Window.GetWindow(this);
                if (window?.IsActive != true)
                {
                    return;
                }

                _pendingFocusInput = false;
                InputTextBox.Focus();
                Keyboard.Focus(InputTextBox);
                InputTextBox.CaretIndex = InputTextBox.Text.Length;
            }, System.Windows.Threading.DispatcherPriority.Input);
        }

        private void OnHistoryChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Each added item is queued as a chunk instead of being appended at once, so a burst
            // of additions becomes one AppendText call.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    var chunk = BuildHistoryChunk((CommandHistoryItem)item);
                    _pendingHistoryChunks.Enqueue(chunk);
                }

                EnsureHistoryFlushScheduled();
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                // Flushing first puts the lengths of still-pending chunks into the queue. Without
                // it, removing an item that has not been rendered yet would dequeue the wrong
                // length or none. Example: rendered chunks of 10 and 7 characters, one item
                // removed, and the first 10 characters are cut.
                FlushPendingHistoryChunks();
                // Stops early once the length queue is empty, so removing more items than were
                // rendered is ignored.
                for (int i = 0; i < e.OldItems.Count && _renderedChunkLengths.Count > 0; i++)
                {
                    var length = _renderedChunkLengths.Dequeue();
                    if (length > 0 && HistoryTextBox.Text.Length > 0)
                    {
                        // Math.Min keeps the slice inside the text if it is shorter than the
                        // recorded length.
                        var trimLen = Math.Min(length, HistoryTextBox.Text.Length);
                        HistoryTextBox.Text = HistoryTextBox.Text[trimLen..];
                    }
                }

                HistoryTextBox.CaretIndex = HistoryTextBox.Text.Length;
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset drops the pending batch and rebuilds all of the text and the length
                // queue synchronously from the current HistoryItems.
                ClearPendingHistoryChunks();
                HistoryTextBox.Clear();
                _renderedChunkLengths.Clear();
                if (_vm?.HistoryItems != null)
                {
                    foreach (var item in _vm.HistoryItems)
                    {
                        var chunk = BuildHistoryChunk(item);
                        HistoryTextBox.AppendText(chunk);
                        _renderedChunkLengths.Enqueue(chunk.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Does not restart a running timer, so later additions join the batch that is already
        /// scheduled.
        /// </summary>
        private void EnsureHistoryFlushScheduled()
        {
            if (_historyFlushTimer.IsEnabled)
            {
                return;
            }

            _historyFlushTimer.Start();
        }

        private void OnHistoryFlushTimerTick(object? sender, EventArgs e)
        {
            // Stops the timer first, so it fires once per batch. The next addition starts it
            // again.
            _historyFlushTimer.Stop();
            FlushPendingHistoryChunks();
        }

        private void FlushPendingHistoryChunks()
        {
            if (_pendingHistoryChunks.Count == 0)
            {
                return;
            }

            var builder = new StringBuilder();
            while (_pendingHistoryChunks.Count > 0)
            {
                var chunk = _pendingHistoryChunks.Dequeue();
                builder.Append(chunk);
                // Lengths are recorded in the same order the chunks are appended, which keeps the
                // removal trimming aligned.
                _renderedChunkLengths.Enqueue(chunk.Length);
            }

            if (builder.Length > 0)
            {
                HistoryTextBox.AppendText(builder.ToString());
            }
        }

        private void ClearPendingHistoryChunks()
        {
            _historyFlushTimer.Stop();
            _pendingHistoryChunks.Clear();
        }

        private void OnHistoryTextChanged(object sender, TextChangedEventArgs e)
        {
            // The scroll is deferred to Render priority so it runs after the new text is laid out.
            // Any exception from scrolling is swallowed.
            HistoryScrollViewer?.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    HistoryScrollViewer.ScrollToEnd();
                }
                catch
                {
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Builds "prompt command\noutput\n\n", leaving out empty parts. For example, PromptPath
        /// "~$", CommandText "ls" and OutputText "a" give "~$ ls\na\n\n", which is 9 characters.
        /// Every chunk ends with a newline, so its length is at least 1.
        /// </summary>
        private static string BuildHistoryChunk(CommandHistoryItem item)
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrEmpty(item.PromptPath))
            {
                builder.Append(item.PromptPath);
                builder.Append(' ');
            }

            if (!string.IsNullOrEmpty(item.CommandText))
            {
                builder.Append(item.CommandText);
                builder.Append('\n');
            }

            if (!string.IsNullOrEmpty(item.OutputText))
            {
                builder.Append(item.OutputText);
                builder.Append('\n');
            }

            builder.Append('\n');
            return builder.ToString();
        }

        private void OnSelectionIndexChanged(object? sender, EventArgs e)
        {
            if (_vm == null)
            {
                return;
            }

            MoveCursorToEnd();
            if (!_vm.IsCompletionActive || _vm.CompletionCandidates.Count == 0)
            {
                return;
            }

            // The container for the selected candidate may not exist until layout has run. That is
            // why this is dispatched, why the index is checked against Items, and why a null
            // container is skipped.
            Dispatcher.InvokeAsync(() =>
            {
                var index = _vm.CompletionIndex;
                if (index < 0 || index >= CandidatesItemsControl.Items.Count)
                {
                    return;
                }

                if (CandidatesItemsControl.ItemContainerGenerator.ContainerFromIndex(index) is FrameworkElement container)
                {
                    container.BringIntoView();
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void OnNavigateLeft(object sender, RoutedEventArgs e)
        {
            _vm?.CyclePrevious();
            MoveCursorToEnd();
        }

        private void OnNavigateRight(object sender, RoutedEventArgs e)
        {
            _vm?.CycleNext();
            MoveCursorToEnd();
        }

        private void OnCandidatesScrollViewerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is not ScrollViewer viewer)
            {
                return;
            }

            // A positive delta (wheel up) scrolls 48 units left and a negative one scrolls 48
            // right. The offset is clamped at 0, and marking the event handled stops it from going
            // on to other handlers.
            var delta = e.Delta > 0 ? -48 : 48;
            var target = viewer.HorizontalOffset + delta;
            viewer.ScrollToHorizontalOffset(Math.Max(0, target));
            e.Handled = true;
        }

        private void OnHistoryTextBoxContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (sender is not TextBox textBox)
            {
                return;
            }

            // Suppresses the context menu when no text is selected.
            if (string.IsNullOrEmpty(textBox.SelectedText))
            {
                e.Handled = true;
            }
        }

        private void OnCandidateButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (button.Tag is CompletionCandidateItem candidate)
                {
                    // The index is -1 if there is no view model or the candidate is no longer in
                    // the list, and in that case nothing happens.
                    var index = _vm?.CompletionCandidates.IndexOf(candidate) ?? -1;
                    if (index >= 0)
                    {
                        _vm?.SelectCandidate(index);
                        _vm?.ConfirmCompletion();
                        MoveCursorToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// The checks run in order and each handled branch returns. Ctrl+C with a selection is not
        /// handled here, so the text box can still copy it. Left and Right are taken only while
        /// completion is active.
        /// </summary>
        private void OnInputTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_vm == null)
            {
                return;
            }

            // Keys that the IME is processing are left to the IME.
            if (e.Key == Key.ImeProcessed)
            {
                return;
            }

            // Only Shift+Enter alone falls through, so Ctrl+Shift+Enter still confirms or submits.
            if (e.Key == Key.Enter && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                if (_vm.IsCompletionActive)
                {
                    _vm.ConfirmCompletion();
                    MoveCursorToEnd();
                }
                else
                {
                    // The submit task is discarded, so this handler does not wait for or observe
                    // its result.
                    _ = _vm.SubmitCommandAsync();
                }

                e.Handled = true;
                return;
            }

            if (e.Key == Key.Tab)
            {
                if (_vm.IsCompletionActive)
                {
                    _vm.CycleNext();
                }
                else
                {
                    var current = _vm.CurrentInput ?? string.Empty;
                    NLogHelper.LogDebug($"[SshShell] Tab pressed, currentInput='{current}'");
                    _vm.OnTabPressed(current);
                }

                e.Handled = true;
                return;
            }

            if (e.Key == Key.Up)
            {
                _vm.NavigateHistoryUp();
                MoveCursorToEnd();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Down)
            {
                _vm.NavigateHistoryDown();
                MoveCursorToEnd();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Left && _vm.IsCompletionActive)
            {
                _vm.CyclePrevious();
                MoveCursorToEnd();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Right && _vm.IsCompletionActive)
            {
                _vm.CycleNext();
                MoveCursorToEnd();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && string.IsNullOrEmpty(InputTextBox.SelectedText))
            {
                NLogHelper.LogDebug("[SshShell] Ctrl+C -> send SIGINT");
                _ = _vm.SendInterruptAsync();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Escape)
            {
                if (_vm.IsCompletionActive)
                {
                    _vm.ResetCompletionState();
                }
                else
                {
                    _vm.CurrentInput = string.Empty;
                    _vm.StatusText = string.Empty;
                }

                e.Handled = true;
                return;
            }

            // Any other key cancels an active completion. Pure modifier keys are excluded so that
            // pressing Shift or Ctrl as part of a combination does not cancel it early.
            if (_vm.IsCompletionActive &&
                e.Key != Key.Tab &&
                e.Key != Key.Up &&
                e.Key != Key.Down &&
                e.Key != Key.Left &&
                e.Key != Key.Right &&
                e.Key != Key.Escape &&
                e.Key != Key.Enter &&
                !(e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) &&
                e.Key is not (Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.System))
            {
                _vm.ResetCompletionState();
            }
        }

        private void MoveCursorToEnd()
        {
            InputTextBox.CaretIndex = InputTextBox.Text.Length;
        }
    }
}
