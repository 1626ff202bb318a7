/*
 * Adds to a ComboBox an extra top entry, the template's PART_TopItemsControl item, which stands
 * for the value in Tag rather than for one of Items. Clicking that entry clears SelectedItem, puts
 * Tag's text into Text, marks the entry selected, sets IsTopItemSelected and raises
 * TopItemSelected, with _isInternalUpdate suppressing the reactions to these writes. Outside that
 * click, changes to Tag, Text or the selection run UpdateSelectionState. It decides from Tag, Text
 * and SelectedItem whether the top entry counts as selected. Tag and Text changes are observed
 * through value-change subscriptions.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Common.Component.Controls
{
    // 自定义 ComboBox 类，继承自 ComboBox
    public class TopItemComboBox : ComboBox
    {

        private ComboBoxItem _topItem;
        /// <summary>
        /// True only inside the top-entry click handler. While it is set, the Tag, Text and
        /// selection handlers do nothing.
        /// </summary>
        private bool _isInternalUpdate = false;


        /// <summary>
        /// 标记是否选中顶部选项的依赖属性
        /// </summary>
        public static readonly DependencyProperty IsTopItemSelectedProperty =
            DependencyProperty.Register(
                nameof(IsTopItemSelected),
                typeof(bool),
                typeof(TopItemComboBox),
                new PropertyMetadata(false)
            );

        /// <summary>
        /// 表示当前是否选中顶部选项
        /// </summary>
        public bool IsTopItemSelected
        {
            get => (bool)GetValue(IsTopItemSelectedProperty);
            set => SetValue(IsTopItemSelectedProperty, value);
        }

        /// <summary>
        /// 选择顶部选项时触发的事件
        /// </summary>
        public event EventHandler TopItemSelected;

        static TopItemComboBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TopItemComboBox), new FrameworkPropertyMetadata(typeof(TopItemComboBox)));
        }

        // 构造函数
        public TopItemComboBox()
        {
            // The value-change subscriptions hold this instance. They are added on load and
            // removed on unload.
            Loaded += OnLoadedSubscribe;
            Unloaded += OnUnloadedUnsubscribe;
        }

        private void OnLoadedSubscribe(object sender, RoutedEventArgs e)
        {
            // Removing first means a second Loaded with no Unloaded in between still leaves one
            // handler per property.
            OnUnloadedUnsubscribe(sender, e);
            DependencyPropertyDescriptor.FromProperty(TagProperty, typeof(TopItemComboBox)).AddValueChanged(this, OnTagChanged);
            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(TopItemComboBox)).AddValueChanged(this, OnTextChanged);
        }

        private void OnUnloadedUnsubscribe(object sender, RoutedEventArgs e)
        {
            DependencyPropertyDescriptor.FromProperty(TagProperty, typeof(TopItemComboBox)).RemoveValueChanged(this, OnTagChanged);
            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(TopItemComboBox)).RemoveValueChanged(this, OnTextChanged);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Null when the template lacks this part or it is not a ComboBoxItem. Clicks are then
            // not hooked, and UpdateSelectionState returns at once.
            _topItem = GetTemplateChild("PART_TopItemsControl") as ComboBoxItem;
            if (_topItem != null)
            {
                _topItem.PreviewMouseLeftButtonDown += TopItem_PreviewMouseLeftButtonDown;
            }
        }

        private void TopItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no Tag, the click is left to normal handling.
            if (_topItem != null && Tag != null)
            {
                _isInternalUpdate = true;
                try
                {
                    SelectedItem = null; // 取消当前选中项
                    SetCurrentValue(TextProperty, Tag.ToString()); // 设置文本为 Tag 的值
                    _topItem.IsSelected = true; // 选中顶部自定义项
                    IsTopItemSelected = true; // 标记为选中顶部项
                }
                finally
                {
                    _isInternalUpdate = false;
                }

                // 触发事件通知外部
                TopItemSelected?.Invoke(this, EventArgs.Empty);

                IsDropDownOpen = false; // 关闭下拉框
                e.Handled = true; // 防止事件冒泡
            }
        }

        private void OnTagChanged(object sender, EventArgs e)
        {
            if (!_isInternalUpdate)
            {
                UpdateSelectionState(); // 手动赋值时执行一次
            }
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            if (!_isInternalUpdate)
            {
                UpdateSelectionState();
            }
        }

        // 重写 OnSelectionChanged 方法，当选中项从顶部自定义项变为其他项时，重置文本为下拉列表选项
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!_isInternalUpdate)
            {
                // Picking a real list item that is not equal to Tag ends the top-entry state and
                // shows that item's ToString in Text.
                if (SelectedItem != null && Items.Contains(SelectedItem) && !SelectedItem.Equals(Tag))
                {
                    IsTopItemSelected = false;
                    SetCurrentValue(TextProperty, SelectedItem.ToString());
                    if (_topItem != null)
                    {
                        _topItem.IsSelected = false;
                    }
                }
                UpdateSelectionState();
            }
        }

        private void UpdateSelectionState()
        {
            if (_topItem == null)
            {
                return;
            }

            // 检查是否有真实的选中项（选中项存在于下拉列表中）
            bool hasSelectedItem = SelectedItem != null && Items.Contains(SelectedItem);

            // For example, with Tag "All", a Text of "All" selects the top entry even with no
            // SelectedItem. A SelectedItem that is not in Items also counts.
            bool isTopItemSelected = Tag != null && (string.Equals(Text, Tag.ToString(), StringComparison.Ordinal)
                                    || Equals(SelectedItem, Tag)
                                    || (SelectedItem != null && !hasSelectedItem));
            _topItem.IsSelected = isTopItemSelected;

            // 如果是Tag内容选中状态，显示Tag文本
            if (_topItem.IsSelected && Tag != null)
            {
                SetCurrentValue(TextProperty, Tag.ToString());
            }

            // IsTopItemSelected is only updated when this method gets past the null check on the
            // top entry.
            IsTopItemSelected = _topItem.IsSelected;
        }
    }
}
