/*
 * Defines section entries and their page-title children for a tree view. Both carry a service and
 * region, and build their image from the service. A section gets its titles filled in by
 * SectionCollection. A section is identified by service, region and section name; a title by
 * service, region and page title.
 */
namespace alveTra.ViewModels.Collections {
  using obdaLor.Model.Common;
  using obdaLor.Model.Common.Enums;
  using System;
  using System.Windows.Media.Imaging;

  public class SectionItem : NotificationEntity, IEquatable<SectionItem> {

    private ExObservableCollection<TitleItem> _SectionPageTitles;

    public Language eLanguage { get { return ResourceStrings.eLanguage; } }
    public string Section { get; set; }
    public string SectionID { get; set; }
    /// <summary>
    /// The section's number: its ID, e.g. "04".
    /// </summary>
    public string SectionNo { get { return SectionID; } }
    public string ItemDescription {
      get {
        // For example, ID "04" and section "Plumbing" give "04 - Plumbing". An empty ID shows just
        // the name, while a null ID still takes the first branch and gives " - Plumbing".
        if(SectionID != string.Empty) return string.Format("{0} - {1}", SectionID, Section);
        else return Section;
      }
    }
    public Service Service { get; set; }
    public PriceRegion Region { get; set; }
    public BitmapImage ItemImage {
      get {
        var bi = new BitmapImage();
        bi.BeginInit();
        bi.UriSource = new Uri("/Images/" + Service.ImageName(), UriKind.RelativeOrAbsolute);
        bi.EndInit();
        return bi;
      }
    }
    public ExObservableCollection<TitleItem> SectionPageTitles {
      get {
        return _SectionPageTitles;
      }
      set {
        if(_SectionPageTitles != value) {
          _SectionPageTitles = value;
          RaisePropertyChanged("SectionPageTitles");
        }
      }
    }

    public SectionItem() {
      // Assigning through the property raises PropertyChanged, but no listener can be attached yet
      // inside the constructor.
      SectionPageTitles = new ExObservableCollection<TitleItem>();
    }

    #region IEquatable<SectionItem> Members

    /// <summary>
    /// SectionID and titles are ignored, so two entries with the same name but different IDs are
    /// equal.
    /// </summary>
    public bool Equals(SectionItem other) {
      if (Service != other.Service) return false;
      if (Region != other.Region) return false;
      if (Section != other.Section) return false;
      return true;
    }
    #endregion IEquatable<SectionItem> Members
  }

  /// <summary>
  /// A page title under a section. The placeholder entries added by SectionCollection and IndexItem
  /// use default Service and Region values and a null PageTitle.
  /// </summary>
  public class TitleItem : NotificationEntity, IEquatable<TitleItem> {

    public string PageTitle { get; set; }
    public string ItemDescription { get { return PageTitle; } }
    public Language eLanguage { get { return ResourceStrings.eLanguage; } }
    public Service Service { get; set; }
    public PriceRegion Region { get; set; }
    public BitmapImage ItemImage {
      get {
        var bi = new BitmapImage();
        bi.BeginInit();
        bi.UriSource = new Uri("/Images/" + Service.ImageName(), UriKind.RelativeOrAbsolute);
        bi.EndInit();
        return bi;
      }
    }

    public SectionCollection Sections { get; set; }
    public string Section { get; set; }
    public string SectionID { get; set; }

    public TitleItem() {
      // Each TitleItem creates its own empty SectionCollection, so Sections is never null on a new
      // instance.
      Sections = new SectionCollection();
    }

    #region IEquatable<TitleItem> Members

    /// <summary>
    /// Two placeholder titles with default service, region and null PageTitle compare equal.
    /// </summary>
    public bool Equals(TitleItem other) {
      if (Service != other.Service) return false;
      if (Region != other.Region) return false;
      if (PageTitle != other.PageTitle) return false;
      return true;
    }
    #endregion IEquatable<TitleItem> Members
  }
}
