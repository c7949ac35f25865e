using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// An observable collection that can sort itself; ExObservableCollection is one.
    /// </summary>
    [Serializable]
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        #region Construction

        public SortableObservableCollection()
            : base()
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

        protected void ReplaceItems(List<T> items)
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
