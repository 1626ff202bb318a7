/*
 * Code-behind for a WPF pagination control that shows up to five page buttons, two ellipsis
 * markers, previous/next buttons, a total-count label and a page-size ComboBox. CurrentPage,
 * TotalCount and PageSize are dependency properties, and TotalPages is derived from the last two.
 * A change to TotalCount or PageSize recomputes TotalPages, re-clamps CurrentPage and redraws
 * everything, while user clicks set CurrentPage or PageSize and then run the bound commands. Two
 * flags mark a refresh in progress so that the Checked, Unchecked and SelectionChanged events
 * raised by that refresh are ignored instead of feeding back into the properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WPF.UI.Toolkit.Controls.Buttons;
using WPF.UI.Toolkit.Controls.CheckBoxes;

namespace WPF.UI.Toolkit.Controls.Paginations
{
    public partial class Pagination
    {
        #region 依赖属性
        /// <summary>
        /// Defaults to 1 and is clamped by CoerceCurrentPage; a change redraws the buttons unless a
        /// refresh is already running.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register(
                nameof(CurrentPage),
                typeof(int),
                typeof(Pagination),
                new PropertyMetadata(1, OnCurrentPageChanged, CoerceCurrentPage));

        /// <summary>
        /// TotalCount and PageSize share one change callback, because both feed the TotalPages
        /// calculation.
        /// </summary>
        public static readonly DependencyProperty TotalCountProperty =
            DependencyProperty.Register(
                nameof(TotalCount),
                typeof(int),
                typeof(Pagination),
                new PropertyMetadata(0, OnTotalCountOrPageSizeChanged));

        /// <summary>
        /// Coerced to at least 1, so setting 0 or a negative value gives PageSize 1.
        /// </summary>
        public static readonly DependencyProperty PageSizeProperty =
            DependencyProperty.Register(
                nameof(PageSize),
                typeof(int),
                typeof(Pagination),
                new PropertyMetadata(10, OnTotalCountOrPageSizeChanged, CoercePageSize));

        /// <summary>
        /// Written only through this key, from UpdateTotalPages; everything else reads the public
        /// TotalPagesProperty.
        /// </summary>
        public static readonly DependencyPropertyKey TotalPagesPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(TotalPages),
                typeof(int),
                typeof(Pagination),
                new PropertyMetadata(0));

        public static readonly DependencyProperty TotalPagesProperty = TotalPagesPropertyKey.DependencyProperty;

        public static readonly DependencyProperty PageChangedCommandProperty =
            DependencyProperty.Register(nameof(PageChangedCommand), typeof(System.Windows.Input.ICommand), typeof(Pagination));

        public static readonly DependencyProperty PageSizeChangedCommandProperty =
            DependencyProperty.Register(nameof(PageSizeChangedCommand), typeof(System.Windows.Input.ICommand), typeof(Pagination));

        /// <summary>
        /// Passed to string.Format with TotalCount as argument {0}; a change rewrites the label at
        /// once.
        /// </summary>
        public static readonly DependencyProperty TotalCountFormatProperty =
            DependencyProperty.Register(
                nameof(TotalCountFormat),
                typeof(string),
                typeof(Pagination),
                new PropertyMetadata("共{0}条记录", OnTotalCountFormatChanged));

        /// <summary>
        /// Passed into every PageSizeOption; a change rebuilds the whole option list.
        /// </summary>
        public static readonly DependencyProperty PageSizeFormatProperty =
            DependencyProperty.Register(
                nameof(PageSizeFormat),
                typeof(string),
                typeof(Pagination),
                new PropertyMetadata("{0}条/页", OnPageSizeFormatChanged));
        #endregion

        #region 字段
        /// <summary>
        /// True while UpdatePaginationUI sets button states, so the Checked and Unchecked handlers
        /// and the CurrentPage callback skip the events that this refresh raises.
        /// </summary>
        private bool _isUpdatingPage;
        /// <summary>
        /// True while the code itself changes PageSize or the ComboBox selection, so
        /// SelectionChanged and the ComboBox sync don't trigger each other.
        /// </summary>
        private bool _isUpdatingPageSize;
        #endregion

        #region 属性
        /// <summary>
        /// Item source for the page-size ComboBox; the values 10, 20 and 30 are repeated in
        /// RebuildPageSizeOptions and must be kept the same in both places.
        /// </summary>
        public ObservableCollection<PageSizeOption> PageSizeOptions { get; private set; }

        public int CurrentPage
        {
            get => (int)GetValue(CurrentPageProperty);
            set => SetValue(CurrentPageProperty, value);
        }

        public int TotalCount
        {
            get => (int)GetValue(TotalCountProperty);
            set => SetValue(TotalCountProperty, value);
        }

        public int PageSize
        {
            get => (int)GetValue(PageSizeProperty);
            set => SetValue(PageSizeProperty, value);
        }

        public int TotalPages
        {
            get => (int)GetValue(TotalPagesProperty);
            private set => SetValue(TotalPagesPropertyKey, value);
        }

        public System.Windows.Input.ICommand PageChangedCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(PageChangedCommandProperty);
            set => SetValue(PageChangedCommandProperty, value);
        }

        public System.Windows.Input.ICommand PageSizeChangedCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(PageSizeChangedCommandProperty);
            set => SetValue(PageSizeChangedCommandProperty, value);
        }

        public string TotalCountFormat
        {
            get => (string)GetValue(TotalCountFormatProperty);
            set => SetValue(TotalCountFormatProperty, value);
        }

        public string PageSizeFormat
        {
            get => (string)GetValue(PageSizeFormatProperty);
            set => SetValue(PageSizeFormatProperty, value);
        }
        #endregion

        #region 构造函数
        public Pagination()
        {
            InitializeComponent();
            
            // Built after InitializeComponent, using whatever PageSizeFormat holds at that moment.
            PageSizeOptions = new ObservableCollection<PageSizeOption>
            {
                new PageSizeOption(10, PageSizeFormat),
                new PageSizeOption(20, PageSizeFormat),
                new PageSizeOption(30, PageSizeFormat)
            };
            
            // The first full refresh runs on Loaded, once the named elements and any values set
            // from outside are in place.
            this.Loaded += Pagination_Loaded;
        }
        #endregion
        #region 属性回调
        /// <summary>
        /// CurrentPage 值校正：确保 >= 1，且 <= TotalPages（如果 TotalPages > 0）
        /// </summary>
        private static object CoerceCurrentPage(DependencyObject d, object baseValue)
        {
            var pagination = (Pagination)d;
            int value = (int)baseValue;

            if (value < 1)
                return 1;

            // An upper limit applies only when pages exist. For example, with TotalPages 10, a
            // value of 12 becomes 10 and a value of 0 becomes 1; with TotalPages 0, only the lower
            // bound of 1 applies.
            if (pagination.TotalPages > 0 && value > pagination.TotalPages)
                return pagination.TotalPages;

            return value;
        }

        /// <summary>
        /// CurrentPage 变化回调：更新分页按钮状态
        /// </summary>
        private static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pagination = (Pagination)d;
            // Assignments made from the click handlers do pass through here and redraw the
            // buttons, which is how the checked state follows the new page.
            if (!pagination._isUpdatingPage)
            {
                pagination.UpdatePaginationUI();
            }
        }

        /// <summary>
        /// CoercePageSize 方法中：
        /// 确保 PageSize 至少为 1（防止 0 或负数）
        /// </summary>
        private static object CoercePageSize(DependencyObject d, object baseValue)
        {
            int value = (int)baseValue;
            return value < 1 ? 1 : value;
        }

        private static void OnTotalCountOrPageSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pagination = (Pagination)d;

            // Order matters: TotalPages must be updated before CurrentPage is re-coerced, because
            // the coercion reads it. CoerceValue starts again from the last value set locally, so
            // a page clamped earlier can come back once TotalPages grows.
            pagination.UpdateTotalPages();
            pagination.CoerceValue(CurrentPageProperty);
            pagination.UpdatePaginationUI();
            pagination.UpdateTotalCountText();

            // Only outside PageSize changes move the ComboBox; a change that came from the
            // ComboBox itself has the flag set and is skipped.
            if (e.Property == PageSizeProperty && !pagination._isUpdatingPageSize)
            {
                pagination.SyncComboBoxSelection();
            }
        }
        private static void OnTotalCountFormatChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var pagination = (Pagination)d;
            pagination.UpdateTotalCountText();
        }
        private static void OnPageSizeFormatChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var pagination = (Pagination)d;
            // Changing the format doesn't change the option values, only their display text.
            pagination.RebuildPageSizeOptions();
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 计算 TotalPages
        /// </summary>
        private void UpdateTotalPages()
        {
            // Integer ceiling division. For example, TotalCount 95 with PageSize 10 gives (95 + 9)
            // / 10 = 10 pages, and TotalCount 0 gives 0 pages.
            if (PageSize <= 0)
            {
                TotalPages = 0;
                return;
            }

            // 向上取整
            TotalPages = (TotalCount + PageSize - 1) / PageSize;
        }
        private List<IconCheckBox> GetPageButtons()
        {
            // The order of this list decides which button shows which entry of
            // CalculateVisiblePages.
            return new List<IconCheckBox>
            {
                PageButton1,
                PageButton2,
                PageButton3,
                PageButton4,
                PageButton5
            };
        }
        private void UpdateTotalCountText()
        {
            if (TotalCountTextBlock == null)
                return;

            // The format needs a {0} placeholder, for example "共{0}条记录" with 42 gives "共42条记录"; a
            // placeholder index above 0 would make string.Format throw FormatException.
            string text = string.Format(TotalCountFormat, TotalCount);
            TotalCountTextBlock.Text = text;
        }
        /// <summary>
        /// 更新分页UI
        /// </summary>
        private void UpdatePaginationUI()
        {
            // The null checks let these refresh methods run safely before the named XAML elements
            // are connected.
            if (PageButton1 == null)
            {
                return;
            }
            
            // Setting IsChecked below raises the button events; the flag makes those handlers
            // return early, and finally clears it even if a step throws.
            _isUpdatingPage = true;
            try
            {
                // 更新页码按钮状态
                UpdatePageButtons();

                // 更新省略号显示
                UpdateEllipsisVisibility();

                // 更新导航按钮状态
                UpdateNavigationButtons();
            }
            finally
            {
                _isUpdatingPage = false;
            }
        }

        /// <summary>
        /// 更新页码按钮
        /// </summary>
        private void UpdatePageButtons()
        {
            // Always exactly five buttons; any button beyond the length of the visible-page list
            // is collapsed and unchecked.
            List<IconCheckBox> pageButtons = GetPageButtons();

            // 没有页时隐藏所有按钮
            if (TotalPages == 0)
            {
                foreach (var btn in pageButtons)
                {
                    btn.Visibility = Visibility.Collapsed;
                    btn.IsChecked = false;
                }
                return;
            }

            // 计算可见页码
            var visiblePages = CalculateVisiblePages();

            for (int i = 0; i < pageButtons.Count; i++)
            {
                if (i < visiblePages.Count)
                {
                    var btn = pageButtons[i];
                    btn.Visibility = Visibility.Visible;
                    btn.Info = visiblePages[i].ToString();
                    // Exactly one visible button ends up checked, the one whose number equals
                    // CurrentPage.
                    btn.IsChecked = (visiblePages[i] == CurrentPage);
                }
                else
                {
                    var btn = pageButtons[i];
                    btn.Visibility = Visibility.Collapsed;
                    btn.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// 计算需要显示的页码列表
        /// </summary>
        private List<int> CalculateVisiblePages()
        {
            var pages = new List<int>();

            // Above five pages the list always has five entries: first page, three neighbours,
            // last page. With 10 pages, current 2 gives 1,2,3,4,10; current 9 gives 1,7,8,9,10;
            // current 5 gives 1,4,5,6,10.
            if (TotalPages <= 5)
            {
                // 总页数不超过5页，直接显示所有页
                for (int i = 1; i <= TotalPages; i++)
                {
                    pages.Add(i);
                }
            }
            else if (CurrentPage <= 3)
            {
                // 当前页在前3页，显示 [1, 2, 3, 4, ..., total]
                pages.AddRange(new[] { 1, 2, 3, 4, TotalPages });
            }
            else if (CurrentPage >= TotalPages - 2)
            {
                // 当前页在最后3页，显示 [1, ..., total-3, total-2, total-1, total]
                pages.AddRange(new[] { 1, TotalPages - 3, TotalPages - 2, TotalPages - 1, TotalPages });
            }
            else
            {
                // 当前页在中间，显示 [1, ..., current-1, current, current+1, ..., total]
                pages.AddRange(new[] { 1, CurrentPage - 1, CurrentPage, CurrentPage + 1, TotalPages });
            }

            return pages;
        }

        /// <summary>
        /// 更新省略号显示
        /// </summary>
        private void UpdateEllipsisVisibility()
        {
            if (LeftEllipsis == null || RightEllipsis == null)
                return;
            
            // These branches use the same conditions as CalculateVisiblePages, so an ellipsis
            // appears exactly where the page numbers jump; change both together.
            if (TotalPages <= 5)
            {
                LeftEllipsis.Visibility = Visibility.Collapsed;
                RightEllipsis.Visibility = Visibility.Collapsed;
            }
            else if (CurrentPage <= 3)
            {
                LeftEllipsis.Visibility = Visibility.Collapsed;
                RightEllipsis.Visibility = Visibility.Visible;
            }
            else if (CurrentPage >= TotalPages - 2)
            {
                LeftEllipsis.Visibility = Visibility.Visible;
                RightEllipsis.Visibility = Visibility.Collapsed;
            }
            else
            {
                LeftEllipsis.Visibility = Visibility.Visible;
                RightEllipsis.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 更新导航按钮状态
        /// </summary>
        private void UpdateNavigationButtons()
        {
            if (PrevButton == null || NextButton == null)
                return;
            
            // With TotalPages 0, CurrentPage stays 1, so both buttons are disabled.
            PrevButton.IsEnabled = CurrentPage > 1;
            NextButton.IsEnabled = CurrentPage < TotalPages;
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// 页码按钮被选中事件 - 实现单选逻辑
        /// </summary>
        private void PageButton_Checked(object sender, RoutedEventArgs e)
        {
            // Skips the events raised by UpdatePaginationUI itself; only real clicks get past this
            // check.
            if (_isUpdatingPage)
                return;

            var btn = sender as IconCheckBox;
            if (btn == null) return;
            
            // 首先，取消所有其他按钮的选中状态
            foreach (var button in GetPageButtons())
            {
                // Unchecking the other buttons by hand makes this group of check boxes behave like
                // radio buttons.
                if (button != btn && button.IsChecked == true)
                {
                    button.IsChecked = false;
                }
            }

            // 获取页码并更新
            if (int.TryParse(btn.Info, out int pageNum))
            {
                // Clicking the page that is already current changes nothing and doesn't run the
                // command.
                if (CurrentPage != pageNum)
                {
                    // This assignment runs OnCurrentPageChanged, which redraws all buttons, so
                    // every checked state is rebuilt from the new CurrentPage.
                    CurrentPage = pageNum;
                    TriggerPageChangedCommand(pageNum);
                }
            }
        }

        /// <summary>
        /// 页码按钮取消选中事件 - 防止按钮被取消选中状态
        /// </summary>
        private void PageButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Without this handler, clicking the current page again would uncheck it and leave no
            // page marked.
            if (_isUpdatingPage)
                return;

            var btn = sender as IconCheckBox;
            if (btn == null) return;

            // 获取页码
            if (int.TryParse(btn.Info, out int pageNum))
            {
                // 如果是当前页，防止取消选中，然后保证它被选中
                if (pageNum == CurrentPage)
                {
                    // Forcing IsChecked back to true raises Checked, but that handler does nothing
                    // because the page number equals CurrentPage.
                    btn.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// 上一页按钮点击事件
        /// </summary>
        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            // The command receives CurrentPage after it has been coerced, not the value computed
            // here.
            if (CurrentPage > 1)
            {
                CurrentPage--;
                TriggerPageChangedCommand(CurrentPage);
            }
        }

        /// <summary>
        /// 下一页按钮点击事件
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Bounded by TotalPages, so at 0 pages this does nothing.
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                TriggerPageChangedCommand(CurrentPage);
            }
        }

        /// <summary>
        /// 触发 PageChangedCommand（带参数）
        /// </summary>
        private void TriggerPageChangedCommand(int newPage)
        {
            // The page number is the command parameter for both CanExecute and Execute; when there
            // is no command, or CanExecute returns false, nothing runs.
            if (PageChangedCommand != null && PageChangedCommand.CanExecute(newPage))
            {
                PageChangedCommand.Execute(newPage);
            }
        }

        /// <summary>
        /// ComboBox 选择变化 → 更新 PageSize 属性
        /// </summary>
        private void PageSizeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isUpdatingPageSize)
                return;
            if (PageSizeComboBox == null)
                return;

            // SelectedItem is null while the option list is being cleared, so the handler stops
            // here.
            var selectedOption = PageSizeComboBox.SelectedItem as PageSizeOption;
            if (selectedOption == null)
                return;

            int newPageSize = selectedOption.Value;

            // 防止重复设置
            if (newPageSize == PageSize)
                return;

            // Setting the flag stops the PageSize callback from pushing the selection back into
            // this ComboBox.
            _isUpdatingPageSize = true; // 防止循环

            try
            {
                // Assigning PageSize re-coerces CurrentPage. For example, with 95 records on page
                // 10 of 10, switching to 30 per page gives (95 + 29) / 30 = 4 pages, so
                // CurrentPage drops to 4 and the page command runs with 4.
                int previousPage = CurrentPage;
                PageSize = newPageSize;

                // 关键：如果当前页超出新总页数，跳转到新总页数
                if (CurrentPage != previousPage)
                {
                    // After coercion, CurrentPage already equals TotalPages; the change of page is
                    // announced before the page-size command runs.
                    CurrentPage = TotalPages;
                    TriggerPageChangedCommand(CurrentPage);
                }

                // 触发外部命令
                TriggerPageSizeChangedCommand(newPageSize);
            }
            finally
            {
                _isUpdatingPageSize = false;
            }
        }

        /// <summary>
        /// 触发 PageSizeChangedCommand（带参数）
        /// </summary>
        private void TriggerPageSizeChangedCommand(int newPageSize)
        {
            if (PageSizeChangedCommand != null && PageSizeChangedCommand.CanExecute(newPageSize))
            {
                PageSizeChangedCommand.Execute(newPageSize);
            }
        }

        /// <summary>
        /// 同步 ComboBox 选中项，使其与当前 PageSize 匹配
        /// 在 PageSize 外部变化时调用
        /// </summary>
        private void SyncComboBoxSelection()
        {
            if (PageSizeComboBox == null || PageSizeOptions == null)
                return;
            // The flag stops the SelectionChanged handler from writing the chosen option back into
            // PageSize.
            _isUpdatingPageSize = true;
            try
            {
                // If no option matches, the nearest value is selected, and OrderBy keeps ties in
                // list order. For example, PageSize 25 selects 20 and PageSize 100 selects 30,
                // while PageSize itself stays unchanged.
                var matchedOption = PageSizeOptions.FirstOrDefault(o => o.Value == PageSize);
                if (matchedOption != null)
                {
                    PageSizeComboBox.SelectedItem = matchedOption;
                }
                else
                {
                    // 没有找到匹配项，选择最接近的选项
                    var fallback = PageSizeOptions.OrderBy(o => Math.Abs(o.Value - PageSize)).FirstOrDefault();
                    if (fallback != null)
                    {
                        PageSizeComboBox.SelectedItem = fallback;
                    }
                }
            }
            finally
            {
                _isUpdatingPageSize = false;
            }
        }
        /// <summary>
        /// 当 PageSizeFormat 改变时，重建 PageSizeOptions 集合
        /// </summary>
        private void RebuildPageSizeOptions()
        {
            if (PageSizeOptions == null)
                return;
            // Clearing and refilling the bound collection changes the ComboBox selection; the flag
            // makes SelectionChanged ignore those changes.
            _isUpdatingPageSize = true;

            try
            {
                PageSizeOptions.Clear();
                PageSizeOptions.Add(new PageSizeOption(10, PageSizeFormat));
                PageSizeOptions.Add(new PageSizeOption(20, PageSizeFormat));
                PageSizeOptions.Add(new PageSizeOption(30, PageSizeFormat));
            }
            finally
            {
                _isUpdatingPageSize = false;
            }
            // Called after the flag is cleared, because SyncComboBoxSelection sets and clears the
            // flag itself; calling it inside the try would clear the flag early.
            SyncComboBoxSelection();
        }
        /// <summary>
        /// 控件加载完成时初始化分页UI
        /// </summary>
        private void Pagination_Loaded(object sender, RoutedEventArgs e)
        {
            // 初始化UI
            UpdatePaginationUI();
            // Loaded can fire again when the control is put back into a visual tree, and each time
            // it repeats this refresh.
            UpdateTotalCountText();
            SyncComboBoxSelection();
        }
        #endregion
    }
}
