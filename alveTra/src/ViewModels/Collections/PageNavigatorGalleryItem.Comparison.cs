/*
 * Orders gallery entries alphabetically by page title and gives them a language setting.
 */
namespace alveTra.ViewModels.Collections {
  using obdaLor.Model.Common;
  using obdaLor.Model.Common.Enums;
  using obdaLor.Model.Documents;
  using System;
  using System.Windows.Documents;

  public partial class PageNavigatorGalleryItem : NotificationEntity, IEquatable<PageNavigatorGalleryItem>, IComparable<PageNavigatorGalleryItem> {
    #region Public Properties

    public Language eLanguage { get; set; }
    #endregion Public Properties

    #region IComparable<PageNavigatorGalleryItem> Members

    /// <summary>
    /// Uses culture-sensitive, case-sensitive string.Compare, where a null title sorts before any
    /// string.
    /// </summary>
    public int CompareTo(PageNavigatorGalleryItem other) { return string.Compare(PageTitle, other.PageTitle); }
    #endregion IComparable<PageNavigatorGalleryItem> Members
  }
}
