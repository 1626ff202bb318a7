/*
 * Extends the WPF ComboBox with label-style dependency properties (description text, width and
 * brush, a visibility flag and an error flag) and an optional type-to-filter mode. When
 * IsSearchEnable is set to true, the control becomes editable and hooks its key-up,
 * selection-changed and drop-down-closed handlers. The first of these handlers to run while
 * ItemsSource holds items copies them into the private DataSoruce snapshot, which from then on is
 * treated as the full item set. Each key release refills the list behind the ItemsSource binding
 * with copies of the snapshot items whose display text contains the typed text. Closing the
 * drop-down puts the full snapshot back and reselects the matching item. The list is reached
 * through the ItemsSource binding and changed in place, so filtering needs ItemsSource bound to a
 * property that returns an IList.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Brireria.UI.Common.Component.Controls
{
    public class ComboBoxControl : System.Windows.Controls.ComboBox
    {
        public Visibility MajorVisibility
        {
            get { return (Visibility)GetValue(MajorVisbilityProp); }
            set { SetValue(MajorVisbilityProp, value); }
        }

        public Brush DescForeground
        {
            get { return (Brush)GetValue(DescForegroundProp); }
            set { SetValue(DescForegroundProp, value); }
        }

        public string Desc
        {
            get { return (string)GetValue(DescProp); }
            set { SetValue(DescProp, value); }
        }

        public GridLength DescWidth
        {
            get { return (GridLength)GetValue(DescWidthProp); }
            set { SetValue(DescWidthProp, value); }
        }

        /// <summary>
        /// Set to true only around the list clear in OnSearchKeyUp, so the selection change caused
        /// by emptying the list makes NovaComboBox_SelectionChanged return at once.
        /// </summary>
        public bool FlagSelectChangedDealed { get; set; }

        /// <summary>
        /// The handlers are attached only in this setter. A binding or style writes
        /// IsSearchEnableProperty through SetValue directly, so setting it that way never wires up
        /// search. Setting false leaves any earlier wiring and the IsEditable change in place.
        /// </summary>
        public bool IsSearchEnable
        {
            get
            {
                return (bool)GetValue(IsSearchEnableProperty);
            }
            set
            {
                if (value)
                {
                    // WPF's built-in TextSearch would auto-complete the typed text to the first
                    // matching item, which would fight the filter done in OnSearchKeyUp.
                    IsTextSearchEnabled = false;
                    IsEditable = true;//设置为可编辑状态
                    KeyUp += OnSearchKeyUp;
                    SelectionChanged += NovaComboBox_SelectionChanged;
                    DropDownClosed += OnDropDownClosed;
                }
                SetValue(IsSearchEnableProperty, value);
            }
        }
        /// <summary>
        /// 验证失败状态
        /// </summary>
        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        /// <summary>
        /// Runs only when a selection change happens with the drop-down closed and no list clear is
        /// in progress. It takes the snapshot if none exists yet, then reads the live bound list.
        /// It stops early when there is no binding, no snapshot or no list.
        /// </summary>
        private void NovaComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender as ComboBoxControl).IsDropDownOpen)
            {
                if (FlagSelectChangedDealed)
                {
                    return;
                }

                ComboBoxControl comboBox = sender as ComboBoxControl;
                // The snapshot is taken only when DataSoruce is empty, so a later ItemsSource
                // replacement is not picked up while the snapshot still holds items.
                if (comboBox.ItemsSource != null && DataSoruce.Count == 0)
                {
                    foreach (var item in comboBox.ItemsSource)
                    {
                        DataSoruce.Add(item);
                    }
                }
                // ItemsSource is read through its binding; with no binding, bindingExpression is
                // null and the handler returns.
                BindingExpression bindingExpression = comboBox.GetBindingExpression(ItemsControl.ItemsSourceProperty);
                IList list = (IList)bindingExpression?.ResolvedSource.GetType().GetProperty(bindingExpression.ResolvedSourcePropertyName)?.GetValue(bindingExpression?.ResolvedSource);
                if (DataSoruce == null || DataSoruce.Count <= 0 || list == null)
                {
                    return;
                }
                // Equal counts are taken to mean the bound list is not currently filtered.
                if (list.Count == DataSoruce.Count)
                {
                    System.Collections.ObjectModel.ObservableCollection<object> ResultOB = new System.Collections.ObjectModel.ObservableCollection<object>();
                    string property = DisplayMemberPath;
                    PropertyInfo[] propertyInfo = DataSoruce[0].GetType().GetProperties();
                    PropertyInfo displayProperty = DataSoruce[0].GetType().GetProperty(property);
                    if (string.IsNullOrEmpty(property))
                    {
                        foreach (dynamic naVar in DataSoruce)
                        {
                            if (naVar != null && naVar.ToString().Contains(Text))
                            {
                                object dst = Activator.CreateInstance(naVar.GetType());
                                foreach (PropertyInfo propertyInfo_item in propertyInfo)
                                {
                                    if (propertyInfo_item.CanWrite)
                                    {
                                        propertyInfo_item.SetValue(dst, propertyInfo_item.GetValue(naVar));
                                    }
                                }
                                if (dst != null)
                                {
                                    ResultOB.Add(dst);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (dynamic naVar in DataSoruce)
                        {
                            if (displayProperty == null)
                            {
                                continue;
                            }
                            dynamic tempObject = displayProperty?.GetValue(naVar);
                            if (tempObject != null && tempObject.ToString().ToUpper().Contains(Text.ToUpper(), StringComparison.OrdinalIgnoreCase))
                            {
                                dynamic dst = Activator.CreateInstance(naVar.GetType());
                                foreach (dynamic propertyInfo_item in propertyInfo)
                                {
                                    if (propertyInfo_item.CanWrite)
                                    {
                                        propertyInfo_item.SetValue(dst, propertyInfo_item.GetValue(naVar));
                                    }
                                }
                                if (dst != null)
                                {
                                    ResultOB.Add(dst);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the unfiltered items after a search. The selection and text are captured before
        /// the bound list is touched, because clearing that list can reset both.
        /// </summary>
        private void OnDropDownClosed(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            if (!comboBox.IsDropDownOpen)
            {
                // 获取当前选中的项
                object selectedItem = comboBox.SelectedItem;
                string selectText = comboBox.Text;
                BindingExpression bindingExpression = ((FrameworkElement)comboBox).GetBindingExpression(ItemsControl.ItemsSourceProperty);
                PropertyInfo propertyInfo = bindingExpression?.ResolvedSource.GetType().GetProperty(bindingExpression.ResolvedSourcePropertyName);
                // Same lazy snapshot as in the key handler, so the drop-down can be closed before
                // any key was pressed.
                if (comboBox.ItemsSource != null && DataSoruce.Count == 0)
                {
                    foreach (var item in comboBox.ItemsSource)
                    {
                        DataSoruce.Add(item);
                    }
                }
                if (DataSoruce == null || DataSoruce.Count <= 0)
                {
                    return;
                }
                //绑定的属性
                string bindProperty = DisplayMemberPath;
                // When DisplayMemberPath names no property of the first item's type, bindPro is
                // null. Every interpolated comparison below then sees two empty strings, so the
                // first item checked counts as a match.
                var bindPro = DataSoruce[0].GetType().GetProperty(bindProperty);
                //获取当前的itemsSource
                IList currentList = (IList)propertyInfo?.GetValue(bindingExpression?.ResolvedSource);
                // A null list means no usable binding. A list as long as the snapshot is treated
                // as unfiltered, so nothing is swapped and the user's selection stays as it is.
                if (currentList == null || (DataSoruce.Count > 0 && currentList.Count == DataSoruce.Count))
                {
                    return;
                }
                // Because the equal-count case returned above, this block always runs here. It
                // resolves which filtered item the user ended on, matching on display text and
                // ignoring case, since the filtered items are copies and not the snapshot objects.
                if (currentList.Count != DataSoruce.Count)
                {
                    //先从 dynamic 类型获取属相值,判断是否与使用ItemsSource数量一致
                    //如果不一致则表示 属性中有搜索动作过了
                    //则重新判断之前选择的是否存
                    //如果存在则选择
                    //如果不存在则单选中第一个
                    bool selected = false;
                    for (int i = 0; i < currentList.Count; i++)
                    {
                        object value = currentList[i];
                        if (selectedItem != null)
                        {
                            if (string.Compare($"{bindPro?.GetValue(value)}", $"{bindPro?.GetValue(selectedItem)}", true) != 0)
                            {
                                continue;
                            }
                            selectedItem = value;
                            selected = true;
                            break;
                        }
                        else
                        {
                            if (string.Compare($"{bindPro?.GetValue(value)}", $"{selectText}", true) != 0)
                            {
                                continue;
                            }
                            selectedItem = value;
                            selected = true;
                            break;
                        }
                    }
                    //如果是更新数据后的第一次选择则不选中直接使用第一个数据
                    if (!selected)
                    {
                        if (currentList.Count > 0)
                        {
                            selectedItem = currentList[0];
                        }
                    }
                }
                //进行数据交换
                currentList.Clear();
                for (int i = 0; i < DataSoruce.Count; i++)
                {
                    var item = DataSoruce[i];
                    currentList.Add(item);
                    // The first snapshot item matching the selection is selected; every snapshot
                    // item is still added back.
                    if (selectedItem != null && string.Compare($"{bindPro?.GetValue(item)}", $"{bindPro?.GetValue(selectedItem)}", true) == 0)
                    {
                        // Setting SelectedItem (not the local selectedItem) makes the control
                        // select the snapshot item. Nulling the local then stops any later item
                        // with the same display text from taking the selection.
                        SelectedItem = item;
                        selectedItem = null;
                    }
                }
            }
        }

        /// <summary>
        /// Full item set captured from ItemsSource the first time a handler runs with items. The
        /// filtering methods read from it and rebuild the bound list from it, and the control never
        /// clears it.
        /// </summary>
        private readonly ObservableCollection<object> DataSoruce = new ObservableCollection<object>();

        static ComboBoxControl()
        {
            // Makes WPF look up the theme style keyed by this type instead of the base ComboBox
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBoxControl), new FrameworkPropertyMetadata(typeof(ComboBoxControl)));
        }

        /// <summary>
        /// Defaults to false, so search stays off unless the CLR setter is used.
        /// </summary>
        public static readonly DependencyProperty IsSearchEnableProperty =
            DependencyProperty.Register(
                "IsSearchEnableProperty", typeof(bool), typeof(ComboBoxControl));

        /// <summary>
        /// Defaults to GridLength.Auto, so the description column sizes to its content unless set.
        /// </summary>
        public static readonly DependencyProperty DescWidthProp =
            DependencyProperty.Register(
                "DescWidth",
                typeof(GridLength), typeof(ComboBoxControl),
                    new PropertyMetadata(GridLength.Auto));

        public static readonly DependencyProperty DescProp =
            DependencyProperty.Register(
                "Desc",
                typeof(string),
                typeof(ComboBoxControl),
                    new FrameworkPropertyMetadata(new PropertyChangedCallback((s, e) =>
                    {
                    })));

        /// <summary>
        /// Defaults to Collapsed, so whatever the template binds to MajorVisibility is hidden
        /// unless turned on.
        /// </summary>
        public static readonly DependencyProperty MajorVisbilityProp =
           DependencyProperty.Register(
               "MajorVisibility",
               typeof(Visibility),
               typeof(ComboBoxControl),
                   new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// No default is registered, so DescForeground is null until set.
        /// </summary>
        public static readonly DependencyProperty DescForegroundProp =
            DependencyProperty.Register(
                "DescForeground",
                typeof(Brush), typeof(ComboBoxControl));
        /// <summary>
        /// 是否为错误状态
        /// </summary>
        public static readonly DependencyProperty IsErrorProperty =
           DependencyProperty.Register(
               "IsError",
               typeof(bool), typeof(ComboBoxControl));

        /// <summary>
        /// Rebuilds the bound collection from the snapshot on every key release except Enter, Tab,
        /// Escape, and Down while the drop-down is open, then opens the drop-down.
        /// </summary>
        void OnSearchKeyUp(object s, KeyEventArgs e)
        {
            // Enter, Tab and Escape are commit and dismiss keys. Down with the list open is
            // navigation among the shown items. Filtering on these keys would rebuild the list
            // under the user's selection.
            if (e.Key == Key.Enter || e.Key == Key.Tab || e.Key == Key.Escape || (e.Key == Key.Down && IsDropDownOpen))
            {
                return;
            }
            ComboBoxControl comboBox = s as ComboBoxControl;

            if (comboBox.ItemsSource != null && DataSoruce.Count == 0)
            {
                foreach (var item in comboBox.ItemsSource)
                {
                    DataSoruce.Add(item);
                }
            }

            // Matches are new instances of each item's runtime type, built with its parameterless
            // constructor. The writable properties listed for the first item's type are copied
            // into them, so the bound list never holds the snapshot objects while filtered.
            ObservableCollection<object> ResultOB = new System.Collections.ObjectModel.ObservableCollection<object>();
            //绑定的属性
            string property = DisplayMemberPath;
            if (DataSoruce == null || DataSoruce.Count <= 0)
            {
                return;
            }
            PropertyInfo[] propertyInfo = DataSoruce[0].GetType().GetProperties();
            PropertyInfo displayProperty = DataSoruce[0].GetType().GetProperty(property);
            // With no DisplayMemberPath, an item matches when its ToString() contains Text, a
            // case-sensitive ordinal test. With a path, the display value is compared ignoring
            // case. For example, with Text "ab", the display values "Abc" and "xyz" give one
            // match, a copy of the "Abc" item.
            if (string.IsNullOrEmpty(property))
            {
                foreach (dynamic naVar in DataSoruce)
                {
                    if (naVar != null && naVar.ToString().Contains(Text))
                    {
                        object dst = Activator.CreateInstance(naVar.GetType());
                        foreach (PropertyInfo item in propertyInfo)
                        {
                            if (item.CanWrite)
                            {
                                item.SetValue(dst, item.GetValue(naVar));
                            }
                        }

                        if (dst != null)
                        {
                            ResultOB.Add(dst);
                        }
                    }
                }
            }
            else
            {
                foreach (dynamic naVar in DataSoruce)
                {
                    // displayProperty comes from the first item's type. If DisplayMemberPath does
                    // not name a property of that type, it is null and every item is skipped, as is
                    // any item not of that type.
                    if (displayProperty == null || !displayProperty.ReflectedType.IsInstanceOfType((object)naVar))
                    {
                        continue;
                    }
                    dynamic tempObject = displayProperty.GetValue(naVar);
                    if (tempObject != null && tempObject.ToString().ToUpper().Contains(Text.ToUpper(), StringComparison.OrdinalIgnoreCase))
                    {
                        dynamic dst = Activator.CreateInstance(naVar.GetType());
                        foreach (PropertyInfo item in propertyInfo)
                        {
                            if (item.CanWrite)
                            {
                                item.SetValue(dst, item.GetValue(naVar));
                            }
                        }

                        if (dst != null)
                        {
                            ResultOB.Add(dst);
                        }
                    }
                }
            }
            // The target list is the value of the source property behind the ItemsSource binding.
            // Without that binding there is nowhere to write, so the filtered results are dropped.
            BindingExpression bindingExpression = comboBox?.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            var sourceProperty = bindingExpression?.ResolvedSource.GetType().GetProperty(bindingExpression?.ResolvedSourcePropertyName);
            if (sourceProperty == null)
            {
                return;
            }
            //获取当前的itemsSource
            IList currentList = (IList)sourceProperty.GetValue(bindingExpression?.ResolvedSource);
            // The typed text is saved before clearing, because removing the items can blank the
            // editable text.
            string InsertText = comboBox.Text;
            FlagSelectChangedDealed = true;

            currentList?.Clear();
            FlagSelectChangedDealed = false;
            //强制修改恢复值

            if (!string.IsNullOrWhiteSpace(InsertText) && string.IsNullOrWhiteSpace(comboBox.Text))
            {
                comboBox.Text = InsertText;
                TextBox textBox = (TextBox)Template.FindName("PART_EditableTextBox", this);
                textBox.SelectionStart = textBox.Text.Length;
            }
            // Typed text with no matches leaves the list empty. The full snapshot is shown only
            // when nothing matched and the text is empty, for example when every display value is
            // null.
            var shownItems = ResultOB.Count > 0 || !string.IsNullOrEmpty(comboBox.Text) ? ResultOB : DataSoruce;
            foreach (var item in shownItems)
            {
                currentList?.Add(item);
            }
            // Down with the list closed both refreshes the filter and preselects the first shown
            // item.
            if (e.Key == Key.Down && currentList != null && currentList.Count > 0)
            {
                comboBox.SetValue(ComboBox.SelectedItemProperty, currentList[0]);
            }
            IsDropDownOpen = true;
        }

    }
}
