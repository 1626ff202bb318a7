/*
 * Wraps an inner ListView as a reusable list whose selection lives on the data items themselves:
 * each item's public bool IsSelected property is read and written by reflection. ItemsSource,
 * ItemTemplate and ItemContainerStyle are forwarded to the ListView. Mouse clicks with Ctrl/Shift
 * and Ctrl+A go through a lazily built SelectionManager over ItemsSource. After each such change,
 * UpdateSelectedProperties treats the IsSelected flags as the source of truth and rebuilds
 * SelectedItems, the ListView's own selection and, when exactly one item is selected,
 * SelectedItem. Two flags stop the ListView's SelectionChanged from writing its own view back onto
 * the items during these batch updates and during a click gesture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Brireria.Base.Log;

namespace Brireria.UI.Common.Component
{
    /// <summary>
    /// ReusableProgramList.xaml 的交互逻辑
    /// </summary>
    public partial class ReusableProgramList : UserControl
    {
        #region 依赖属性
        /// <summary>
        /// 数据源（建议使用 List/ObservableCollection）
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ReusableProgramList),
                new PropertyMetadata(null, OnItemsSourceChanged));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Forwards the new source to the ListView, which clears the list when it is null. Dropping
        /// the manager makes the next EnsureSelectionManagerInitialized build one over the new
        /// collection; otherwise clicks would keep being resolved against the old collection.
        /// Objects other than this control are ignored.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ReusableProgramList;
            if (control != null)
            {
                control.listView.ItemsSource = e.NewValue as IEnumerable;
                // 重置选择管理器
                control._selectionManager = null;
            }
        }

        /// <summary>
        /// 列表项模板（DataTemplate）
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(ReusableProgramList),
                new PropertyMetadata(null, OnItemTemplateChanged));

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// Pushes the template straight to the ListView; null removes it.
        /// </summary>
        private static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ReusableProgramList;
            if (control != null)
            {
                control.listView.ItemTemplate = e.NewValue as DataTemplate;
            }
        }

        /// <summary>
        /// 列表项容器样式
        /// </summary>
        public static readonly DependencyProperty ItemContainerStyleProperty =
            DependencyProperty.Register(nameof(ItemContainerStyle), typeof(Style), typeof(ReusableProgramList),
                new PropertyMetadata(null, OnItemContainerStyleChanged));

        public Style ItemContainerStyle
        {
            get => (Style)GetValue(ItemContainerStyleProperty);
            set => SetValue(ItemContainerStyleProperty, value);
        }

        /// <summary>
        /// Writes the raw style to the ListView. A style that OnItemWidthChanged built earlier is
        /// therefore replaced until ItemWidth changes again.
        /// </summary>
        private static void OnItemContainerStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ReusableProgramList;
            if (control != null)
            {
                control.listView.ItemContainerStyle = e.NewValue as Style;
            }
        }

        /// <summary>
        /// 选中的单个项目
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(ReusableProgramList),
                new PropertyMetadata(null, OnSelectedItemChanged));

        /// <summary>
        /// Set by bindings and also by UpdateSelectedProperties whenever exactly one item carries
        /// IsSelected = true.
        /// </summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// For a non-null value, the old and new items are logged, other flags are cleared in
        /// single-select mode, the new item is flagged, it is recorded as the last selected item,
        /// and the derived collections are rebuilt. A null value is only logged and leaves every
        /// item's IsSelected untouched. When UpdateSelectedProperties writes SelectedItem here, it
        /// writes back the same object, so the property value does not change.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ReusableProgramList;
            if (control != null)
            {
                control.EnsureSelectionManagerInitialized();
                if (e.NewValue != null)
                {
                    // Counted before any flags are cleared, so it shows the state the change
                    // arrived in. For example, with A and B both flagged and SelectedItem
                    // switching to C, the count is 2 and the line is logged at Info instead of
                    // Debug.
                    var selectedCount = control.GetSelectedCountFromItemsSource();
                    if (selectedCount >= 2)
                    {
                        NLogHelper.LogInfo(Base.Log.LogModuleType.Default,
                            $"ReusableProgramList SelectedItem changed (ANOMALY selectedCount={selectedCount}) " +
                            $"oldUuid={TryGetUuid(e.OldValue)} newUuid={TryGetUuid(e.NewValue)} oldIsSelected={TryIsSelected(e.OldValue)} newIsSelected={TryIsSelected(e.NewValue)}");
                    }
                    else
                    {
                        NLogHelper.LogDebug(Base.Log.LogModuleType.Default,
                            $"ReusableProgramList SelectedItem changed " +
                            $"oldUuid={TryGetUuid(e.OldValue)} newUuid={TryGetUuid(e.NewValue)} oldIsSelected={TryIsSelected(e.OldValue)} newIsSelected={TryIsSelected(e.NewValue)}");
                    }

                    // 单选逻辑：如果不支持多选，清除其他所有项的选中状态
                    if (!control.IsMultiSelect)
                    {
                        // Runs before the new item is flagged, so in single-select mode the new
                        // item ends up as the only flagged one. In multi-select mode the existing
                        // flags are kept and the new item is added to them.
                        control.ClearOtherSelections(e.NewValue);
                    }

                    control.SetIsSelected(e.NewValue, true);
                    // Null-conditional because the manager stays null while ItemsSource is null.
                    control._selectionManager?.UpdateLastSelectedItem(e.NewValue);
                    control.UpdateSelectedProperties();
                }
                else
                {
                    // The null branch only counts and logs; no flags, collections or ListView
                    // selection are changed.
                    var selectedCount = control.GetSelectedCountFromItemsSource();
                    if (selectedCount >= 2)
                    {
                        NLogHelper.LogInfo(Base.Log.LogModuleType.Default,
                            $"ReusableProgramList SelectedItem changed (ANOMALY selectedCount={selectedCount}) " +
                            $"newUuid=null oldUuid={TryGetUuid(e.OldValue)} oldIsSelected={TryIsSelected(e.OldValue)}");
                    }
                    else
                    {
                        NLogHelper.LogDebug(Base.Log.LogModuleType.Default,
                            $"ReusableProgramList SelectedItem changed newUuid=null oldUuid={TryGetUuid(e.OldValue)} oldIsSelected={TryIsSelected(e.OldValue)}");
                    }
                }
            }
        }

        /// <summary>
        /// 选中的多个项目集合
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register(nameof(SelectedItems), typeof(ObservableCollection<object>), typeof(ReusableProgramList),
                new PropertyMetadata(new ObservableCollection<object>()));

        /// <summary>
        /// Refilled in place by UpdateSelectedProperties rather than replaced, so a binding to this
        /// collection sees Reset/Add notifications. Items appear in ItemsSource order, not in click
        /// order.
        /// </summary>
        public ObservableCollection<object> SelectedItems
        {
            get => (ObservableCollection<object>)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// 单击列表项触发的命令
        /// </summary>
        public static readonly DependencyProperty ItemClickCommandProperty =
            DependencyProperty.Register(nameof(ItemClickCommand), typeof(ICommand), typeof(ReusableProgramList),
                new PropertyMetadata(null));

        /// <summary>
        /// Executed with the clicked item as parameter, and only when SelectionManager.HandleClick
        /// returns true and CanExecute(item) agrees.
        /// </summary>
        public ICommand ItemClickCommand
        {
            get => (ICommand)GetValue(ItemClickCommandProperty);
            set => SetValue(ItemClickCommandProperty, value);
        }

        /// <summary>
        /// 是否支持多选
        /// </summary>
        public static readonly DependencyProperty IsMultiSelectProperty =
            DependencyProperty.Register(nameof(IsMultiSelect), typeof(bool), typeof(ReusableProgramList),
                new PropertyMetadata(false, OnIsMultiSelectChanged));

        public event DependencyPropertyChangedEventHandler IsMultiSelectChanged;

        /// <summary>
        /// IsMultiSelect is also written after clicks, Ctrl+A, ClearSelection and SelectAll, so
        /// this event fires on user interaction as well as on external sets.
        /// </summary>
        private static void OnIsMultiSelectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ReusableProgramList;
            control?.IsMultiSelectChanged?.Invoke(control, e);
        }

        /// <summary>
        /// Acts both as input and as output. As input, false makes OnSelectedItemChanged clear
        /// other flags. As output, it is overwritten from SelectionManager.IsMultiSelect() after
        /// each selection operation.
        /// </summary>
        public bool IsMultiSelect
        {
            get => (bool)GetValue(IsMultiSelectProperty);
            set => SetValue(IsMultiSelectProperty, value);
        }


        /// <summary>
        /// 删除命令
        /// </summary>
        public static readonly DependencyProperty DeleteCommandProperty =
            DependencyProperty.Register(nameof(DeleteCommand), typeof(ICommand), typeof(ReusableProgramList), new PropertyMetadata(null));

        /// <summary>
        /// Run by the Delete key with a null parameter, and only if CanExecute(null) is true.
        /// Otherwise the key press is left unhandled.
        /// </summary>
        public ICommand DeleteCommand
        {
            get => (ICommand)GetValue(DeleteCommandProperty);
            set => SetValue(DeleteCommandProperty, value);
        }

        /// <summary>
        /// 列表项的宽度（建议 130）
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register("ItemWidth", typeof(double), typeof(ReusableProgramList),
                new PropertyMetadata(double.NaN, OnItemWidthChanged));

        /// <summary>
        /// The default NaN is WPF's automatic width; it only takes effect once a value is assigned,
        /// through the style built in OnItemWidthChanged.
        /// </summary>
        public double ItemWidth
        {
            get => (double)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        private static void OnItemWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ReusableProgramList;
            // The type pattern both unboxes the value and rejects a null new value.
            if (control != null && e.NewValue is double width)
            {
                // 更新 ItemContainerStyle 的 Width Setter
                if (control.listView.ItemContainerStyle != null)
                {
                    // Builds a new style on top of the base style with one Width setter.
                    // Nothing happens while ItemContainerStyle is null.
                    var baseStyle = control.ItemContainerStyle ?? control.listView.ItemContainerStyle;
                    // The new style is BasedOn the base style. Because the control's own
                    // ItemContainerStyle is preferred as the base, a second width change derives
                    // from that style again instead of from the previous generated one. For
                    // example, setting 130 and then 150 leaves a single Width=150 setter on top of
                    // the caller's style.
                    var style = new Style(baseStyle.TargetType, baseStyle);
                    style.Setters.Add(new Setter(WidthProperty, width));
                    control.listView.ItemContainerStyle = style;
                }
            }
        }
        #endregion

        #region 私有变量
        /// <summary>
        /// Built lazily by EnsureSelectionManagerInitialized. It stays null while ItemsSource is
        /// null and is reset whenever ItemsSource changes.
        /// </summary>
        private SelectionManager<object> _selectionManager;
        // 防止程序内批量设置 Selected 时触发二次反向同步
        private bool _suppressSelectionChanged;
        // Ctrl/Shift 连续多选时不更新锚点，避免“上一个项目”跟随被点击目标移动
        private bool _skipAnchorUpdate;
        // ListView 自带多选与 SelectionManager 防抖叠加时会导致 VM/视图脱节：忽略 ListView 自身 SelectionChanged 反向写回
        private bool _ignoreListViewSelectionChangedSync;

        /// <summary>
        /// Reads a public property named "Uuid" and returns null for a null item, a missing
        /// property or a null value. Used only in log messages.
        /// </summary>
        private static string TryGetUuid(object item)
        {
            if (item == null) return null;
            var prop = item.GetType().GetProperty("Uuid");
            return prop?.GetValue(item)?.ToString();
        }

        /// <summary>
        /// Returns false for a null item, a missing or unreadable property, or a value that is not
        /// a boxed bool. A bool? holding true boxes as bool and counts as selected; a bool? holding
        /// null counts as not selected.
        /// </summary>
        private static bool TryIsSelected(object item)
        {
            if (item == null) return false;
            var prop = item.GetType().GetProperty("IsSelected");
            if (prop != null && prop.CanRead && prop.GetValue(item) is bool b)
            {
                return b;
            }
            return false;
        }

        /// <summary>
        /// Walks the whole source and reflects on each item, so the cost grows with the item count.
        /// Returns 0 when there is no source.
        /// </summary>
        private int GetSelectedCountFromItemsSource()
        {
            if (ItemsSource == null) return 0;
            var count = 0;
            foreach (var item in ItemsSource.Cast<object>())
            {
                if (item == null) continue;
                if (TryIsSelected(item)) count++;
            }
            return count;
        }

        /// <summary>
        /// 取消除指定项以外所有项的选中状态
        /// </summary>
        private void ClearOtherSelections(object keepSelectedItem)
        {
            if (ItemsSource == null) return;
            foreach (var item in ItemsSource.Cast<object>())
            {
                // Uses reference comparison on object, so only the exact kept instance survives;
                // an equal but distinct object is cleared.
                if (item != null && item != keepSelectedItem)
                {
                    SetIsSelected(item, false);
                }
            }
        }
        #endregion

        /// <summary>
        /// Handlers attach to the inner ListView, not to this UserControl, so only input inside the
        /// list is processed here.
        /// </summary>
        public ReusableProgramList()
        {
            InitializeComponent();
            // Gives each instance its own collection; the metadata default is one instance shared
            // by every control of this type.
            SetValue(SelectedItemsProperty, new ObservableCollection<object>());
            // 订阅 ListView 事件
            listView.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
            // Re-raised through the event declared below, which shares its name with the inherited
            // routed event. Handlers attached through this type receive the ListView's args with
            // this control as sender.
            listView.PreviewMouseRightButtonDown += ListView_PreviewMouseRightButtonDown;
            listView.PreviewKeyDown += ListView_PreviewKeyDown;
            listView.KeyDown += ListView_KeyDown;
            listView.SelectionChanged += ListView_SelectionChanged;
            // The click handler calls listView.Focus(); the ListView must be focusable so that it
            // holds keyboard focus and receives Ctrl+A and Delete.
            listView.Focusable = true;
        }

        #region 事件和方法

        /// <summary>
        /// 预览鼠标右键按下事件
        /// </summary>
        public event MouseButtonEventHandler PreviewMouseRightButtonDown;

        /// <summary>
        /// ListView的右键按下事件处理器
        /// </summary>
        private void ListView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 触发事件
            PreviewMouseRightButtonDown?.Invoke(this, e);
        }


        /// <summary>
        /// 预览鼠标按下事件
        /// </summary>
        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the ListView's empty area, outside any item and not on a scroll bar, is
            // marked handled and only moves focus. The ListView's default blank-click behaviour
            // therefore never changes the selection. Clicks on scroll bars pass through untouched.
            var item = TryGetItemFromMouseButtonArgs(e);
            if (item == null)
            {
                if (e.OriginalSource is DependencyObject hit
                    && IsDescendantOf(hit, listView)
                    && !IsUnderScrollBar(hit))
                {
                    e.Handled = true;
                    if (!listView.IsFocused)
                        listView.Focus();
                }
                return;
            }

            // With no ItemsSource the manager stays null. The click is then left to the ListView's
            // default handling.
            EnsureSelectionManagerInitialized();
            if (_selectionManager == null) return;

            var mods = Keyboard.Modifiers;
            // 键位说明：按下Ctrl键时，选中或者取消选中当前项目
            // 按下shift键时，选中最后一个选中的和当前点击的项目之间的效果（区间选中）
            bool isControlPressed = (mods & ModifierKeys.Control) == ModifierKeys.Control
                                  || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            // Modifiers are taken from Keyboard.Modifiers or from the physical key state, so
            // either source reporting Ctrl/Shift is enough.
            bool isShiftPressed = (mods & ModifierKeys.Shift) == ModifierKeys.Shift
                                || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            // 仅在更改选中后再计算（见 finally）；Ctrl 拖选等场景需把键盘焦点延后到选中状态应用之后再 Focus，
            // 否则 ListView 在预览鼠标阶段会单选当前项，破坏与 ReusableExtendListBox 一致的拖拽式选中
            bool deferListFocus = isControlPressed || isShiftPressed;

            // Snapshot of the flags before HandleClick, used by the Ctrl-add restore below.
            var previousSelections = ItemsSource?.Cast<object>().Where(TryIsSelected).ToList() ?? new List<object>();
            // Raised before HandleClick and lowered only in the queued callback in finally. Any
            // SelectionChanged the ListView raises for the rest of this mouse gesture is therefore
            // ignored rather than written back onto items.
            _ignoreListViewSelectionChangedSync = true;
            try
            {
                // Its return value decides whether ItemClickCommand runs further down.
                var shouldExecute = _selectionManager.HandleClick(item, isControlPressed, isShiftPressed);

                // Ctrl+新增：防抖会把「旧单选项」尝试取消选中并弹窗；再把旧项补回为样式选中（SelectedItem 已为点击项，直接单选绑定仍正确）
                if (isControlPressed && !isShiftPressed &&
                    previousSelections.Count == 1 &&
                    previousSelections[0] != item &&
                    GetSelectedCountFromItemsSource() == 1)
                {
                    // Example: A is the only flagged item and the user Ctrl-clicks B. If only one
                    // item is flagged after HandleClick, both A and B are flagged again, so the
                    // Ctrl-click adds B to the selection.
                    SetIsSelected(previousSelections[0], true);
                    SetIsSelected(item, true);
                }

                // A Shift click keeps the range anchor. UpdateSelectedProperties reads this flag
                // and then resets it, making it one-shot.
                _skipAnchorUpdate = isShiftPressed;

                // Assigning the DP raises IsMultiSelectChanged whenever the value actually
                // changes.
                IsMultiSelect = _selectionManager.IsMultiSelect();
                UpdateSelectedProperties();

                // Runs after the flags and SelectedItems are updated, so the command sees the new
                // selection.
                if (shouldExecute && ItemClickCommand != null && ItemClickCommand.CanExecute(item))
                {
                    ItemClickCommand.Execute(item);
                }

                // ListView 不会对非焦点控件执行 PreviewMouseLeftButtonDown 的默认文本框选，需手动交给内部文本框；否则禁用态 UserControl 内 TextBox 点击会无效
                if (IsWithinTextBox(e.OriginalSource as DependencyObject))
                    return;

                // For Ctrl/Shift clicks, focus is taken only in the queued callback, after the
                // selection has been applied. Marking the event handled stops the ListView's own
                // mouse-down selection logic.
                if (!deferListFocus && !listView.IsFocused)
                {
                    listView.Focus();
                }
                e.Handled = true;
            }
            finally
            {
                // Queued at Input priority, so it runs after the current input processing,
                // including the ListView's own handling of this press. Because it sits in finally,
                // it also runs on the TextBox early return and on exceptions. _skipAnchorUpdate is
                // set again because the call above already reset it.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    EnsureSelectionManagerInitialized();
                    if (_selectionManager != null)
                    {
                        IsMultiSelect = _selectionManager.IsMultiSelect();
                        _skipAnchorUpdate = isShiftPressed;
                        UpdateSelectedProperties();
                    }

                    if (deferListFocus && !listView.IsFocused)
                        listView.Focus();
                    // This is the only place the SelectionChanged ignore flag is lowered again.
                    _ignoreListViewSelectionChangedSync = false;
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Matches TextBox, RichTextBox and anything else derived from TextBoxBase. A null source
        /// yields false.
        /// </summary>
        private static bool IsWithinTextBox(DependencyObject source)
        {
            return FindAncestor<TextBoxBase>(source) != null;
        }

        /// <summary>
        /// 预览键盘按键事件（支持Ctrl+A全选）
        /// </summary>
        private void ListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A 全选
            if (e.Key == Key.A && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Ctrl is detected only from the physical Ctrl keys here. The key is marked
                // handled only when a manager exists, so with no ItemsSource the ListView's
                // default Ctrl+A applies.
                EnsureSelectionManagerInitialized();
                if (_selectionManager != null)
                {
                    _selectionManager.SelectAll();
                    IsMultiSelect = _selectionManager.IsMultiSelect(); // 更新依赖属性
                    UpdateSelectedProperties();
                    e.Handled = true;
                }
            }
            // Delete键删除
            else if (e.Key == Key.Delete && DeleteCommand != null && DeleteCommand.CanExecute(null))
            {
                // No selection is passed. The command has to find its targets itself, for example
                // through SelectedItems.
                DeleteCommand.Execute(null);
                e.Handled = true;
            }
        }


        /// <summary>
        /// 键盘按键事件（支持Ctrl+A全选）
        /// </summary>
        private void ListView_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A 全选
            if (e.Key == Key.A && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Mirrors the preview handler. Because that handler marks the keys it acts on as
                // handled and this one is attached without handledEventsToo, it only runs for key
                // presses the preview left unhandled.
                EnsureSelectionManagerInitialized();
                if (_selectionManager != null)
                {
                    _selectionManager.SelectAll();
                    IsMultiSelect = _selectionManager.IsMultiSelect(); // 更新依赖属性
                    UpdateSelectedProperties();
                    e.Handled = true;
                }
            }
            // Delete键删除
            else if (e.Key == Key.Delete && DeleteCommand != null && DeleteCommand.CanExecute(null))
            {
                DeleteCommand.Execute(null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// 初始化SelectionManager（延迟初始化，确保ItemsSource已绑定）
        /// </summary>
        private void EnsureSelectionManagerInitialized()
        {
            // A manager is created at most once per ItemsSource. While the source is null, callers
            // find it still null and return early.
            if (_selectionManager == null && ItemsSource != null)
            {
                // 优化：ObservableCollection本身实现IList，直接传递避免ToList开销
                if (ItemsSource is IList list)
                {
                    // 直接使用ObservableCollection影子视图
                    var wrapper = new ListWrapper(list);
                    // Wrapping an IList gives the manager the live collection, so later adds and
                    // removes in the source are visible to it.
                    _selectionManager = new SelectionManager<object>(wrapper);
                }
                else
                {
                    // IEnumerable降级为List（兼容非IList数据源）
                    var items = ItemsSource.Cast<object>().ToList();
                    // Other enumerables are copied once. Later changes to such a source are not
                    // seen by the manager until ItemsSource is assigned again and the manager is
                    // rebuilt.
                    _selectionManager = new SelectionManager<object>(items);
                }
            }
        }

        /// <summary>
        /// ListView选择变化事件（支持Ctrl区间选择）
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Set by UpdateSelectedProperties while it rewrites listView.SelectedItems, so that
            // rewrite is not echoed back onto the items.
            if (_suppressSelectionChanged)
                return;
            // ListView 与 ListBox 的多选会与自行实现的 Ctrl/Shift 防抖冲突，导致同一次点击反复切换选中；反向写回会覆盖 SelectionManager 已设置的 IsSelected
            if (_ignoreListViewSelectionChangedSync)
                return;
            // 反向同步：把 ListView 自身的选择回写到 ItemsSource（填补过去“未同步”导致的状态不一致）
            if (e.RemovedItems != null)
            {
                // Removals are applied before additions, so an item that appears in both lists
                // ends up selected.
                foreach (var removedItem in e.RemovedItems)
                    SetIsSelected(removedItem, false);
            }
            if (e.AddedItems != null)
            {
                foreach (var addedItem in e.AddedItems)
                    SetIsSelected(addedItem, true);
            }
        }
        #endregion

        #region 辅助方法

        /// <summary>
        /// 从预览命中的可视化树向上查找 ListViewItem 的 DataContext
        /// </summary>
        private object GetItemFromContainer(object source)
        {
            // Returns the DataContext of the nearest ListViewItem above the hit element, or null
            // when the element is not inside an item container.
            if (source is DependencyObject depObj)
            {
                var container = FindAncestor<ListViewItem>(depObj);
                if (container != null)
                    return container.DataContext;
            }
            return null;
        }

        /// <summary>
        /// 将预览 MouseDown 的原始源解析为列表项；文本上点击有时 OriginalSource 无法解析到容器，需配合 HitTest 兜底
        /// </summary>
        private object TryGetItemFromMouseButtonArgs(MouseButtonEventArgs e)
        {
            // The fallback hit-tests at the pointer position relative to the ListView and resolves
            // the visual found there the same way.
            var item = GetItemFromContainer(e.OriginalSource);
            if (item != null)
                return item;

            var point = e.GetPosition(listView);
            var hit = VisualTreeHelper.HitTest(listView, point);
            if (hit?.VisualHit is DependencyObject vh)
                return GetItemFromContainer(vh);
            return null;
        }

        /// <summary>
        /// 向上查找指定类型的祖先
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            // Walks the visual tree only and includes the starting element itself. Returns null
            // when no ancestor matches.
            while (current != null)
            {
                if (current is T match)
                    return match;
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// The element counts as its own descendant, because the reference check runs before moving
        /// to the parent.
        /// </summary>
        private static bool IsDescendantOf(DependencyObject child, DependencyObject ancestor)
        {
            while (child != null)
            {
                if (ReferenceEquals(child, ancestor))
                    return true;
                child = VisualTreeHelper.GetParent(child);
            }
            return false;
        }

        /// <summary>
        /// 避免拖拽滚动条时误判为列表空白点击而改 SelectedItems
        /// </summary>
        private static bool IsUnderScrollBar(DependencyObject d)
        {
            // Any ScrollBar ancestor counts, including scroll bars inside item templates.
            while (d != null)
            {
                if (d is System.Windows.Controls.Primitives.ScrollBar)
                    return true;
                d = VisualTreeHelper.GetParent(d);
            }
            return false;
        }

        /// <summary>
        /// 更新选中属性（反射设置IsSelected）
        /// </summary>
        private void UpdateSelectedProperties()
        {
            // The items' IsSelected flags are the input. From them it rebuilds SelectedItems, the
            // ListView's selection, each item's flag, SelectedItem for a single selection, and the
            // manager's last selected item. Example: with items A, B and C, where B and C are
            // flagged, SelectedItems becomes [B, C], the ListView selects B and C, A is written
            // false, SelectedItem is left as is, and C becomes the last selected item unless Shift
            // skipped that.
            EnsureSelectionManagerInitialized();
            if (_selectionManager == null || ItemsSource == null) return;

            // 从数据源（ObservableCollection）获取选中项
            var selectedItemsFromSource = new List<object>();
            // Null entries are skipped here, and again in every later pass.
            foreach (var item in ItemsSource)
            {
                if (item == null) continue;
                var prop = item.GetType().GetProperty("IsSelected");
                if (prop != null && prop.CanRead && prop.GetValue(item) is bool b && b)
                {
                    selectedItemsFromSource.Add(item);
                }
            }

            // Two or more flags are logged with at most the first five non-blank Uuids.
            if (selectedItemsFromSource.Count >= 2)
            {
                var uuids = selectedItemsFromSource
                    .Select(TryGetUuid)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Take(5)
                    .ToList();
                NLogHelper.LogInfo(Base.Log.LogModuleType.Default,
                    $"ReusableProgramList WARNING: selected count >=2 count={selectedItemsFromSource.Count} uuids=[{string.Join(",", uuids)}]");
            }

            // 更新同步选中项集合（ItemsSource变化自动触发，供ViewModel使用）
            SelectedItems.Clear();
            // Filled in ItemsSource order, so the order in which items were clicked is not kept.
            foreach (var item in selectedItemsFromSource)
            {
                SelectedItems.Add(item); // SelectedItems = ItemsSource的选中子集
            }

            // 同步 ListView 控件的多选状态：拆除本次批量 Selected 期间 ListView_SelectionChanged 的反向写回，
            // 否则会把刚在 List 侧正确设置的 IsSelected 篡改成「仅 ListView 认为选中的项」，形成 VM↔视图二次分叉
            _suppressSelectionChanged = true;
            // The try/finally lowers the suppress flag even if the ListView throws while its
            // selection is rewritten.
            try
            {
                listView.SelectedItems.Clear();
                foreach (var item in selectedItemsFromSource)
                {
                    if (item != null)
                    {
                        listView.SelectedItems.Add(item);
                    }
                }
            }
            finally
            {
                _suppressSelectionChanged = false;
            }

            // 同步所有非选中项的IsSelected为false（确保所有项状态一致）
            var selectedSet = new HashSet<object>(selectedItemsFromSource);

            // 取消选中未选中的项
            foreach (var item in ItemsSource.Cast<object>())
            {
                // Writes to every item, including ones whose value does not change. Items without
                // a writable IsSelected are skipped silently.
                if (item != null)
                {
                    SetIsSelected(item, selectedSet.Contains(item));
                }
            }

            // 单选模式：如果只选中一个，更新SelectedItem（兼容ViewModel单选绑定）
            if (selectedItemsFromSource.Count == 1)
            {
                // With zero or two or more selected items, SelectedItem keeps its previous value.
                SelectedItem = selectedItemsFromSource.First();
            }

            // Shift 区间批量选中会改变多个 IsSelected，SelectionManager 内仅首次设置了 lastClicked=锚点；
            // 须把「区间末端」写回管理器，否则树与业务上的选中顺序会与 _lastSelectedItem 不一致
            if (_selectionManager != null && selectedItemsFromSource.Count > 0 && !_skipAnchorUpdate)
            {
                // The last selected item is the last flagged item in source order, which for a
                // Shift range is its lower end in the list.
                _selectionManager.UpdateLastSelectedItem(selectedItemsFromSource.Last());
            }
            // Reset unconditionally, so a skip requested by one Shift click never carries over to
            // the next update.
            _skipAnchorUpdate = false;
        }

        /// <summary>
        /// 反射设置IsSelected属性
        /// </summary>
        private void SetIsSelected(object item, bool isSelected)
        {
            // Does nothing for a null item or when the type has no writable public IsSelected
            // property.
            if (item == null) return;
            var prop = item.GetType().GetProperty("IsSelected");
            if (prop != null && prop.CanWrite)
            {
                prop.SetValue(item, isSelected);
            }
        }

        /// <summary>
        /// 为新项播放动画
        /// </summary>
        public void AddItemWithAnimation(object newItem)
        {
            // Records the new item as the last selected item, scrolls to it and animates its
            // container. Nothing happens without a source or an item.
            if (ItemsSource == null || newItem == null) return;

            EnsureSelectionManagerInitialized();
            _selectionManager?.UpdateLastSelectedItem(newItem);

            // 滚动到新项并播放动画
            listView.ScrollIntoView(newItem);

            // 延迟执行动画（等待ScrollIntoView完成）
            listView.UpdateLayout();
            // UpdateLayout forces the container to be generated right away. If no container exists
            // for the new item, the first item's container (index 0) is animated instead.
            var container = listView.ItemContainerGenerator.ContainerFromItem(newItem) as ListViewItem;
            if (container == null)
            {
                // 尝试从第一个项获取
                container = listView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
            }

            if (container != null)
            {
                // 播放新项动画（高度/宽度/透明度）
                AnimateNewItem(container);
            }
        }

        /// <summary>
        /// 新项动画（从0到实际尺寸）
        /// </summary>
        private void AnimateNewItem(ListViewItem container)
        {
            // The size is captured before it is zeroed. A container that has not been measured yet
            // reports 0, and its size animation then ends at 0.
            double actualHeight = container.ActualHeight;
            double actualWidth = container.ActualWidth;

            // 设置初始状态
            container.Height = 0;
            // These local values are set so the container starts collapsed and transparent until
            // the animations take over.
            container.Width = 0;
            container.Opacity = 0;

            // 动画定义（500ms时长，QuadraticEase缓动）
            var heightAnim = new DoubleAnimation
            {
                From = 0,
                To = actualHeight,
                Duration = TimeSpan.FromSeconds(0.5),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            var widthAnim = new DoubleAnimation
            {
                From = 0,
                To = actualWidth,
                Duration = TimeSpan.FromSeconds(0.5),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            var opacityAnim = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(0.5)
            };

            // 执行动画
            container.BeginAnimation(HeightProperty, heightAnim);
            // With the default FillBehavior the animations hold their end values, which take
            // precedence over the local 0 values set above.
            container.BeginAnimation(WidthProperty, widthAnim);
            container.BeginAnimation(OpacityProperty, opacityAnim);
        }

        /// <summary>
        /// 清空选择
        /// </summary>
        public void ClearSelection()
        {
            // When no manager exists, UpdateSelectedProperties returns early, and only
            // IsMultiSelect is reset.
            _selectionManager?.ClearSelection();
            UpdateSelectedProperties();
            IsMultiSelect = false; // 及时更新依赖属性
        }

        /// <summary>
        /// 全选所有项
        /// </summary>
        public void SelectAll()
        {
            // Same pattern as ClearSelection. IsMultiSelect falls back to false when no manager
            // exists.
            _selectionManager?.SelectAll();
            UpdateSelectedProperties();
            IsMultiSelect = _selectionManager?.IsMultiSelect() ?? false; // 及时更新依赖属性
        }
        #endregion

        /// <summary>
        /// 将非泛型 IList 包装为 IList&lt;object&gt;，直接操作原数据源
        /// </summary>
        private class ListWrapper : IList<object>
        {
            /// <summary>
            /// Every member passes straight through to the wrapped list, so the manager's edits
            /// change the bound collection itself.
            /// </summary>
            private readonly IList _source;

            public ListWrapper(IList source)
            {
                _source = source;
            }

            public object this[int index]
            {
                get => _source[index];
                set => _source[index] = value;
            }

            public int Count => _source.Count;

            public bool IsReadOnly => _source.IsReadOnly;

            public void Add(object item)
            {
                _source.Add(item);
            }

            public void Clear()
            {
                _source.Clear();
            }

            public bool Contains(object item)
            {
                return _source.Contains(item);
            }

            public void CopyTo(object[] array, int arrayIndex)
            {
                _source.CopyTo(array, arrayIndex);
            }

            public IEnumerator<object> GetEnumerator()
            {
                // Casts each element to object so the non-generic list can be enumerated as
                // IEnumerable<object>.
                return _source.Cast<object>().GetEnumerator();
            }

            public int IndexOf(object item)
            {
                return _source.IndexOf(item);
            }

            public void Insert(int index, object item)
            {
                _source.Insert(index, item);
            }

            public bool Remove(object item)
            {
                // The non-generic IList.Remove returns nothing, so Contains is checked first to
                // produce the bool result.
                if (_source.Contains(item))
                {
                    _source.Remove(item);
                    return true;
                }
                return false;
            }

            public void RemoveAt(int index)
            {
                _source.RemoveAt(index);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return _source.GetEnumerator();
            }
        }
    }
}
