using System;
using System.Collections.Generic;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// The name some callers give the sortable observable collection; it is an
    /// ExObservableCollection.
    /// </summary>
    [Serializable]
    public class SortableObservableCollection<T> : ExObservableCollection<T>
    {
        public SortableObservableCollection()
            : base()
        {
        }

        public SortableObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }
    }
}
