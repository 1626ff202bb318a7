/*
 * Backs a dialog that picks one option out of several. SetSeeting supplies the options and
 * callbacks and ensures one is selected, SelectCommand keeps exactly one option marked, and
 * ConfirmCommand hands the selected option to the confirm callback before closing the window.
 * HasCloseAction marks a confirmed close; CancelCallback is only stored here.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using Brireria.UI.Common.Enum;

namespace Brireria.UI.Device.ViewModel
{
    /// <summary>
    /// 选择类对话框（DialogSelectTypeWindow）：在几项中选一项后确认
    /// </summary>
    public class DialogSelectTypeViewModel : ViewModelBase
    {
        /// <summary>
        /// 一个可选项
        /// </summary>
        public class DialogSelectedItem : ViewModelBase
        {
            private bool _isSelected;

            public int Index { get; set; }

            public string Content { get; set; }

            public bool IsSelected
            {
                get => _isSelected;
                set => SetProperty(ref _isSelected, value);
            }
        }

        private string _content = string.Empty;
        private DialogType _dialogType;
        private ObservableCollection<DialogSelectedItem> _items = new ObservableCollection<DialogSelectedItem>();
        private Action<DialogSelectedItem>? _confirmCallback;

        public DialogType DialogType
        {
            get => _dialogType;
            private set => SetProperty(ref _dialogType, value);
        }

        public string Content
        {
            get => _content;
            private set => SetProperty(ref _content, value);
        }

        public ObservableCollection<DialogSelectedItem> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public Action? CancelCallback { get; private set; }

        /// <summary>
        /// 已经通过确认关闭
        /// </summary>
        public bool HasCloseAction { get; private set; }

        /// <summary>
        /// 设置类型、提示、可选项与回调；默认选中第一项
        /// </summary>
        public void SetSeeting(DialogType dialogType, string content, ObservableCollection<DialogSelectedItem> items,
            Action<DialogSelectedItem>? confirmCallback = null, Action? cancelCallback = null)
        {
            DialogType = dialogType;
            Content = content;
            // A null list is replaced by an empty one, so Items is never null after this call.
            Items = items ?? new ObservableCollection<DialogSelectedItem>();
            // The first option is selected only when nothing is preselected; a caller's
            // preselection, even of several items, is kept as is.
            if (Items.Count > 0 && !Items.Any(x => x.IsSelected))
            {
                Items[0].IsSelected = true;
            }
            // Both callbacks are replaced on every call; omitted ones become null.
            _confirmCallback = confirmCallback;
            CancelCallback = cancelCallback;
        }

        /// <summary>
        /// 选中一项（参数为该项）
        /// </summary>
        public ICommand SelectCommand => new DelegateCommand<DialogSelectedItem>(item =>
        {
            foreach (var x in Items)
            {
                // Selects the passed item and clears all others; a null item or one not in Items
                // clears every option.
                x.IsSelected = ReferenceEquals(x, item);
            }
        });

        /// <summary>
        /// 确认：参数为对话框窗口
        /// </summary>
        public ICommand ConfirmCommand => new DelegateCommand<Window>(window =>
        {
            // If several options are marked, the first in list order is used.
            var selected = Items.FirstOrDefault(x => x.IsSelected);
            // With nothing selected, for example an empty list, confirm does nothing and the
            // window stays open.
            if (selected == null)
            {
                return;
            }
            HasCloseAction = true;
            _confirmCallback?.Invoke(selected);
            window?.Close();
        });

        public ICommand CancelCommand => new DelegateCommand<Window>(window => window?.Close());
    }
}
