using System;
using System.Collections.Generic;
using System.Windows;

namespace WPF.UI.Toolkit.Controls.ItemsControls
{
    /// <summary>
    ///     コマンドと元のキーイベントを保持する。
    ///     The command and the original key event are held.
    /// </summary>
    public sealed class VirtualizingWrapPanelGridKeyboardCommandEventArgs : EventArgs
    {
        /// <param name="command">アプリケーションが実行すべきコマンド。 The command the application should execute.</param>
        /// <param name="originalArgs">元のキーイベント引数。 The original key event arguments.</param>
        public VirtualizingWrapPanelGridKeyboardCommandEventArgs(
            VirtualizingWrapPanelGridKeyboardCommand command,
            System.Windows.Input.KeyEventArgs originalArgs)
        {
            // Command and OriginalArgs are set once here and have no setter, so a handler can read
            // them but cannot swap either for another.
            Command = command;
            // The original key event is kept so a handler can inspect the keys or mark it handled;
            // it is stored as given, with no null check.
            this.OriginalArgs = originalArgs;
        }

        /// <summary>
        ///     アプリケーションが実行すべきコマンド。
        ///     The command the application should execute.
        /// </summary>
        public VirtualizingWrapPanelGridKeyboardCommand Command { get; }

        /// <summary>
        ///     元のキーイベント引数。
        ///     The original key event arguments.
        /// </summary>
        public System.Windows.Input.KeyEventArgs OriginalArgs { get; }
    }

    /// <summary>
    ///     View の見た目を決めるための内部計算ロジック。
    ///     Internal calculation logic to determine the appearance of View.
    /// </summary>
    /// <remarks>
    ///     絶対ピクセル値やスクロール位置を計算する純粋ロジックを提供。
    ///     It provides pure logic to calculate absolute pixel values and scroll positions.
    /// </remarks>
    internal static class VirtualizingWrapPanelGridLayoutMath
    {
        /// <summary>
        ///     マージンを含めた項目一つ分のサイズを計算する。
        ///     Calculates the size of one item including its margin.
        /// </summary>
        public static Size ComputeItemSize(double itemWidth, double itemHeight, Thickness itemMargin) =>
            new(
                itemWidth + itemMargin.Left + itemMargin.Right,
                itemHeight + itemMargin.Top + itemMargin.Bottom);

        /// <summary>
        ///     スクロールビューポートのピクセル幅から、一列あたりの項目数を計算し、特定の項目の垂直スクロールオフセットを計算する。
        ///     From the pixel width of the scroll viewport, 
        ///     calculate the number of items per column and the vertical scroll offset for a particular item.
        /// </summary>
        /// <param name="itemIndex">0始まりでグリッド状に配置された項目インデックス。 The item index placed in the grid, starting from 0.</param>
        /// <param name="viewportWidth">表示可能なパネル/スクロールエリアの幅。 The width of the displayable panel/scroll area.</param>
        public static double ComputeVerticalScrollOffset(
            int itemIndex,
            double viewportWidth,
            double itemWidth,
            double itemHeight,
            Thickness itemMargin)
        {
            // Margins add to the cell size on both sides, so a 100 wide item with margin 5 left
            // and 5 right takes 110 pixels per column.
            double itemPixelWidth = itemWidth + itemMargin.Left + itemMargin.Right;
            double itemPixelHeight = itemHeight + itemMargin.Top + itemMargin.Bottom;

            // Floor drops a partial column, and Max keeps at least one column when the viewport is
            // narrower than one item or zero wide. Example: viewport 350, cell 110 gives 3
            // columns. A zero cell width divides to infinity or NaN before the clamp.
            int columns = System.Math.Max(1, (int)System.Math.Floor(viewportWidth / itemPixelWidth));
            // Integer division gives the zero-based row. With 3 columns, item 7 sits in row 2.
            int row = itemIndex / columns;
            // The offset is the top of the item's row. With row 2 and cell height 60 it is 120; a
            // negative index gives a row of zero or less.
            return row * itemPixelHeight;
        }

        /// <summary>
        ///     点が ScrollViewer の垂直スクロールバー領域（右端）を直接指しているかを判定する。
        ///     Determines whether a point directly points to the vertical scroll bar area (far right) of the ScrollViewer.
        /// </summary>
        public static bool IsPointOnVerticalScrollBar(
            double scrollViewerWidth,
            double scrollViewerHeight,
            double pointX,
            double pointY)
        {
            // The system scroll bar width is used, so a template that draws a wider or narrower
            // bar falls outside this test.
            double verticalScrollBarWidth = SystemParameters.VerticalScrollBarWidth;
            double scrollBarLeft = scrollViewerWidth - verticalScrollBarWidth;
            // Every bound is inclusive, so a point exactly on the right or bottom edge still
            // counts as on the bar. The test does not check whether the bar is visible.
            return pointX >= scrollBarLeft &&
                   pointX <= scrollViewerWidth &&
                   pointY >= 0 &&
                   pointY <= scrollViewerHeight;
        }
    }

    /// <summary>
    ///     現在の選択項目に関する情報を保持する。
    ///     Information about the currently selected items.
    /// </summary>
    public sealed class VirtualizingWrapPanelGridSelectionChangedEventArgs : EventArgs
    {
        /// <param name="selectedItems">現在選択状態の項目。 The currently selected items.</param>
        public VirtualizingWrapPanelGridSelectionChangedEventArgs(IReadOnlyList<object> selectedItems)
        {
            // The same list instance backs both SelectedItems and AddedItems, so a change made
            // through the caller's list shows in both.
            SelectedItems = selectedItems;
            AddedItems = selectedItems;          // Under single selection, change = new selection
            // This is a shared empty array, so RemovedItems never reports deselected items.
            RemovedItems = System.Array.Empty<object>();
        }

        /// <summary>
        ///     現在選択状態の項目。
        ///     The currently selected items.
        /// </summary>
        public IReadOnlyList<object> SelectedItems { get; }

        /// <summary>
        ///     <see cref="SelectedItems"/> と同一。直近のイベント前後の差分ではない。
        ///     Same as <see cref="SelectedItems"/>. Not the difference before and after the most recent event.
        /// </summary>
        public IReadOnlyList<object> AddedItems { get; }

        /// <summary>
        ///     常に空。
        ///     Always empty.
        /// </summary>
        public IReadOnlyList<object> RemovedItems { get; }
    }

    /// <summary>
    ///     The commands the grid's key handling asks the application to execute.
    /// </summary>
    public enum VirtualizingWrapPanelGridKeyboardCommand
    {
        SelectAll,
        Delete
    }
}
