/*
 * Links a navigator entry to one page of XPS content, loaded lazily and cached on first use. Page
 * and IsVisible report fixed values while DesignMode is on. Entries are equal and ordered by
 * service, region and a trimmed, upper-cased page name.
 */
namespace alveTra.ViewModels.Collections {
  using obdaLor.Model.Common;
  using obdaLor.Model.Common.Enums;
  using obdaLor.Model.Documents;
  using System;
  using System.Windows.Documents;

  public partial class PageNavigatorItem : NotificationEntity, IEquatable<PageNavigatorItem>, IComparable<PageNavigatorItem> {
    private string _Page = string.Empty;
    private bool _IsVisible;

    public bool IsVisible {
      get {
        // In design mode the item is always shown, so a designer sees content whatever _IsVisible
        // holds.
        return DesignMode.IsOn ? true : _IsVisible;
      }
      set {
        if (_IsVisible != value) {
          _IsVisible = value;
          RaisePropertyChanged("IsVisible");
        }
      }
    }
    public string Page {
      get {
        // A fixed "9999" stands in for the page name while DesignMode is on.
        return DesignMode.IsOn ? "9999" : _Page;
      }
      set {
        if (_Page != value) {
          _Page = value;
          RaisePropertyChanged("Page");
        }
      }
    }
    public string HighLightPhrase { get; set; }
    public xpsPage xpsPage { get; set; }
    /// <summary>
    /// Returns the cached page's paginator if one exists. Otherwise it reads the raw bytes for Page
    /// from the data source, builds and caches an xpsPage, and applies any highlight phrase split
    /// on single spaces. For example, "copper pipe" highlights "copper" and "pipe". An empty Page
    /// or any exception yields null, so callers must handle a missing document.
    /// </summary>
    public IDocumentPaginatorSource GetDocumentPaginatorSource(NetworkContentDataSource contentDataSource) {
      try {
        if (xpsPage != null) return xpsPage.XpsDocumentPaginatorSource;
        else {
          byte[] data = null;
          if (Page != string.Empty) {
            try {
              data = contentDataSource.PackageRawBytes(Page);

              xpsPage = new xpsPage(Page, data);
              if (HighLightPhrase != null && HighLightPhrase != string.Empty)
                xpsPage.HighlightPhrase(HighLightPhrase.Split(' '));

              return xpsPage.XpsDocumentPaginatorSource;
            }
            catch {
              return null;
            }
          } else
            return null;
        }
      }
      catch {
        return null;
      }
    }
    public bool Equals(PageNavigatorItem other) {
      if (Service != other.Service) return false;
      if (Region != other.Region) return false;
      // The normalisation makes " a12" and "A12" the same page.
      if (Page.Trim().ToUpper() != other.Page.Trim().ToUpper()) return false;
      return true;
    }
    /// <summary>
    /// Uses the same trimmed, upper-cased form as Equals, so ordering and equality agree on which
    /// names match.
    /// </summary>
    public int CompareTo(PageNavigatorItem other) { return string.Compare(Page.Trim().ToUpper(), other.Page.Trim().ToUpper()); }
  }
}
