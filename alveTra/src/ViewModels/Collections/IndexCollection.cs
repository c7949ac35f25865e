/*
 * Fills a bindable list of IndexItem entries from a data source's index names, stamping each with
 * the source's service and price region.
 */
namespace alveTra.ViewModels.Collections {
  using obdaLor.Model.Common;

  public class IndexCollection : ExObservableCollection<IndexItem> {
    public IndexCollection() {
    }
    public System.Threading.Tasks.Task LoadIndex(NetworkContentDataSource ds) {
      // Clearing first means repeated loads replace the list instead of appending. The work is
      // synchronous, and the returned task is already completed.
      this.ClearItems();
      foreach(var item in ds.Index) Add(new IndexItem { Service = ds.eService, Region = ds.ePriceRegion, Index = item.ToUpper() });
      return System.Threading.Tasks.Task.FromResult(0);
    }
  }
}
