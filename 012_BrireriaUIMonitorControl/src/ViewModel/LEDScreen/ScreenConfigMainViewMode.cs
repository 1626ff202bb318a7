/*
 * Holds a screen's cabinet topology as a full Col × Row grid of CabnietData cells in Cabniets;
 * each cell is unassigned (0xFE), blank (0xFF) or wired to a port, with ConnectIndex giving its
 * place in that port's chain. Mouse presses and moves from the view call BeginStroke and
 * StrokeCell to wire cells; each change sets _isLayoutDirty and redraws through DrawAngle, which
 * rebuilds the whole canvas. Edits take a snapshot first for undo, and a drag records a single
 * snapshot on UndoMouseUp. Port load goes out through DrawMouseUp after CalculatePositions turns
 * grid cells into pixel coordinates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.ScreenConfig;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.View.LEDScreen;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.MonitorControl.ViewModel.LEDScreen
{
    /// <summary>
    /// The screen-topology editor behind ScreenConfigMain: the cabinets of the screen laid out on a canvas.
    /// 画布为 Col × Row 的格子，每格一个箱体（接收卡）；按住鼠标拖过的空格子按顺序连到当前网口，
    /// 留空模式下拖过的格子成为只占位、不接网口的留空箱体。支持撤销/重做、网口带载计算与超带载检查。
    /// </summary>
    public class ScreenConfigMainViewMode : ViewModelBase
    {
        /// <summary>
        /// 未分配网口（空格子）
        /// </summary>
        public const byte UnassignedPortIndex = 0xFE;

        /// <summary>
        /// 留空箱体（纯虚拟，占位不带载）
        /// </summary>
        public const byte BlankPortIndex = 0xFF;

        /// <summary>
        /// 撤销记录上限
        /// </summary>
        private const int MaxUndoCount = 50;

        /// <summary>
        /// 松开鼠标后到计算网口带载的等待，连续绘制时只发送最后一次
        /// </summary>
        private static readonly TimeSpan PortLoadReleaseDelay = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// 各网口连线的颜色，按网口序号循环使用
        /// </summary>
        private static readonly Color[] PortColors =
        {
            Color.FromRgb(0xE5, 0x39, 0x35), Color.FromRgb(0x1E, 0x88, 0xE5), Color.FromRgb(0x43, 0xA0, 0x47),
            Color.FromRgb(0xFB, 0x8C, 0x00), Color.FromRgb(0x8E, 0x24, 0xAA), Color.FromRgb(0x00, 0xAC, 0xC1),
            Color.FromRgb(0xD8, 0x1B, 0x60), Color.FromRgb(0x6D, 0x4C, 0x41),
        };

        /// <summary>
        /// 撤销/重做保存的画布状态
        /// </summary>
        private sealed class LayoutSnapshot
        {
            /// <summary>
            /// Grid size is part of the snapshot, so undo can also reverse a Col or Row change.
            /// </summary>
            public int Col;
            public int Row;
            /// <summary>
            /// Copies made by TakeSnapshot; RestoreSnapshot puts these very objects back into
            /// Cabniets as the live cells.
            /// </summary>
            public List<CabnietData> Cabinets = new List<CabnietData>();
        }

        /// <summary>
        /// Newest snapshot last; PushUndo caps it at MaxUndoCount and clears _redoList.
        /// </summary>
        private readonly List<LayoutSnapshot> _undoList = new List<LayoutSnapshot>();
        private readonly List<LayoutSnapshot> _redoList = new List<LayoutSnapshot>();

        /// <summary>
        /// 本次按下鼠标后第一次改动前的状态，松开鼠标时记入撤销
        /// </summary>
        private LayoutSnapshot? _pendingUndo;

        /// <summary>
        /// 本次拖动最后处理的箱体，鼠标停在同一格内不重复处理
        /// </summary>
        private CabnietData? _lastStrokeCabinet;

        /// <summary>
        /// 布局改动后尚未计算网口带载
        /// </summary>
        private bool _isLayoutDirty;

        /// <summary>
        /// Created on first use; restarting it on each release means only the last release within
        /// 300 ms leads to a calculation.
        /// </summary>
        private DispatcherTimer? _portLoadTimer;

        /// <summary>
        /// The grid starts at 4 × 4 and each newly drawn cabinet defaults to 128 × 128 px.
        /// </summary>
        private int _col = 4;
        private int _row = 4;
        private int _width = 128;
        private int _height = 128;
        /// <summary>
        /// While -1, StrokeCell wires nothing unless blank mode is on.
        /// </summary>
        private int _selectedPortIndex = -1;
        private bool _isBlank;
        private bool _isMouseDown;
        /// <summary>
        /// Counts captured when the row and column boxes get focus, restored when a no-LED-out
        /// device is given a count other than 1.
        /// </summary>
        private int _colOnFocus;
        private int _rowOnFocus;
        private CabnietData? _cabnietSelected;
        private Canvas? _curCanvas;
        private ICommand? _resetPortCommand;
        private ICommand? _resetAllCommand;

        public ScreenConfigMainViewMode()
        {
            // Fills the starting 4 × 4 grid with 16 cells.
            EnsureCells();
        }

        #region 属性

        /// <summary>
        /// 画布上的全部格子，每格一个箱体；未分配的格子 PortIndex 为 0xFE
        /// </summary>
        public ObservableCollection<CabnietData> Cabniets { get; } = new ObservableCollection<CabnietData>();

        /// <summary>
        /// 当前选中的箱体
        /// </summary>
        public CabnietData? CabnietSelected
        {
            get => _cabnietSelected;
            set
            {
                _cabnietSelected = value;
                RaisePropertyChanged(nameof(CabnietSelected));
            }
        }

        /// <summary>
        /// 一个格子在画布上的边长（与标尺一格相同）
        /// </summary>
        public int GridWidthHeight => 80;

        /// <summary>
        /// 接收卡列数
        /// </summary>
        public int Col
        {
            get => _col;
            set
            {
                // An invalid or unchanged value still raises PropertyChanged, so a bound box that
                // shows e.g. 0 is reset to the current count.
                if (value < 1 || value == _col)
                {
                    RaisePropertyChanged(nameof(Col));
                    return;
                }
                // The snapshot is taken before _col changes, so undo restores both the old count
                // and any cells cut off by the resize.
                PushUndo(TakeSnapshot());
                _col = value;
                RaisePropertyChanged(nameof(Col));
                OnGridSizeChanged();
            }
        }

        /// <summary>
        /// 接收卡行数
        /// </summary>
        public int Row
        {
            get => _row;
            set
            {
                if (value < 1 || value == _row)
                {
                    RaisePropertyChanged(nameof(Row));
                    return;
                }
                PushUndo(TakeSnapshot());
                _row = value;
                RaisePropertyChanged(nameof(Row));
                OnGridSizeChanged();
            }
        }

        /// <summary>
        /// The canvas size follows the grid, e.g. 4 columns × 80 = 320 px; DrawAngle raises the
        /// change notifications.
        /// </summary>
        public int CanvasWidth => Col * GridWidthHeight;

        public int CanvasHeight => Row * GridWidthHeight;

        /// <summary>
        /// 箱体宽（像素）：新连接的箱体用此宽；用户修改时同时改当前网口已有箱体。
        /// 点击网口引起的赋值（IsClickPort）只显示不改箱体，每次赋值后 IsClickPort 复位
        /// </summary>
        public int Width
        {
            get => _width;
            set
            {
                // The value is always stored and raised; only a user edit to a different, positive
                // value resizes the selected port's cabinets, and IsClickPort is cleared after
                // every assignment, so the flag covers one assignment only.
                bool changed = _width != value;
                _width = value;
                RaisePropertyChanged(nameof(Width));
                if (!IsClickPort && changed && value > 0)
                {
                    ApplySizeToSelectedPort();
                }
                IsClickPort = false;
            }
        }

        /// <summary>
        /// 箱体高（像素），规则同 Width
        /// </summary>
        public int Height
        {
            get => _height;
            set
            {
                // Same rule as Width: a click-driven or unchanged or non-positive value only
                // updates the display.
                bool changed = _height != value;
                _height = value;
                RaisePropertyChanged(nameof(Height));
                if (!IsClickPort && changed && value > 0)
                {
                    ApplySizeToSelectedPort();
                }
                IsClickPort = false;
            }
        }

        /// <summary>
        /// 宽高的变化来自点击网口（或读取默认单元板），而不是用户输入
        /// </summary>
        public bool IsClickPort { get; set; }

        /// <summary>
        /// 当前网口（从 0 开始），-1 为未选择
        /// </summary>
        public int SelectedPortIndex
        {
            get => _selectedPortIndex;
            set
            {
                _selectedPortIndex = value;
                RaisePropertyChanged(nameof(SelectedPortIndex));
                // The sizes of the port's first cabinet by ConnectIndex are written to the fields
                // directly, bypassing the Width and Height setters, so no resize or undo entry
                // happens; a port with no cabinets keeps the current sizes.
                if (IsClickPort)
                {
                    // A clicked port shows the size of the cabinets already drawn on it.
                    CabnietData? first = Cabniets.Where(c => c.PortIndex == value).OrderBy(c => c.ConnectIndex).FirstOrDefault();
                    if (first != null)
                    {
                        _width = first.Width;
                        _height = first.Height;
                        RaisePropertyChanged(nameof(Width));
                        RaisePropertyChanged(nameof(Height));
                    }
                    IsClickPort = false;
                }
                // IsSelectCurrentScan is recomputed on every cell, so only the new port's cabinets
                // are highlighted.
                RefreshPortHighlight();
            }
        }

        /// <summary>
        /// 留空模式
        /// </summary>
        public bool IsBlank
        {
            get => _isBlank;
            set
            {
                _isBlank = value;
                RaisePropertyChanged(nameof(IsBlank));
            }
        }

        /// <summary>
        /// 画布上按下鼠标：按下时处理鼠标下的格子，之后的移动由 Canvas_MouseMove 继续
        /// </summary>
        public bool IsMouseDown
        {
            get => _isMouseDown;
            set
            {
                // Only a false to true change starts a stroke; setting true again while held does
                // nothing, and setting false does not record undo, which UndoMouseUp does.
                bool isDown = value && !_isMouseDown;
                _isMouseDown = value;
                if (isDown)
                {
                    BeginStroke();
                }
            }
        }

        /// <summary>
        /// When false, undo/redo, grid resizes and size edits skip the port-load calculation.
        /// </summary>
        public bool IsSupportScreenConfig { get; set; } = true;

        /// <summary>
        /// 设备无 LED 输出监控：只允许 1×1 接收卡
        /// </summary>
        public bool IsMonitoringNoLedOut { get; set; }

        /// <summary>
        /// 设备支持自动折算（超单口带载宽时不拦截下发）
        /// </summary>
        public bool IsSupportAutoDiscount { get; set; }

        /// <summary>
        /// 单网口最大带载宽（像素），0 为不限制
        /// </summary>
        public int SinglePortOverLoad { get; set; }

        /// <summary>
        /// Row ruler panel filled by DrawRulers; when null that ruler is not drawn.
        /// </summary>
        public StackPanel? StackLeft { get; set; }

        public StackPanel? StackTop { get; set; }

        /// <summary>
        /// 绘制用的画布；设置后立即按当前布局绘制（页面重新加载时画布是新的）
        /// </summary>
        public Canvas? CurCanvas
        {
            get => _curCanvas;
            set
            {
                _curCanvas = value;
                // Drawn at once, because a newly loaded page brings a new, empty canvas.
                DrawAngle();
            }
        }

        /// <summary>
        /// Maps canvas points to controls for HitTest; without it no cell is hit and drawing does
        /// nothing. DrawAngle refreshes it after every redraw.
        /// </summary>
        public ControlPositionCache? PositionCache { get; set; }

        /// <summary>
        /// Its ScaleY sizes the ruler segments and its ScaleX is passed to ColRowChangedAction;
        /// without it the scale counts as 1 and 0 respectively.
        /// </summary>
        public ScaleTransform? MainScaleTransform { get; set; }

        /// <summary>
        /// 画布（非端口列表）改变了选中网口，参数为从 0 开始的网口号
        /// </summary>
        public Action<int>? SelectedPortIndexChanged { get; set; }

        /// <summary>
        /// 行列数改变后重新适配缩放，参数为缩放上限（0 为不限）
        /// </summary>
        public Action<double>? ColRowChangedAction { get; set; }

        /// <summary>
        /// 重置网口连线，参数为从 0 开始的网口号，-1 为全部
        /// </summary>
        public event Action<int>? ResetAction;

        /// <summary>
        /// 绘制完成（松开鼠标等），参数为当前全部箱体，用于计算网口带载
        /// </summary>
        public event Action<List<CabnietData>>? DrawMouseUp;

        /// <summary>
        /// 重置当前网口
        /// </summary>
        public ICommand ResetPortCommand => _resetPortCommand ??= new DelegateCommand<object>(_ =>
        {
            // With no port selected nothing is cleared and ResetAction is not raised.
            if (SelectedPortIndex >= 0)
            {
                ResetPort(SelectedPortIndex);
            }
        });

        /// <summary>
        /// 重置全部
        /// </summary>
        public ICommand ResetAllCommand => _resetAllCommand ??= new DelegateCommand<object>(_ => ResetPort(-1));

        #endregion

        #region 鼠标绘制

        public void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves count only while the button is down and a canvas is set.
            if (!IsMouseDown || CurCanvas == null)
            {
                return;
            }
            // A cell already handled in this stroke is skipped inside StrokeCell.
            CabnietData? cabinet = HitTest(e.GetPosition(CurCanvas));
            if (cabinet != null)
            {
                StrokeCell(cabinet);
            }
        }

        public void Canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            // Re-entering the same cell after leaving the canvas counts as a new visit.
            _lastStrokeCabinet = null;
        }

        /// <summary>
        /// Handles the cell under the pointer at press time: an empty cell starts wiring at once,
        /// while a wired or blank cell is only selected, so later moves continue the selected port
        /// from the next empty cell.
        /// </summary>
        private void BeginStroke()
        {
            _lastStrokeCabinet = null;
            if (CurCanvas == null)
            {
                return;
            }
            CabnietData? cabinet = HitTest(Mouse.GetPosition(CurCanvas));
            if (cabinet == null)
            {
                return;
            }
            if (cabinet.PortIndex != UnassignedPortIndex)
            {
                // Pressing on a drawn cabinet selects it and its port; dragging on from there continues that port.
                _lastStrokeCabinet = cabinet;
                CabnietSelected = cabinet;
                if (cabinet.PortIndex != BlankPortIndex)
                {
                    // Counts as a port click, so the size boxes show this port's cabinet size.
                    IsClickPort = true;
                    SelectedPortIndex = cabinet.PortIndex;
                    SelectedPortIndexChanged?.Invoke(cabinet.PortIndex);
                }
                return;
            }
            StrokeCell(cabinet);
        }

        /// <summary>
        /// 拖过一个格子：空格子接到当前网口的下一个连接序号，留空模式下成为留空箱体
        /// </summary>
        private void StrokeCell(CabnietData cabinet)
        {
            // Repeated move events within one cell are ignored; a cell re-entered after another
            // cell is processed again but returns at the next check once it is wired.
            if (ReferenceEquals(cabinet, _lastStrokeCabinet))
            {
                return;
            }
            _lastStrokeCabinet = cabinet;
            if (cabinet.PortIndex != UnassignedPortIndex)
            {
                return;
            }
            // Wiring needs a real port from 0 to 253, since 254 and 255 mark unassigned and blank
            // cells; blank mode needs no port.
            if (!IsBlank && (SelectedPortIndex < 0 || SelectedPortIndex >= UnassignedPortIndex))
            {
                return;
            }

            // Only the first change of a press takes a snapshot, so a drag across e.g. 6 cells is
            // undone in one step.
            _pendingUndo ??= TakeSnapshot();
            // Negative sizes become 0 before the ushort cast.
            cabinet.Width = (ushort)Math.Max(0, _width);
            cabinet.Height = (ushort)Math.Max(0, _height);
            if (IsBlank)
            {
                cabinet.PortIndex = BlankPortIndex;
                cabinet.ConnectIndex = -1;
            }
            else
            {
                // The next index after the port's highest: a port holding 0, 1, 2 gives 3, an
                // empty port gives -1 + 1 = 0. It is computed before PortIndex is set, so the cell
                // does not count itself.
                cabinet.ConnectIndex = (short)(Cabniets.Where(c => c.PortIndex == SelectedPortIndex)
                    .Select(c => (int)c.ConnectIndex).DefaultIfEmpty(-1).Max() + 1);
                cabinet.PortIndex = (byte)SelectedPortIndex;
                cabinet.IsSelectCurrentScan = true;
            }
            CabnietSelected = cabinet;
            _isLayoutDirty = true;
            // The whole canvas is redrawn for each cell added.
            DrawAngle();
        }

        private CabnietData? HitTest(Point point)
        {
            // A hit counts only when the control found has a CabnietData DataContext, as the cell
            // controls made in DrawAngle do; anything else yields null and the press or move is
            // ignored.
            return (PositionCache?.GetControlAt(point) as FrameworkElement)?.DataContext as CabnietData;
        }

        /// <summary>
        /// 松开鼠标：本次拖动有改动则记入撤销
        /// </summary>
        public void UndoMouseUp()
        {
            // The stroke ends here, so the next press starts with no remembered cell.
            _lastStrokeCabinet = null;
            if (_pendingUndo != null)
            {
                PushUndo(_pendingUndo);
                _pendingUndo = null;
            }
        }

        #endregion

        #region 网口带载

        /// <summary>
        /// 松开鼠标后，布局有改动时延时计算网口带载
        /// </summary>
        public void SetPortLoadPercentOnMouseRelease()
        {
            // Without a change since the last calculation, no timer is started.
            if (!_isLayoutDirty)
            {
                return;
            }
            if (_portLoadTimer == null)
            {
                _portLoadTimer = new DispatcherTimer { Interval = PortLoadReleaseDelay };
                _portLoadTimer.Tick += (s, e) =>
                {
                    _portLoadTimer.Stop();
                    SetPortLoadPercent();
                };
            }
            // Stop then Start restarts the 300 ms wait, so quick successive releases lead to a
            // single calculation.
            _portLoadTimer.Stop();
            _portLoadTimer.Start();
        }

        /// <summary>
        /// 取消尚未发出的带载计算（重新按下鼠标或重置时）
        /// </summary>
        public void ResetPortLoadReleaseSchedule()
        {
            _portLoadTimer?.Stop();
        }

        /// <summary>
        /// 立即按当前布局计算网口带载
        /// </summary>
        public void SetPortLoadPercent()
        {
            // Cleared before the event is raised; GetDatas(true) recomputes pixel positions and
            // hands over copies, so handlers cannot change the live cells.
            _isLayoutDirty = false;
            DrawMouseUp?.Invoke(GetDatas(true));
        }

        #endregion

        #region 撤销/重做

        public void Undo()
        {
            if (_undoList.Count == 0)
            {
                return;
            }
            // The current state goes to redo before restoring, so Redo can return to it; with an
            // empty undo list nothing changes and redo is kept.
            _redoList.Add(TakeSnapshot());
            LayoutSnapshot snapshot = _undoList[_undoList.Count - 1];
            _undoList.RemoveAt(_undoList.Count - 1);
            RestoreSnapshot(snapshot);
        }

        public void Redo()
        {
            if (_redoList.Count == 0)
            {
                return;
            }
            // Redo pushes straight onto _undoList instead of through PushUndo, so the remaining
            // redo entries survive.
            _undoList.Add(TakeSnapshot());
            LayoutSnapshot snapshot = _redoList[_redoList.Count - 1];
            _redoList.RemoveAt(_redoList.Count - 1);
            RestoreSnapshot(snapshot);
        }

        public void ClearUndo()
        {
            _undoList.Clear();
            _redoList.Clear();
            // Dropping the pending stroke snapshot too means a release after a read-back adds no
            // entry from before it.
            _pendingUndo = null;
        }

        private LayoutSnapshot TakeSnapshot()
        {
            var snapshot = new LayoutSnapshot { Col = _col, Row = _row };
            foreach (CabnietData cabinet in Cabniets)
            {
                var copy = new CabnietData();
                // Copied, so later edits of the live cells do not alter the snapshot.
                cabinet.CopyTo(copy);
                snapshot.Cabinets.Add(copy);
            }
            return snapshot;
        }

        private void PushUndo(LayoutSnapshot snapshot)
        {
            _undoList.Add(snapshot);
            // The oldest entry goes: the 51st push removes index 0.
            if (_undoList.Count > MaxUndoCount)
            {
                _undoList.RemoveAt(0);
            }
            // Any new edit makes the redo entries invalid.
            _redoList.Clear();
        }

        private void RestoreSnapshot(LayoutSnapshot snapshot)
        {
            // Fields are set directly, because the Col and Row setters would push undo and rebuild
            // the cells.
            bool isSizeChanged = _col != snapshot.Col || _row != snapshot.Row;
            _col = snapshot.Col;
            _row = snapshot.Row;
            // The snapshot's cells become the live cells; the snapshot itself is no longer in
            // either list.
            Cabniets.Clear();
            foreach (CabnietData cabinet in snapshot.Cabinets)
            {
                Cabniets.Add(cabinet);
            }
            CabnietSelected = null;
            RaisePropertyChanged(nameof(Col));
            RaisePropertyChanged(nameof(Row));
            RefreshPortHighlight();
            DrawAngle();
            if (isSizeChanged)
            {
                // Rescaling is asked for only when the grid size changed; ScaleX is passed, or 0
                // without a transform.
                ColRowChangedAction?.Invoke(MainScaleTransform?.ScaleX ?? 0);
            }
            if (IsSupportScreenConfig)
            {
                // Port load is recomputed after every undo or redo.
                SetPortLoadPercent();
            }
        }

        #endregion

        #region 留空

        /// <summary>
        /// 开关留空模式；打开时若未选中留空箱体，选中第一个，以便方向键移动
        /// </summary>
        public void SetBlank(bool isBlank)
        {
            if (_isBlank != isBlank)
            {
                IsBlank = isBlank;
            }
            // Clears the stroke memory, so the next move evaluates the cell under the pointer in
            // the new mode.
            _lastStrokeCabinet = null;
            if (isBlank)
            {
                // Example: with two blank cells and a wired cabinet selected, turning blank mode
                // on selects the first blank cell in Cabniets order, which is row then column.
                if (CabnietSelected == null || CabnietSelected.PortIndex != BlankPortIndex)
                {
                    CabnietSelected = Cabniets.FirstOrDefault(c => c.PortIndex == BlankPortIndex);
                }
            }
            else if (CabnietSelected != null && CabnietSelected.PortIndex == BlankPortIndex)
            {
                CabnietSelected = null;
            }
        }

        /// <summary>
        /// 留空模式下用方向键把选中的留空箱体移到相邻的空格子
        /// </summary>
        public void SetBlankWithKey(Key key)
        {
            CabnietData? source = CabnietSelected;
            // Only a selected blank cabinet moves, and only in blank mode.
            if (!IsBlank || source == null || source.PortIndex != BlankPortIndex)
            {
                return;
            }
            int row = source.RowIndex;
            int col = source.ColIndex;
            switch (key)
            {
                // Left and Right change the column, Up and Down the row, with row 0 at the top.
                case Key.Left:
                    col--;
                    break;
                case Key.Right:
                    col++;
                    break;
                case Key.Up:
                    row--;
                    break;
                case Key.Down:
                    row++;
                    break;
                default:
                    return;
            }
            // A move off the grid finds no cell, e.g. Left from column 0 looks for column -1, and
            // a move onto a wired or blank cell is refused.
            CabnietData? target = Cabniets.FirstOrDefault(c => c.RowIndex == row && c.ColIndex == col);
            if (target == null || target.PortIndex != UnassignedPortIndex)
            {
                return;
            }

            // One undo entry per accepted key press.
            PushUndo(TakeSnapshot());
            target.PortIndex = BlankPortIndex;
            target.ConnectIndex = -1;
            target.Width = source.Width;
            target.Height = source.Height;
            // The source is emptied after its sizes are copied, so the blank moves instead of
            // being duplicated.
            ClearCabinet(source);
            CabnietSelected = target;
            _isLayoutDirty = true;
            DrawAngle();
        }

        #endregion

        #region 接收卡行列输入

        public void NotifyReceiverGridColGotFocus()
        {
            _colOnFocus = Col;
        }

        /// <summary>
        /// 无 LED 输出监控时只允许 1 列：输入其它值时提示并恢复获得焦点时的值
        /// </summary>
        public void ApplyReceiverGridColLostFocus()
        {
            // Checked only for no-LED-out devices; 1 is accepted, and a value unchanged since
            // focus is left alone even when it is not 1.
            if (!IsMonitoringNoLedOut || Col == 1 || Col == _colOnFocus)
            {
                return;
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenConfig_NoLedOutReceiverCardCountError"), ResultType.Fail);
            // Restoring through the Col setter pushes an undo entry and rebuilds the grid.
            Col = _colOnFocus;
        }

        public void NotifyReceiverGridRowGotFocus()
        {
            _rowOnFocus = Row;
        }

        /// <summary>
        /// 无 LED 输出监控时只允许 1 行，规则同列
        /// </summary>
        public void ApplyReceiverGridRowLostFocus()
        {
            if (!IsMonitoringNoLedOut || Row == 1 || Row == _rowOnFocus)
            {
                return;
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenConfig_NoLedOutReceiverCardCountError"), ResultType.Fail);
            // Same as for columns: the Row setter records undo and rebuilds the grid.
            Row = _rowOnFocus;
        }

        #endregion

        #region 读取与重置

        /// <summary>
        /// 读回配屏后绘制：Cabniets 已填入终端的箱体，补齐空格子，清空撤销记录
        /// </summary>
        public void ReadBackDraw(int xCount, int yCount)
        {
            // The grid must reach the farthest read-back cabinet: xCount 2 with a cabinet in
            // column 3 gives 4 columns, and an empty read with xCount 0 still gives 1.
            int maxCol = Cabniets.Count == 0 ? 0 : Cabniets.Max(c => c.ColIndex) + 1;
            int maxRow = Cabniets.Count == 0 ? 0 : Cabniets.Max(c => c.RowIndex) + 1;
            _col = Math.Max(1, Math.Max(xCount, maxCol));
            _row = Math.Max(1, Math.Max(yCount, maxRow));
            // Fills the gaps between read-back cabinets; of two cells at one position, the first
            // is kept.
            EnsureCells();
            CabnietSelected = null;
            // The read-back layout becomes the baseline and cannot be undone.
            ClearUndo();
            _isLayoutDirty = false;
            RaisePropertyChanged(nameof(Col));
            RaisePropertyChanged(nameof(Row));
            RefreshPortHighlight();
            DrawAngle();
            // 0 is passed as the scale limit, meaning no limit.
            ColRowChangedAction?.Invoke(0);
        }

        /// <summary>
        /// 复杂屏无法读回：清空画布上的连线
        /// </summary>
        public void ApplyComplexScreenUnsupportedReadback()
        {
            // Every cell is replaced with a new one, so all wiring and blanks are lost.
            Cabniets.Clear();
            EnsureCells();
            CabnietSelected = null;
            ClearUndo();
            _isLayoutDirty = false;
            DrawAngle();
        }

        /// <summary>
        /// 清除一个网口（-1 为全部，含留空箱体）的箱体，再通知重置带载
        /// </summary>
        private void ResetPort(int port)
        {
            // -1 clears every placed cell, blank ones included; a port number clears only that
            // port's chain.
            List<CabnietData> targets = port == -1
                ? Cabniets.Where(c => c.PortIndex != UnassignedPortIndex).ToList()
                : Cabniets.Where(c => c.PortIndex == port).ToList();
            // With nothing to clear, no undo entry is made, but ResetAction is still raised.
            if (targets.Count > 0)
            {
                PushUndo(TakeSnapshot());
                targets.ForEach(ClearCabinet);
                CabnietSelected = null;
                DrawAngle();
            }
            ResetAction?.Invoke(port);
        }

        #endregion

        #region 绘制

        /// <summary>
        /// 重绘画布：箱体、各网口的连线与标尺
        /// </summary>
        public void DrawAngle()
        {
            // Raised even without a canvas, so bound sizes follow Col and Row.
            RaisePropertyChanged(nameof(CanvasWidth));
            RaisePropertyChanged(nameof(CanvasHeight));
            if (CurCanvas == null)
            {
                return;
            }
            if (!CurCanvas.Dispatcher.CheckAccess())
            {
                // Device replies may arrive off the UI thread; the canvas is drawn on its own thread.
                CurCanvas.Dispatcher.BeginInvoke(new Action(DrawAngle));
                return;
            }

            // A full rebuild: each call recreates every cell control, chain line and ruler.
            CurCanvas.Children.Clear();
            CurCanvas.Width = CanvasWidth;
            CurCanvas.Height = CanvasHeight;
            foreach (CabnietData cabinet in Cabniets)
            {
                var control = new CabinetControl
                {
                    Width = GridWidthHeight,
                    Height = GridWidthHeight,
                    DataContext = cabinet,
                };
                Canvas.SetLeft(control, cabinet.LocationX);
                Canvas.SetTop(control, cabinet.LocationY);
                CurCanvas.Children.Add(control);
            }

            // Lines join cell centres: with 80 px cells, a cell at (160, 80) is passed through at
            // (200, 120).
            double half = GridWidthHeight / 2.0;
            // Blank cells are left out, so they get no line or start dot.
            foreach (IGrouping<byte, CabnietData> port in WiredCabinets().GroupBy(c => c.PortIndex))
            {
                List<CabnietData> chain = port.OrderBy(c => c.ConnectIndex).ToList();
                // Colours repeat every 8 ports, e.g. port 9 uses the same colour as port 1.
                var brush = new SolidColorBrush(PortColors[port.Key % PortColors.Length]);
                var line = new Polyline { Stroke = brush, StrokeThickness = 2, IsHitTestVisible = false };
                foreach (CabnietData cabinet in chain)
                {
                    line.Points.Add(new Point(cabinet.LocationX + half, cabinet.LocationY + half));
                }
                CurCanvas.Children.Add(line);
                // The dot marks where the port's chain starts.
                var start = new Ellipse { Width = 10, Height = 10, Fill = brush, IsHitTestVisible = false };
                Canvas.SetLeft(start, chain[0].LocationX + half - 5);
                Canvas.SetTop(start, chain[0].LocationY + half - 5);
                CurCanvas.Children.Add(start);
            }

            DrawRulers();
            // Positions are refreshed last, so HitTest finds the newly created controls.
            PositionCache?.UpdateAllPositions();
        }

        private void DrawRulers()
        {
            // Both rulers use ScaleY; segments are 80 px times the scale, e.g. 40 px at 0.5.
            double scale = MainScaleTransform?.ScaleY ?? 1;
            if (StackLeft != null)
            {
                StackLeft.Children.Clear();
                for (int i = 0; i < Row; i++)
                {
                    // Ruler labels are 1-based.
                    StackLeft.Children.Add(new LeftHeadControl { Height = GridWidthHeight * scale, DataContext = i + 1 });
                }
            }
            if (StackTop != null)
            {
                StackTop.Children.Clear();
                for (int i = 0; i < Col; i++)
                {
                    StackTop.Children.Add(new TopHeadControl { Width = GridWidthHeight * scale, DataContext = i + 1 });
                }
            }
        }

        #endregion

        #region 数据与检查

        /// <summary>
        /// 画布上已放置（接网口或留空）的箱体副本，按网口、连接序号排序
        /// </summary>
        /// <param name="isCalcPosition">先按当前布局重新计算像素坐标</param>
        public List<CabnietData> GetDatas(bool isCalcPosition)
        {
            if (isCalcPosition)
            {
                CalculatePositions();
            }
            // Blank cells are included and sort after every port, since 0xFF is the largest
            // PortIndex.
            return Cabniets.Where(c => c.PortIndex != UnassignedPortIndex)
                .OrderBy(c => c.PortIndex)
                .ThenBy(c => c.ConnectIndex)
                .Select(c =>
                {
                    var copy = new CabnietData();
                    c.CopyTo(copy);
                    return copy;
                })
                .ToList();
        }

        /// <summary>
        /// 屏的总宽（像素）
        /// </summary>
        public int GetCabinetMaxWidth()
        {
            GetScanBoardMaxinfo(out int width, out _);
            return width;
        }

        /// <summary>
        /// 屏的总宽与总高（像素）：放置的箱体右下角的最大值
        /// </summary>
        public void GetScanBoardMaxinfo(out int width, out int height)
        {
            CalculatePositions();
            List<CabnietData> placed = Cabniets.Where(c => c.PortIndex != UnassignedPortIndex).ToList();
            // Example: placed cabinets at X 0 and 128, each 128 wide, give a width of 256; with
            // nothing placed both sizes are 0.
            width = placed.Count == 0 ? 0 : placed.Max(c => c.X + c.Width);
            height = placed.Count == 0 ? 0 : placed.Max(c => c.Y + c.Height);
        }

        /// <summary>
        /// 每个网口带载区域的宽（像素）
        /// </summary>
        public List<int> GetCabinetPortMaxWidth()
        {
            CalculatePositions();
            // Each port's span from its leftmost X to its rightmost edge, e.g. a chain covering
            // 128 to 384 gives 256; blank cells are left out, and ports come in order of their
            // first cell in Cabniets.
            return WiredCabinets().GroupBy(c => c.PortIndex)
                .Select(port => port.Max(c => c.X + c.Width) - port.Min(c => (int)c.X))
                .ToList();
        }

        /// <summary>
        /// 超长屏校验：超长屏按总宽对半拆成左右两部分输出，
        /// 对半处须正好落在列边界上，且每个网口的箱体只在其中一半
        /// </summary>
        public bool ValidOverlengthScreen()
        {
            CalculatePositions();
            int totalWidth = GetCabinetMaxWidth();
            // A zero or odd total width cannot be cut into two equal halves.
            if (totalWidth == 0 || totalWidth % 2 != 0)
            {
                return false;
            }
            // E.g. a total of 512 gives a cut at 256.
            int split = totalWidth / 2;
            // At least one placed cabinet, blank ones included, must start or end exactly at the
            // cut, so the cut falls on a column boundary.
            if (!Cabniets.Any(c => c.PortIndex != UnassignedPortIndex && (c.X == split || c.X + c.Width == split)))
            {
                return false;
            }
            // Each port must lie wholly left (ending at or before the cut) or wholly right
            // (starting at or after it); a chain from 128 to 384 with a cut at 256 fails.
            return WiredCabinets().GroupBy(c => c.PortIndex)
                .All(port => port.Max(c => c.X + c.Width) <= split || port.Min(c => (int)c.X) >= split);
        }

        /// <summary>
        /// 提示单网口带载超限
        /// </summary>
        public void ShowPortOverload()
        {
            ResultBox.Instance.ShowResult($"{ResourceDictionaryManager.GetResource("ScreenConfigOverLoad")}({SinglePortOverLoad})", ResultType.Fail);
        }

        /// <summary>
        /// 按格子计算像素坐标：每列宽取该列箱体的最大宽，每行高取该行箱体的最大高；
        /// 网口内坐标相对该网口箱体的左上角
        /// </summary>
        private void CalculatePositions()
        {
            List<CabnietData> placed = Cabniets.Where(c => c.PortIndex != UnassignedPortIndex).ToList();
            var colWidths = new int[_col];
            var rowHeights = new int[_row];
            // Cells outside the grid do not contribute to column widths or row heights.
            foreach (CabnietData cabinet in placed.Where(c => c.ColIndex < _col && c.RowIndex < _row))
            {
                // A column is as wide as its widest placed cabinet and a column with nothing
                // placed is 0 wide: widths 128 and 160 in column 0 make column 1 start at X 160.
                colWidths[cabinet.ColIndex] = Math.Max(colWidths[cabinet.ColIndex], cabinet.Width);
                rowHeights[cabinet.RowIndex] = Math.Max(rowHeights[cabinet.RowIndex], cabinet.Height);
            }
            foreach (CabnietData cabinet in placed)
            {
                // X and Y are the sums of the column widths to the left and row heights above,
                // cast to ushort.
                cabinet.X = (ushort)colWidths.Take(cabinet.ColIndex).Sum();
                cabinet.Y = (ushort)rowHeights.Take(cabinet.RowIndex).Sum();
            }
            // Blank cells form their own group here, with offsets relative to the blank area.
            foreach (IGrouping<byte, CabnietData> port in placed.GroupBy(c => c.PortIndex))
            {
                int left = port.Min(c => (int)c.X);
                int top = port.Min(c => (int)c.Y);
                foreach (CabnietData cabinet in port)
                {
                    cabinet.XInPort = cabinet.X - left;
                    cabinet.YInPort = cabinet.Y - top;
                }
            }
        }

        #endregion

        #region 内部

        private IEnumerable<CabnietData> WiredCabinets()
        {
            return Cabniets.Where(c => c.PortIndex != UnassignedPortIndex && c.PortIndex != BlankPortIndex);
        }

        /// <summary>
        /// The cell becomes unassigned with sizes and coordinates zeroed; its grid position and
        /// LocationX/Y stay.
        /// </summary>
        private static void ClearCabinet(CabnietData cabinet)
        {
            cabinet.PortIndex = UnassignedPortIndex;
            cabinet.ConnectIndex = -1;
            cabinet.Width = 0;
            cabinet.Height = 0;
            cabinet.X = 0;
            cabinet.Y = 0;
            cabinet.XInPort = 0;
            cabinet.YInPort = 0;
            cabinet.IsSelectCurrentScan = false;
        }

        /// <summary>
        /// 补齐 Col × Row 的每个格子，去掉范围外的格子，按行列排序
        /// </summary>
        private void EnsureCells()
        {
            // Existing cells inside the grid are kept so wiring survives a resize; of duplicates
            // at one position, the first is kept.
            List<CabnietData> cells = Cabniets.Where(c => c.ColIndex < _col && c.RowIndex < _row)
                .GroupBy(c => (c.RowIndex, c.ColIndex))
                .Select(g => g.First())
                .ToList();
            for (int row = 0; row < _row; row++)
            {
                for (int col = 0; col < _col; col++)
                {
                    if (!cells.Any(c => c.RowIndex == row && c.ColIndex == col))
                    {
                        cells.Add(new CabnietData { RowIndex = row, ColIndex = col });
                    }
                }
            }
            Cabniets.Clear();
            foreach (CabnietData cell in cells.OrderBy(c => c.RowIndex).ThenBy(c => c.ColIndex))
            {
                // Canvas location from the grid position: column 2, row 1 lands at (160, 80).
                cell.LocationX = cell.ColIndex * GridWidthHeight;
                cell.LocationY = cell.RowIndex * GridWidthHeight;
                Cabniets.Add(cell);
            }
        }

        /// <summary>
        /// 行列数改变：超出范围的箱体去掉，各网口的连接序号重新连续编号
        /// </summary>
        private void OnGridSizeChanged()
        {
            // Checked before EnsureCells removes the out-of-range cells, since after that they are
            // gone.
            bool isWiredRemoved = Cabniets.Any(c => (c.ColIndex >= _col || c.RowIndex >= _row) && c.PortIndex != UnassignedPortIndex);
            EnsureCells();
            // Example: a chain 0, 1, 2, 3 whose cell with index 1 was cut off is renumbered from
            // 0, 2, 3 to 0, 1, 2, so the next drawn cell gets 3.
            foreach (IGrouping<byte, CabnietData> port in WiredCabinets().GroupBy(c => c.PortIndex))
            {
                short index = 0;
                foreach (CabnietData cabinet in port.OrderBy(c => c.ConnectIndex).ToList())
                {
                    cabinet.ConnectIndex = index++;
                }
            }
            // A selected cell removed by the resize is deselected.
            if (CabnietSelected != null && !Cabniets.Contains(CabnietSelected))
            {
                CabnietSelected = null;
            }
            DrawAngle();
            ColRowChangedAction?.Invoke(MainScaleTransform?.ScaleX ?? 0);
            // Load is recomputed only when placed cabinets, blank ones included, were cut off.
            if (isWiredRemoved && IsSupportScreenConfig)
            {
                SetPortLoadPercent();
            }
        }

        /// <summary>
        /// 用户改了宽高：当前网口已有的箱体一起改
        /// </summary>
        private void ApplySizeToSelectedPort()
        {
            List<CabnietData> cabinets = Cabniets.Where(c => c.PortIndex == SelectedPortIndex).ToList();
            // With no port selected or no cabinets on it, nothing changes and no undo entry is
            // made.
            if (SelectedPortIndex < 0 || cabinets.Count == 0)
            {
                return;
            }
            // One undo entry per accepted size change, covering all of the port's cabinets.
            PushUndo(TakeSnapshot());
            foreach (CabnietData cabinet in cabinets)
            {
                cabinet.Width = (ushort)Math.Max(0, _width);
                cabinet.Height = (ushort)Math.Max(0, _height);
            }
            _isLayoutDirty = true;
            if (IsSupportScreenConfig)
            {
                // The calculation goes through the release timer, so several quick changes lead to
                // one calculation.
                SetPortLoadPercentOnMouseRelease();
            }
        }

        private void RefreshPortHighlight()
        {
            foreach (CabnietData cabinet in Cabniets)
            {
                // A cell is highlighted only when a port is selected and the cell is on it, so
                // with -1 nothing is highlighted.
                cabinet.IsSelectCurrentScan = SelectedPortIndex >= 0 && cabinet.PortIndex == SelectedPortIndex;
            }
        }

        #endregion
    }
}
