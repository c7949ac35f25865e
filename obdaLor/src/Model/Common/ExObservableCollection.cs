using System;
using System.Collections.Generic;
using System.Linq;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// A sortable observable collection that can also take a range of items at once.
    /// </summary>
    [Serializable]
    public class ExObservableCollection<T> : SortableObservableCollection<T>
    {
        #region Construction

        public ExObservableCollection()
            : base()
        {
        }

        public ExObservableCollection(IEnumerable<T> collection)
            : base()
        {
            foreach (T item in collection)
            {
                Items.Add(item);
            }
        }

        #endregion

        /// <summary>
        /// Adds the items after the last one, in their order. Bindings get one reset notice.
        /// </summary>
        public void Insert(IEnumerable<T> items)
        {
            List<T> all = Items.ToList();
            all.AddRange(items);
            ReplaceItems(all);
        }
    }
}
