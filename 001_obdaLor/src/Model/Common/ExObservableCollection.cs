using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// An observable collection that can also sort itself and take a range of items at once.
    /// </summary>
    [Serializable]
    public class ExObservableCollection<T> : ObservableCollection<T>
    {
        #region Construction

        public ExObservableCollection()
            : base()
        {
        }

        public ExObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        #endregion

        /// <summary>
        /// Orders the items by the key, in the direction given. Items with equal keys keep their
        /// order. Bindings get one reset notice.
        /// </summary>
        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            List<T> sorted = (direction == ListSortDirection.Ascending)
                ? Items.OrderBy(keySelector).ToList()
                : Items.OrderByDescending(keySelector).ToList();
            ReplaceItems(sorted);
        }

        /// <summary>
        /// Adds the items after the last one, in their order. Bindings get one reset notice.
        /// </summary>
        public void Insert(IEnumerable<T> items)
        {
            List<T> all = Items.ToList();
            all.AddRange(items);
            ReplaceItems(all);
        }

        private void ReplaceItems(List<T> items)
        {
            CheckReentrancy();
            Items.Clear();
            foreach (T item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
