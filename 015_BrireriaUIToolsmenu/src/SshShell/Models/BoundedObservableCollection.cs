using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;

namespace Brireria.UI.Toolsmenu.SshShell.Models
{
    /// <summary>
    /// Provides bounded observable collection
    /// </summary>
    public sealed class BoundedObservableCollection<T>
    {
        /// <summary>
        /// Stores the capacity value.
        /// </summary>
        private readonly int _capacity;
        /// <summary>
        /// Stores the retain count after trim value.
        /// </summary>
        private readonly int _retainCountAfterTrim;

        /// <summary>
        /// Initializes a new instance of the BoundedObservableCollection class.
        /// </summary>
        public BoundedObservableCollection(int capacity, int retainCountAfterTrim)
        {
            // Capacity must be positive, and the retained count must be between 1 and capacity;
            // otherwise a trim could remove everything or nothing.
            if (capacity <= 0)
                throw new ArgumentOutOfRangeException(nameof(capacity));

            if (retainCountAfterTrim <= 0 || retainCountAfterTrim > capacity)
                throw new ArgumentOutOfRangeException(nameof(retainCountAfterTrim));

            _capacity = capacity;
            _retainCountAfterTrim = retainCountAfterTrim;
            Items = new ResettableObservableCollection<T>();
        }

        /// <summary>
        /// Gets the items value.
        /// </summary>
        public ObservableCollection<T> Items { get; }

        /// <summary>
        /// Executes the append operation.
        /// </summary>
        public void Append(T item)
        {
            // Trims once the count reaches capacity; with capacity 500 and retain 400, the 501st
            // append first drops the oldest 100 items, leaving 401.
            if (Items.Count >= _capacity)
                TrimToRecentItems();

            Items.Add(item);
        }

        /// <summary>
        /// Executes the reset operation.
        /// </summary>
        public void Reset(IEnumerable<T> items)
        {
            // Reset reuses Append, so input longer than capacity is trimmed in the same way and
            // only the most recent items remain.
            Items.Clear();
            foreach (T item in items)
                Append(item);
        }

        /// <summary>
        /// Executes the trim to recent items operation.
        /// </summary>
        private void TrimToRecentItems()
        {
            // Keeps the newest items from the end of the list and removes the oldest from the
            // front.
            int removeCount = Math.Max(0, Items.Count - _retainCountAfterTrim);
            var retainedItems = new List<T>(Items.Count - removeCount);

            for (int index = removeCount; index < Items.Count; index++)
                retainedItems.Add(Items[index]);

            ((ResettableObservableCollection<T>)Items).ReplaceAll(retainedItems);
        }

        /// <summary>
        /// Provides the reset observable collection used by the enclosing type.
        /// </summary>
        private sealed class ResettableObservableCollection<TItem> : ObservableCollection<TItem>
        {
            /// <summary>
            /// Executes the replace all operation.
            /// </summary>
            public void ReplaceAll(IEnumerable<TItem> items)
            {
                // Changes the inner list directly so no per-item events fire; the three
                // notifications below stand in for them.
                Items.Clear();
                foreach (TItem item in items)
                    Items.Add(item);

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs(Binding.IndexerName));
                // A Reset event makes bound views reread the whole list, which is required after
                // the bulk change above.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
