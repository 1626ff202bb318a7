/*
 * Keeps batch-result notices stacked under the top edge of the main window. ShowPopup moves onto
 * the UI dispatcher and opens a box under a new, larger key. It then schedules a timed close
 * unless the status is Processing. ClosePopup closes a box by key, and each box's Closed handler
 * removes it from the dictionary and restacks the rest. Arrange places the boxes in key order, so
 * older notices stay above newer ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// 批量操作结果提示的管理：在主窗口上方居中依次排开提示，到时自动关闭（进行中的提示由调用方关闭）。
    /// </summary>
    public class BatchOperationResultManager
    {
        public static BatchOperationResultManager Instance { get; } = new();

        private const double TopOffset = 60;
        private const double Spacing = 8;
        private readonly Dictionary<int, BatchOperationResultBox> _boxes = new();
        private int _nextKey;

        private BatchOperationResultManager()
        {
        }

        /// <summary>
        /// Shows a notice and returns its key for ClosePopup. A processing notice stays until it is
        /// closed; the others close after the given seconds.
        /// </summary>
        public int ShowPopup(BatchOperationResultBox.OperationStatus status, string message, Action? detailAction = null, int seconds = 3)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                // With no application dispatcher nothing is shown; -1 is never a real key, so a
                // later ClosePopup(-1) does nothing.
                return -1;
            }

            if (!dispatcher.CheckAccess())
            {
                // Invoke blocks the calling thread until the UI thread has opened the box, so the
                // caller still gets the real key.
                return dispatcher.Invoke(() => ShowPopup(status, message, detailAction, seconds));
            }

            // Keys start at 1 and only grow, which is what lets Arrange sort by key to keep
            // opening order.
            int key = ++_nextKey;
            var box = new BatchOperationResultBox(status, message, detailAction);
            var owner = Application.Current.MainWindow;
            // An owned notice stays above the main window; a main window that is not loaded yet is
            // not used as owner.
            if (owner != null && owner.IsLoaded && !ReferenceEquals(owner, box))
            {
                box.Owner = owner;
            }

            _boxes[key] = box;
            // Subscribed before Show, so a close from the timer, from ClosePopup or from anything
            // else removes the entry and restacks the rest.
            box.Closed += (_, _) =>
            {
                _boxes.Remove(key);
                Arrange();
            };
            box.Show();
            Arrange();

            // A seconds value of zero or less also leaves a finished notice open until ClosePopup
            // is called.
            if (status != BatchOperationResultBox.OperationStatus.Processing && seconds > 0)
            {
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
                timer.Tick += (_, _) =>
                {
                    // Stopping first makes the timer fire only once.
                    timer.Stop();
                    ClosePopup(key);
                };
                timer.Start();
            }

            return key;
        }

        public void ClosePopup(int key)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => ClosePopup(key));
                return;
            }

            // An unknown or already-closed key is ignored.
            if (_boxes.TryGetValue(key, out var box))
            {
                box.Close();
            }
        }

        /// <summary>
        /// Stacks the open notices from the top of the main window (or the screen) downwards, in
        /// the order they were opened.
        /// </summary>
        private void Arrange()
        {
            var owner = Application.Current?.MainWindow;
            // Centres on the main window when it is loaded, otherwise on the work area; a main
            // window at Left 100 and 800 wide gives a centre of 500, so a notice 300 wide is
            // placed at Left 350.
            double centerX = owner != null && owner.IsLoaded ? owner.Left + owner.ActualWidth / 2 : SystemParameters.WorkArea.Width / 2;
            // Stacking starts 60 below the window's top, or 60 from the screen top; each next box
            // goes below the last one's height plus 8.
            double top = (owner != null && owner.IsLoaded ? owner.Top : 0) + TopOffset;
            foreach (var box in _boxes.OrderBy(pair => pair.Key).Select(pair => pair.Value))
            {
                // Forces a layout pass so ActualWidth and ActualHeight hold the content-sized
                // values before they are used to position the box.
                box.UpdateLayout();
                box.Left = centerX - box.ActualWidth / 2;
                box.Top = top;
                top += box.ActualHeight + Spacing;
            }
        }
    }
}
