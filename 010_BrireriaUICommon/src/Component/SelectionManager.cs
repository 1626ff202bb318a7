using System.Collections.Generic;
using System.Linq;

namespace Brireria.UI.Common.Component
{
    /// <summary>
    /// 列表的点击选中规则（项目的 IsSelected 属性按反射读写）：
    /// 单击只选当前项；Ctrl 单击切换当前项；Shift 单击选中锚点到当前项的区间。
    /// </summary>
    public class SelectionManager<T> where T : class
    {
        private readonly IList<T> _items;
        private T? _lastSelectedItem;

        public SelectionManager(IList<T> items)
        {
            _items = items;
        }

        /// <summary>
        /// Applies one click and returns whether the click should also run the item's command,
        /// which is only when it leaves exactly the clicked item selected.
        /// </summary>
        public bool HandleClick(T item, bool isControlPressed, bool isShiftPressed)
        {
            if (item == null || !_items.Contains(item))
            {
                return false;
            }

            if (isShiftPressed && _lastSelectedItem != null && _items.Contains(_lastSelectedItem))
            {
                // The anchor stays where it was, so further Shift clicks grow or shrink the same
                // range.
                int from = _items.IndexOf(_lastSelectedItem);
                int to = _items.IndexOf(item);
                if (from > to)
                {
                    (from, to) = (to, from);
                }

                for (int i = 0; i < _items.Count; i++)
                {
                    SetIsSelected(_items[i], (i >= from && i <= to) || (isControlPressed && GetIsSelected(_items[i])));
                }
            }
            else if (isControlPressed)
            {
                // The last selected item can't be switched off, so a Ctrl click never leaves the
                // list without a selection.
                bool select = !GetIsSelected(item);
                if (select || SelectedCount() > 1)
                {
                    SetIsSelected(item, select);
                }

                _lastSelectedItem = item;
            }
            else
            {
                foreach (var other in _items)
                {
                    SetIsSelected(other, ReferenceEquals(other, item));
                }

                _lastSelectedItem = item;
            }

            return SelectedCount() == 1 && GetIsSelected(item);
        }

        public bool IsMultiSelect() => SelectedCount() > 1;

        public void SelectAll()
        {
            foreach (var item in _items)
            {
                SetIsSelected(item, true);
            }
        }

        /// <summary>
        /// Deselects every item and forgets the Shift-range anchor.
        /// </summary>
        public void ClearSelection()
        {
            foreach (var item in _items)
            {
                SetIsSelected(item, false);
            }

            _lastSelectedItem = null;
        }

        /// <summary>
        /// Moves the Shift-range anchor to the given item.
        /// </summary>
        public void UpdateLastSelectedItem(T item)
        {
            _lastSelectedItem = item;
        }

        private int SelectedCount() => _items.Count(GetIsSelected);

        private static bool GetIsSelected(T item)
        {
            return item?.GetType().GetProperty("IsSelected")?.GetValue(item) is true;
        }

        private static void SetIsSelected(T item, bool isSelected)
        {
            var prop = item?.GetType().GetProperty("IsSelected");
            if (prop != null && prop.CanWrite)
            {
                prop.SetValue(item, isSelected);
            }
        }
    }
}
