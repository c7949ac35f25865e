/*
 * Holds favourite keyword strings as an observable list, adding nothing to its base collection.
 */
using obdaLor.Model.Common;

namespace alveTra.ViewModels.Collections
{
    public class KeywordFavouriteCollection : ExObservableCollection<string>
    {
        #region Construction

        public KeywordFavouriteCollection()
            : base()
        {
        }

        #endregion
    }
}
