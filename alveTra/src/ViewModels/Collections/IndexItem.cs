/*
 * Represents one index entry shown in a tree-like view, tagged with a service and price region. It
 * carries a collection of page titles and a contents menu, and supplies an image chosen by its
 * service. Equality uses the service, the region and the index name.
 */
namespace alveTra.ViewModels.Collections {
  using obdaLor.Model.Common;
  using obdaLor.Model.Common.Enums;
  using System;
  using System.Windows.Media.Imaging;

  public class IndexItem : NotificationEntity, IEquatable<IndexItem> {

    /// <summary>
    /// Seeds one empty TitleItem, as SectionCollection does for sections, so the title list is
    /// never empty on a new item.
    /// </summary>
    public IndexItem() {
      _IndexPageTitles = new ExObservableCollection<TitleItem>();
      _IndexPageTitles.Add(new TitleItem());
    }

    public Service Service { get; set; }
    public PriceRegion Region { get; set; }
    public Language eLanguage { get { return ResourceStrings.eLanguage; } }

    public string Index { get; set; }
    public BitmapImage ItemImage {
      get {
        // A new BitmapImage is built on every read, from a relative path formed as "/Images/" plus
        // the service's image name.
        var bi = new BitmapImage();
        bi.BeginInit();
        bi.UriSource = new Uri("/Images/" + Service.ImageName(), UriKind.RelativeOrAbsolute);
        bi.EndInit();
        return bi;
      }
    }

    private ExObservableCollection<TitleItem> _IndexPageTitles;
    public ExObservableCollection<TitleItem> IndexPageTitles {
      get {
        return _IndexPageTitles;
      }
      set {
        if(_IndexPageTitles != value) {
          _IndexPageTitles = value;
          RaisePropertyChanged("IndexPageTitles");
        }
      }
    }


    private ExObservableCollection<ucIndexMenuItem> _ContentsMenu = new ExObservableCollection<ucIndexMenuItem>();
    /// <summary>
    /// The entries of the item's contents menu.
    /// </summary>
    public ExObservableCollection<ucIndexMenuItem> ContentsMenu {
      get {
        return _ContentsMenu;
      }
      set {
        if(_ContentsMenu != value) {
          _ContentsMenu = value;
          RaisePropertyChanged("ContentsMenu");
        }
      }
    }

    #region IEquatable<IndexItem> Members

    /// <summary>
    /// Titles and menu entries are ignored. IndexCollection stores Index in upper case, so names
    /// loaded there match regardless of source casing, but this comparison is itself
    /// case-sensitive.
    /// </summary>
    public bool Equals(IndexItem other) {
      if (Service != other.Service) return false;
      if (Region != other.Region) return false;
      if (Index != other.Index) return false;
      return true;
    }

    #endregion
  }
}
