namespace alveTra.ViewModels.Collections {
  using obdaLor.Model.Common;
  using obdaLor.Model.Common.Enums;
  using obdaLor.Model.Documents;
  using System;
  using System.Windows.Documents;

  public class PageNavigatorGalleryItem : NotificationEntity, IEquatable<PageNavigatorGalleryItem>, IComparable<PageNavigatorGalleryItem> {
    #region Public Properties

    public Language eLanguage { get; set; }
    public Service Service { get; set; }
    public PriceRegion Region { get; set; }
    public string Section { get; set; }
    public string PageTitle { get; set; }
    private ExObservableCollection<PricebookPageItem> _GalleryCategoryItemSource;
    public ExObservableCollection<PricebookPageItem> GalleryCategoryItemSource {
      get {
        return _GalleryCategoryItemSource;
      }
      set {
        if(_GalleryCategoryItemSource != value) {
          _GalleryCategoryItemSource = value;
          RaisePropertyChanged("GalleryCategoryItemSource");
        }
      }
    } 
    #endregion Public Properties

    #region Constructors and Destructor
    /// <summary>
    /// Starts with an empty collection so bindings never see null before gallery items are added.
    /// </summary>
    public PageNavigatorGalleryItem() {
      GalleryCategoryItemSource = new ExObservableCollection<PricebookPageItem>();
    } 
    #endregion Constructors and Destructor

    #region IEquatable<PageNavigatorGalleryItem> Members

    /// <summary>
    /// Matches on service, region and exact page title. Case and whitespace count here, and the
    /// section and gallery items are ignored.
    /// </summary>
    public bool Equals(PageNavigatorGalleryItem other) {
      if (Service != other.Service) return false;
      if (Region != other.Region) return false;
      if (PageTitle != other.PageTitle) return false;
      return true;
    }

    #endregion IEquatable<PageNavigatorGalleryItem> Members

    #region IComparable<PageNavigatorGalleryItem> Members

    /// <summary>
    /// Orders by page title only, so items from different services with the same title compare as
    /// zero while Equals reports them different.
    /// </summary>
    public int CompareTo(PageNavigatorGalleryItem other) { return string.Compare(PageTitle, other.PageTitle); }
    #endregion IComparable<PageNavigatorGalleryItem> Members
  }
}
