/*
 * Shows the bound view model's document items in a virtualizing wrap grid and passes that grid's
 * selection, keyboard and box-selection events on to the view model, which is read from
 * DataContext on each use. On Loaded it refreshes the list, gives the view model a callback that
 * scrolls to the first checked item, and subscribes to the RefreshDocumentList message; Unloaded
 * removes that subscription. The width, height and program type properties are copied into the
 * TabItemDragHandler built in the constructor, but only while DragHandler still holds that type.
 * File drops from outside are handled by the base class.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Base.MessageCenter;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.ViewModel.BottomTab;

namespace Brireria.UI.Program.View.BottomTab
{
    public partial class DocumentWidgetListControl : FileDragUserControl
    {
        /// <summary>
        /// The null default is replaced in the constructor by a TabItemDragHandler set as a local
        /// value, which a later binding or assignment can override.
        /// </summary>
        public static readonly DependencyProperty DragHandlerProperty =
               DependencyProperty.Register(
                   nameof(DragHandler),
                   typeof(IDragSource),
                   typeof(DocumentWidgetListControl), new PropertyMetadata(null));

        public static readonly DependencyProperty DropHandlerProperty =
              DependencyProperty.Register(
                  nameof(DropHandler),
                  typeof(IDropTarget),
                  typeof(DocumentWidgetListControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ImportCommandProperty =
             DependencyProperty.Register(
                 nameof(ImportCommand),
                 typeof(ICommand),
                 typeof(DocumentWidgetListControl), new FrameworkPropertyMetadata());

        public ICommand ImportCommand
        {
            get { return GetValue(ImportCommandProperty) as ICommand; }
            set { SetValue(ImportCommandProperty, value); }
        }

        public static readonly DependencyProperty ImportClickTextProperty =
              DependencyProperty.Register(
                  nameof(ImportClickText),
                  typeof(string),
                  typeof(DocumentWidgetListControl), new PropertyMetadata());

        public static readonly DependencyProperty ImportClickBeforeTextProperty =
            DependencyProperty.Register(
                nameof(ImportClickBeforeText),
                typeof(string),
                typeof(DocumentWidgetListControl), new PropertyMetadata());

        public static readonly DependencyProperty ImportClickAlterTextProperty =
            DependencyProperty.Register(
                nameof(ImportClickAlterText),
                typeof(string),
                typeof(DocumentWidgetListControl), new PropertyMetadata());

        /// <summary>
        /// Defaults to 100. The change callback does not run for the default itself, so the drag
        /// handler only receives this value on a later change or through UpdateProgramSize.
        /// </summary>
        public static readonly DependencyProperty ProgramWidthProperty =
            DependencyProperty.Register(
                nameof(ProgramWidth),
                typeof(double),
                typeof(DocumentWidgetListControl),
                new PropertyMetadata(100.0, OnProgramWidthPropertyChanged));

        /// <summary>
        /// Copies the new width into the drag handler truncated to int, so 150.7 becomes 150. If
        /// DragHandler holds some other IDragSource, the value is kept on the control and goes no
        /// further.
        /// </summary>
        private static void OnProgramWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DocumentWidgetListControl control)
            {
                if (control.DragHandler is TabItemDragHandler handler)
                {
                    if (e.NewValue is double width)
                        handler.ProgramWidth = (int)width;
                }
            }
        }

        public static readonly DependencyProperty ProgramHeightProperty =
            DependencyProperty.Register(
                nameof(ProgramHeight),
                typeof(double),
                typeof(DocumentWidgetListControl),
                new PropertyMetadata(100.0, OnProgramHeightPropertyChanged));

        private static void OnProgramHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DocumentWidgetListControl control)
            {
                if (control.DragHandler is TabItemDragHandler handler)
                {
                    if (e.NewValue is double value)
                        handler.ProgramHeight = (int)value;
                }
            }
        }

        /// <summary>
        /// Null whenever DataContext is missing or of another type, so the handlers that use it
        /// check for null first.
        /// </summary>
        public DocumentWidgetListControlViewModel ViewModel => DataContext as DocumentWidgetListControlViewModel;

        public DocumentWidgetListControl()
        {
            InitializeComponent();

            // Gives the size and type callbacks a TabItemDragHandler to forward to.
            DragHandler = new TabItemDragHandler();
        }

        public IDragSource DragHandler
        {
            get { return (IDragSource)GetValue(DragHandlerProperty); }
            set { SetValue(DragHandlerProperty, value); }
        }

        public IDropTarget DropHandler
        {
            get { return (IDropTarget)GetValue(DropHandlerProperty); }
            set { SetValue(DropHandlerProperty, value); }
        }

        public string ImportClickText
        {
            get { return (string)GetValue(ImportClickTextProperty); }
            set { SetValue(ImportClickTextProperty, value); }
        }

        public string ImportClickBeforeText
        {
            get { return (string)GetValue(ImportClickBeforeTextProperty); }
            set { SetValue(ImportClickBeforeTextProperty, value); }
        }

        public string ImportClickAlterText
        {
            get { return (string)GetValue(ImportClickAlterTextProperty); }
            set { SetValue(ImportClickAlterTextProperty, value); }
        }

        public double ProgramWidth
        {
            get => (double)GetValue(ProgramWidthProperty);
            set => SetValue(ProgramWidthProperty, value);
        }

        public double ProgramHeight
        {
            get => (double)GetValue(ProgramHeightProperty);
            set => SetValue(ProgramHeightProperty, value);
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, and each time it
        /// refreshes the list and subscribes again; the Unloaded handler removes the subscription
        /// when the control leaves.
        /// </summary>
        private void DocumentWidgetListControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // 加载文件列表
            if (ViewModel is not null)
            {
                ViewModel.OnRefreshList();
                // The view model keeps this delegate so it can ask the view to scroll without
                // touching the grid; each assignment replaces the earlier one.
                ViewModel.OnScrollToSelectedItem = ScrollToSelectedItem;
            }

            // 订阅了文件夹中新增文件事件
            MessageCenter.Instance.Subscribe("RefreshDocumentList", OnRefreshDocumentListEvent);
        }

        private void DocumentWidgetListControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // 退订文件新增事件
            MessageCenter.Instance.Unsubscribe("RefreshDocumentList", OnRefreshDocumentListEvent);
        }

        /// <summary>
        /// 更新文档场景文件拖拽句柄的尺寸
        /// </summary>
        public void UpdateProgramSize()
        {
            // Pushes both current sizes in one call, including values left at the default 100 that
            // never reached the handler through the callbacks. Does nothing if DragHandler is
            // another type.
            if (DragHandler is not TabItemDragHandler dragHandler) return;
            dragHandler.ProgramWidth = (int)ProgramWidth;
            dragHandler.ProgramHeight = (int)ProgramHeight;
        }

        private void DocumentGrid_OnSelectionChanged(object sender, WPF.UI.Toolkit.Controls.ItemsControls.VirtualizingWrapPanelGridSelectionChangedEventArgs e)
        {
            // OfType drops nulls and any entry that is not an AbsDragWidgetItem, so the view model
            // gets a new list of only those items, which is empty when nothing is selected.
            ViewModel?.SetFileItemValue(e.SelectedItems.OfType<AbsDragWidgetItem>().ToList());
        }

        private void DocumentGrid_OnKeyboardCommandRequested(object sender, WPF.UI.Toolkit.Controls.ItemsControls.VirtualizingWrapPanelGridKeyboardCommandEventArgs e)
        {
            if (ViewModel is null) return;

            // Only SelectAll and Delete are acted on; any other keyboard command is ignored.
            switch (e.Command)
            {
                case WPF.UI.Toolkit.Controls.ItemsControls.VirtualizingWrapPanelGridKeyboardCommand.SelectAll:
                    ViewModel.SelectAll();
                    break;
                case WPF.UI.Toolkit.Controls.ItemsControls.VirtualizingWrapPanelGridKeyboardCommand.Delete:
                    ViewModel.DeleteKey();
                    break;
            }
        }
        private void DocumentGrid_OnBoxSelectionStarting(object sender, EventArgs e)
        {
            ViewModel?.InitFileItemChecked();
        }

        private void DocumentItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 确认左键弹起是否有选中某一个控件,一定要用一个大容器的WrapPanel,即documentGrid,不然选不中
            documentGrid.HandleItemMouseLeftButtonUp(e);
        }

        private void OnRefreshDocumentListEvent(object? sender, MessageEventArgs e)
        {
            // Reloads the list on each RefreshDocumentList message received between Loaded and
            // Unloaded.
            ViewModel?.OnRefreshList();
        }

        private void DeleteDocument_Click(object sender, RoutedEventArgs e)
        {
            // The clicked menu item's DataContext becomes the delete command's parameter. Nothing
            // is deleted when the sender is not a MenuItem, when its context is null, or when
            // there is no view model.
            var button = sender as MenuItem;
            if (button is null)
            {
                return;
            }

            var value = button.DataContext;
            if (value is not null && ViewModel is not null)
                ViewModel.DeleteItemCommand.Execute(value);
        }

        public void ScrollToSelectedItem()
        {
            // Uses the same type test as ViewModel but reads DataContext directly. When there is
            // no list or no checked item, nothing scrolls.
            if (DataContext is not DocumentWidgetListControlViewModel viewModel || viewModel.DocumentItems is null)
                return;
            // Only the first checked item in list order is brought into view, so with the third
            // and seventh items checked the grid scrolls to the third.
            var item = viewModel.DocumentItems.FirstOrDefault(item => item.IsChecked);
            if (item != null)
            {
                documentGrid.ScrollToItem(item);
            }
        }

        public ProgramType ProgramType
        {
            get => (ProgramType)GetValue(ProgramTypeProperty);
            set => SetValue(ProgramTypeProperty, value);
        }

        public static readonly DependencyProperty ProgramTypeProperty =
            DependencyProperty.Register(
                nameof(ProgramType),
                typeof(ProgramType),
                typeof(DocumentWidgetListControl),
                new PropertyMetadata(default(ProgramType), OnProgramTypePropertyChanged));

        /// <summary>
        /// Forwards the new type to the drag handler when it is a TabItemDragHandler.
        /// </summary>
        private static void OnProgramTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DocumentWidgetListControl control)
            {
                if (control.DragHandler is TabItemDragHandler handler)
                {
                    if (e.NewValue is ProgramType type)
                        handler.ProgramType = type;
                }
            }
        }


    }
}
