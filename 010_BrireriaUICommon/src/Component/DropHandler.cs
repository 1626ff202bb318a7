using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using GongSolutions.Wpf.DragDrop;

namespace Brireria.UI.Common.Component
{
    /// <summary>
    /// 列表内拖动排序：把拖动的 T 项移到落点位置，移动后发 DataChanged（调用方据此重新编号并保存）。
    /// </summary>
    public class DropHandler<T> : IDropTarget where T : class
    {
        public event EventHandler? DataChanged;

        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is T item && dropInfo.TargetCollection is IList { IsReadOnly: false } list && list.Contains(item))
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Only items already in the target list move; the insert index counts the item itself,
        /// so a move downwards lands one place earlier once the item is taken out.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data is not T item || dropInfo.TargetCollection is not IList list)
            {
                return;
            }

            int oldIndex = list.IndexOf(item);
            if (oldIndex < 0)
            {
                return;
            }

            int newIndex = dropInfo.InsertIndex > oldIndex ? dropInfo.InsertIndex - 1 : dropInfo.InsertIndex;
            newIndex = Math.Clamp(newIndex, 0, list.Count - 1);
            if (newIndex == oldIndex)
            {
                return;
            }

            if (list is ObservableCollection<T> collection)
            {
                collection.Move(oldIndex, newIndex);
            }
            else
            {
                list.RemoveAt(oldIndex);
                list.Insert(newIndex, item);
            }

            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
